/*
 * Hidden diagnostics panel opened by the pause window's corner gesture: it widens itself by 250 in
 * a game scene, turns on the parent's close button, and fills its label with build, runtime and
 * configuration details, one per line. Closing it resets the frame-rate counter.
 */
using UnityEngine;
using Zenmetor;
using Zenmetor.DynamicContentPipeline;

public class SecretContainer : PausePopupContainerWithText
{
    public override void Init(PausePopup parentWindow, float width, float height)
    {
		base.Init(parentWindow, width + (Loader.IsGameScene() ? 250 : 0), height);
		
        // In a game scene the pause window starts without a close button; this turns it on.
        parentWindow.closeButtonEnabled = true;

        string text = string.Empty;
		text += "Fps info: " + Singleton.fpsCounter.GetText(true);
		text += "\nBuild tag: " + UnityBuildSystem.BuildInfo.buildTag;
		text += "\nBundle Id: " + UnityBuildSystem.BuildInfo.bundleId;
		text += "\nUnity version: " + Application.unityVersion;
		// The bundle and A/B lines are added only when those values are non-null; otherwise the
		// line is simply left out.
		var abInfo = DynamicContent.AssetBundlesIndexInfo;
		if (abInfo != null)
		{
			text += "\nBundles TAG: " + abInfo.BuildTag;
		}
		var abResolution = DynamicContent.ABTestingResolution;
		if (abResolution != null)
		{
			text += "\nAB group: " + abResolution.VariantId;
		}
		
		// The remaining lines are fixed configuration values, apart from one user id fetched at
		// runtime.
		text += "\nPH Token: <PH_TOKEN>";
		text += "\nPH Secret: <PH_SECRET>";
		text += "\nTJ Id: <TJ_APP_ID>";
		text += "\nTJ App Secret: <TJ_APP_SECRET>";
		text += "\nTJ PPEID: <TJ_PPEID>";
		text += "\nKontagent key: <KONTAGENT_KEY>";
		text += "\nKontagent user ID: " + Zenmetor.Kontagent.Kontagent.GetUserID();
		text += "\nAssetBundles url: http://assets.example/robocop-live";
		text += "\nAd Space Name: <AD_SPACE_NAME>";
		text += "\nLive API key: <LIVE_API_KEY>";
		text += "\nLive Reward Secret Key: <LIVE_REWARD_SECRET_KEY>";
		text += "\nAdColony AppID: <ADCOLONY_APP_ID>";
		text += "\nAdColony Zone: <ADCOLONY_ZONE_ID>";
		text += "\nChartBoost AppID: <CHARTBOOST_APP_ID>";
		text += "\nChartBoost AppSign: <CHARTBOOST_APP_SIGNATURE>";
		text += "\nMAT Advertiser ID: <MAT_ADVERTISER_ID>";
		text += "\nMAT Conversion Key: <MAT_CONVERSION_KEY>";
		text += "\nFacebook App ID: <FACEBOOK_APP_ID>";
		text += "\nFacebook App Secret: <FACEBOOK_APP_SECRET>";
		text += "\nRate me url: market://details?id=com.zenmetor.robocop";
		text += "\nClientID: <CLIENT_ID>";
		text += "\nURLScheme: <URL_SCHEME>";
		text += "\nAppleID: <APPLE_APP_ID>";
		text += "\nAndroid market key: <ANDROID_MARKET_PUBLIC_KEY>";

        SetText(text);
        base.OnActivate();
    }
    
    protected override void OnDeactivate()
    {
        // The counter is reset only while the singleton still exists.
        if (Singleton.Exists())
        {
            Singleton.fpsCounter.Reset();
        }
    }
}
