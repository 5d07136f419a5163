/*
 * Base for panels shown inside the pause window, which calls Init with itself and the space
 * available.
 */
using UnityEngine;

public abstract class PausePopupContainer : NUIElement
{
    public abstract void Init(PausePopup parentWindow, float width, float height);
}
