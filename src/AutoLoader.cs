using UnityEngine;

public class AutoLoader : MonoBehaviour
{

    private bool simulateLoader = false;
    public string LoadOtherScene = string.Empty;


    void Awake()
    {
        App.Instance.Create();
		Singleton.MakeSureItExists();

		// A disabled or inactive loader still ensures the app and singletons exist but does
		// nothing else.
		if (enabled && gameObject.activeInHierarchy)
        {		    
			if(Application.loadedLevelName == "Hud")
			{
				DestroyImmediate(Util.Find("/Hud"));
				DestroyImmediate(Util.Find("/UI"));	
			}
			
			// Comparing with string.Empty means a null value would also take this branch.
			if (LoadOtherScene != string.Empty)
			{
				
				Singleton.loader.LoadLevel(LoadOtherScene);
				DestroyImmediate(gameObject);
				
			}
			else if (Singleton.loader.levelToLoad == null) // to avoid a double loader
            {
                // Fakes the loading sequence for a scene opened directly, so systems that expect
                // Loading and then Ready still see both.
                Singleton.loader.SetStateForSimulation(Loader.LoaderState.Loading);
                Singleton.loader.levelToLoad = Application.loadedLevelName;
				Singleton.loader.PreLoad();

                // This serves to let the Game know in which scene we are on the first run.
                Singleton.game.isGameScene = Loader.IsGameScene();

                simulateLoader = true;
                // Tutorial may be absent in a directly opened scene.
                if (Singleton.tutorial != null)
                {
                    Singleton.tutorial.Finish();
                }

                // This will allow us to have all side tutorials completed. For cases that the player is at the Home screen.
                Singleton.playerInfo.stats.CompleteAllSideTutorials();
			} 
        }
    }
	
	void Start()
	{
		if (Loader.IsGameScene()) {
			Scene.inst.Init ();		
		}
	}

    void Update()
    {
        if (simulateLoader)
        {
            // PostLoad runs on the first frame after Awake, then the object destroys itself, so
            // this happens only once.
            Singleton.loader.PostLoad();
            Singleton.loader.SetStateForSimulation(Loader.LoaderState.Ready);
        }

        DestroyImmediate(gameObject);
    }
}
