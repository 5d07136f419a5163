// Stand-in for NGUI's UIFont: a font, or a proxy that forwards to its replacement font.
using UnityEngine;

public class UIFont : MonoBehaviour
{
	[SerializeField] UIFont mReplacement;
	[SerializeField] Material mMat;

	public UIFont replacement
	{
		get { return mReplacement; }
		set { mReplacement = (value == this) ? null : value; }
	}

	public Material material
	{
		get { return mReplacement != null ? mReplacement.material : mMat; }
		set { mMat = value; }
	}
}
