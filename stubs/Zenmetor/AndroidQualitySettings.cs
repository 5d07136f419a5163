// Stand-in for the maker's Android device-class detection (Zenmetor.AndroidQualitySettings): a plain
// device that matches no known class.
namespace Zenmetor
{
	public enum AndroidQuality { Unknown, GalaxyNote, GalaxyS, MotoRazrMaxx, NexusOne, NexusS, NexusSII }

	public static class AndroidQualitySettings
	{
		public static AndroidQuality Quality = AndroidQuality.Unknown;
	}
}
