/*
 * Holds background music content paths; GetArea zero-pads the area number to two digits, so area 3
 * gives bgm03.mp3.
 */
namespace MireMex {
	public class BgmName {
		public const string Title = "Content/Sound/BGM/title_bgm02.mp3";
		public const string Ending = "Content/Sound/BGM/end2.mp3";
		const string AreaFormat = "Content/Sound/BGM/bgm{0:00}.mp3";

		public static string GetArea(int areaNumber) {
			return string.Format(AreaFormat, areaNumber);
		}
	}
}
