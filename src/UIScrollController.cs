using UnityEngine;

/// <summary>
/// The parts of a scroll view ("SimpleScroll") wired on its view: the clipping panel, its
/// draggable panel, the collider that takes the drags, and the transform that holds the items.
/// </summary>
public class UIScrollController : MonoBehaviour
{
	public UIPanel panel;
	public UIDraggablePanel draggablePanel;
	public BoxCollider inputCollider;
	public Transform items;
}
