/*
 * Panel that shows one block of text in a vertically scrolling area; Init builds the scroll view
 * and label, and subclasses fill the label through SetText afterwards.
 */
using UnityEngine;

public class PausePopupContainerWithText : PausePopupContainer
{
    private UILabel _textLabel;

    public override void Init(PausePopup parentWindow, float width, float height)
    {
		base.OnActivate();

		var scroll = Util.CreateGameObject<UIScrollController>("SimpleScroll");
        Util.AddChildAndReset(cachedTransform, scroll.transform);
        scroll.panel.clipRange = new Vector4(0, 0, width + 200, height);
        // A zero x scale keeps dragging vertical only.
        scroll.draggablePanel.scale = new Vector3(0, 1, 0);
        Util.SetLocal(scroll.transform, 0, 0, -7);
        scroll.inputCollider.size = new Vector3(width, 13000, 0);
        scroll.draggablePanel.disableDragIfFits = true;

		_textLabel = AttachLabel(34, (int)width);
		Util.AddChildAndReset(scroll.items, _textLabel.cachedTransform);
		_textLabel.pivot = UIWidget.Pivot.TopLeft;
		UIUtil.SetFontSize(_textLabel, 23);
		Util.SetLocalX(_textLabel.cachedTransform, -_textLabel.lineWidth / 2);

		RegisterTempComponent(_textLabel.gameObject.AddComponent<UIDragPanelContents>());
        
        // Scrolls up by half the height less 50 so the label's top edge sits near the top of the
        // clip area; a height of 900 gives a move of 400.
        scroll.draggablePanel.MoveRelative(new Vector3(0, height / 2 - 50, 0));
    }

    protected void SetText(string text)
	{
        _textLabel.text = text;
    }
}
