// Stand-in for Unity's LayerMask (engine not rebuilt): the layer names the game looks up (one built-in, one the project's own).
using System;

namespace UnityEngine
{
	public struct LayerMask
	{
		// the project's layer table (index = layer number)
		static readonly string[] layerNames = new string[32];

		static LayerMask()
		{
			layerNames[2] = "Ignore Raycast";
			layerNames[15] = "Displacement"; // the first layer the game's Const leaves free
		}

		public static int NameToLayer(string layerName) { return layerName == null ? -1 : Array.IndexOf(layerNames, layerName); }
	}
}
