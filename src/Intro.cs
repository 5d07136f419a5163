/*
 * Plays a sequence of splash logos, fading each one in with its own timings. IntroTextureProfile
 * holds the per-logo settings, and TextureState turns them into deadlines measured from its Start
 * call. Intro steps through the states, and Update calls UpdateCurrentState until the sequence
 * ends. A logo moves on only when its timeline has run out and NextLogo has been called. A
 * PlayerPrefs flag marks whether the logos were seen before.
 */
using UnityEngine;

[System.Serializable]
public class IntroTextureProfile
{
    public UITexture texture;
    public bool resize;
    public float fadeInPeriod = 1f;
    public float showPeriod = 2f;
    public float fadeOutPeriod = 1f;
}

public class TextureState
{
    private float _fadeInTime;
    private float _showTime;
    private float _fadeOutTime;
    private float _invFadeInPhase;
    private float _invFadeOutPhase;
    private float _invShowPhase;
    private float _startTime = -1f;
    /// <summary>
    /// Deadlines are cumulative: fadeIn 1, show 2 and fadeOut 1 give deadlines of 1, 3 and 4
    /// seconds after Start.
    /// </summary>
    public TextureState(IntroTextureProfile profile)
    {
        _fadeInTime = profile.fadeInPeriod;
        _showTime = profile.fadeInPeriod + profile.showPeriod;
        _fadeOutTime = _showTime + profile.fadeOutPeriod;

        _invFadeInPhase = 1f / profile.fadeInPeriod;
        _invShowPhase = 1f / profile.showPeriod;
        _invFadeOutPhase = 1f / profile.fadeOutPeriod;
    }

    /// <summary>
    /// -1 marks a state that has not started yet.
    /// </summary>
    public float currentTime { get { return _startTime == -1f ? -1f : Time.time - _startTime; } }

    public void Start()
    {
        _startTime = Time.time;
    }

    /// <summary>
    /// Ramps up linearly during fade-in, for example to 0.5 halfway through a 1 s fade. Alpha then
    /// stays 1 through the show and fade-out periods, and is 0 before Start.
    /// </summary>
    public float GetAlpha()
    {
        if (Util.InRange(currentTime, 0f, _fadeInTime))
        {
            return currentTime * _invFadeInPhase;
        }
        else if (currentTime > _fadeInTime)
        {
           
            return 1f;
        }
        else
            return 0f;

    }

    /// <summary>
    /// True once the fade-out deadline has passed, for example after 4 s with the timings above.
    /// </summary>
    public bool HasFinished()
    {
        return currentTime >= _fadeOutTime;
    }
}

public class Intro : MonoBehaviour
{
    public IntroTextureProfile[] textures = new IntroTextureProfile[0];
    public UILabel infoLabel;

    private float _startTime;
    private bool _logosFinished;
    private bool _canCancel;
    private bool _cancelRequested;
    private int _currentTextureIndex = -1;
    private TextureState[] _states;
    private bool _nextState;

    TextureState currentState { get { return _currentTextureIndex >= 0 && _currentTextureIndex < _states.Length ? _states[_currentTextureIndex] : null; } }
    UITexture currentTexture { get { return _currentTextureIndex >= 0 && _currentTextureIndex < textures.Length ? textures[_currentTextureIndex].texture : null; } }

    void Start()
    {
        // NGUI sends every input event to this object, so OnPress catches presses anywhere on
        // screen.
        UICamera.genericEventHandler = gameObject;
        _states = new TextureState[textures.Length];

        for (int i = 0; i < textures.Length; i++)
        {
            var profile = textures[i];
            if (profile == null || profile.texture == null) continue;

            profile.texture.alpha = 0f;

            if (profile.resize)
            {
                // Width is the screen width minus 200, and height keeps the texture's aspect. On a
                // 1024-wide screen, a 400x200 texture becomes 824x412.
                var textureWidth = UIUtil.ScreenWidth() - 200f;
                var aspectRatio = UIUtil.GetWidth(profile.texture) / UIUtil.GetHeight(profile.texture);
                UIUtil.SetSize(profile.texture, textureWidth, textureWidth / aspectRatio);
            }

            _states[i] = new TextureState(profile);
        }
        
        // Logos can be cancelled only on runs after the first; the first run records SeenLogos.
        if (PlayerPrefs.GetInt("SeenLogos", 0) == 1)
            _canCancel = true;
        else
            PlayerPrefs.SetInt("SeenLogos", 1);

        // With no usable first logo, the sequence counts as finished at once. A null profile later
        // in the list ends the sequence when it is reached.
        if(_states == null || _states.Length == 0 || _states[0] == null) {
            _logosFinished = true;
            return;
        }
        
        SetInfoText(string.Empty);

        NextState();
    }

    void NextState()
    {
        _nextState = false;

        // Hides the outgoing logo before the index moves. Past the last logo, currentState becomes
        // null.
        if (currentTexture != null)
            currentTexture.alpha = 0f;

        _currentTextureIndex++; // moving to the next texture/logo

        if (currentState != null)
            currentState.Start();
    }

    public void UpdateCurrentState()
    {
        if (currentTexture != null && currentState != null)
        {
            
            // Advances only when the timeline has run out and NextLogo has asked for it. Until
            // then the logo keeps its alpha, which is held at 0 while the info label is visible.
            if (currentState.HasFinished() && _nextState)
            {
                
                NextState();
            }
            else
                currentTexture.alpha = UIUtil.IsActive(infoLabel) ? 0f : currentState.GetAlpha();
        }

        // Running past the last logo, or reaching a null state, ends the sequence.
        if (currentState == null || currentTexture == null)
        {
            
            _logosFinished = true;
            return;
        }
    }

    public void OnPress(bool pressed)
    {
        if (pressed)
            _cancelRequested = true;
    }

    public bool IsLogoShowing()
    {
        // True while the logo is fully faded in and no advance has been requested.
        return !_nextState && currentState != null && currentState.GetAlpha() == 1.0f;
    }

    public void NextLogo()
    {
        _nextState = true;
    }

    /// <summary>
    /// Valid only while a logo is current.
    /// </summary>
    public float currentLogoTime { get { return currentState.currentTime; } }

    public void SetInfoText(string text)
    {
        infoLabel.text = text;
        UIUtil.SetActive(infoLabel, !string.IsNullOrEmpty(text));
    }
	
    /// <summary>
    /// A press recorded by OnPress lasts only until the end of the next Update.
    /// </summary>
    void Update()
    {
        if (!_logosFinished)
            UpdateCurrentState();

        // reset the cancel
        _cancelRequested = false;
    }

    void OnDestroy()
    {
        // Releases the global NGUI event handler.
        UICamera.genericEventHandler = null;
    }
}
