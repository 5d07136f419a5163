// Stand-in for NGUI's UIInput: a text field. No keyboard here; the host or a test sets `text`,
// and the label under it (if set) shows what was typed.
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public UILabel label;

	[SerializeField] string mText = "";

	public string text
	{
		get { return mText; }
		set { mText = value ?? ""; if (label != null) label.text = mText; }
	}
}
