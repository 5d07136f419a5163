// Stand-in for the maker's asset-bundle downloader and its content server (Zenmetor.AssetBundles):
// the server knows each content pack's size (in mb) and, once a pack is asked for, delivers it at a
// fixed rate as frames run. Nothing else is downloaded.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenmetor.AssetBundles
{
	public static class AssetBundles
	{
		public const float MbPerSecond = 2f;

		public static Action OnDownloadingFromSourceFailed;

		static readonly Dictionary<string, float> sizes = new Dictionary<string, float> { { "event_1", 12f } };

		public static PackDownload DownloadPack(string pack) { return new PackDownload(sizes[pack]); }
	}

	// A pack on its way: what has arrived of it by the unscaled time since it was asked for.
	public class PackDownload
	{
		public readonly float size;
		readonly float _start = Time.realtimeSinceStartup;

		public PackDownload(float size) { this.size = size; }

		public float loaded { get { return Mathf.Min(size, (Time.realtimeSinceStartup - _start) * AssetBundles.MbPerSecond); } }
		public bool isDone { get { return loaded >= size; } }
	}
}
