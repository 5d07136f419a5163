// Stand-in for NGUI's UIDragPanelContents: marks an object whose drags scroll the draggable panel above it.
using UnityEngine;

public class UIDragPanelContents : MonoBehaviour
{
	public UIDraggablePanel draggablePanel;

	void Start()
	{
		if (draggablePanel == null)
		{
			Transform t = transform;
			while (t != null && draggablePanel == null) { draggablePanel = t.GetComponent<UIDraggablePanel>(); t = t.parent; }
		}
	}

	void OnDrag(Vector2 delta)
	{
		if (enabled && draggablePanel != null && draggablePanel.shouldMove)
			draggablePanel.MoveRelative(Vector3.Scale(new Vector3(delta.x, delta.y, 0f), draggablePanel.scale));
	}
}
