// Stand-in for Unity's LayerMask (engine not rebuilt). Layer names: Unity's built-in ones and the project's own.
using System;

namespace UnityEngine
{
	public struct LayerMask
	{
		// the project's layer table (index = layer number); the host may change it
		public static readonly string[] layerNames = new string[32];

		static LayerMask()
		{
			layerNames[0] = "Default";
			layerNames[1] = "TransparentFX";
			layerNames[2] = "Ignore Raycast";
			layerNames[4] = "Water";
			layerNames[5] = "UI";
			layerNames[15] = "Displacement"; // the first layer the game's Const leaves free
		}

		int _mask;

		public int value { get { return _mask; } set { _mask = value; } }

		public static implicit operator int(LayerMask m) { return m._mask; }
		public static implicit operator LayerMask(int i) { LayerMask m = new LayerMask(); m._mask = i; return m; }

		public static int NameToLayer(string layerName) { return layerName == null ? -1 : Array.IndexOf(layerNames, layerName); }

		public static string LayerToName(int layer) { return layer >= 0 && layer < 32 ? (layerNames[layer] ?? "") : ""; }

		public static int GetMask(params string[] names)
		{
			int mask = 0;
			foreach (string n in names)
			{
				int l = NameToLayer(n);
				if (l != -1) mask |= 1 << l;
			}
			return mask;
		}
	}
}
