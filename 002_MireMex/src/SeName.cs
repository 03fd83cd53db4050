/*
 * Lists sound-effect content paths as constants, one for each .wav file under Content/Sound/SE,
 * and gathers them in one array.
 */
namespace MireMex {
	public class SeName {
		/// <summary>
		/// Collects every constant below in one array. Because the entries are compile-time
		/// constants, the array is filled correctly even though it is declared above them. A new
		/// constant must also be added here, or it is left out of AllNames.
		/// </summary>
		public static readonly string[] AllNames = new string[] {
			bane,
			cancel,
			clear,
			die01,
			footstep01,
			footstep02,
			glass_hibi,
			hidden_block,
			jump01,
			lock_area,
			magic01,
			select_stage,
			switch_push,
			title_kettei,
			toge_up,
			touch_01,
			touch_choice,
			touch_logo,
			warp
		};

		public const string bane = "Content/Sound/SE/bane.wav";
		public const string cancel = "Content/Sound/SE/cancel.wav";
		public const string clear = "Content/Sound/SE/clear.wav";
		public const string die01 = "Content/Sound/SE/die01.wav";
		public const string footstep01 = "Content/Sound/SE/footstep01.wav";
		public const string footstep02 = "Content/Sound/SE/footstep02.wav";
		public const string glass_hibi = "Content/Sound/SE/glass_hibi.wav";
		public const string hidden_block = "Content/Sound/SE/hidden_block.wav";
		public const string jump01 = "Content/Sound/SE/jump01.wav";
		public const string lock_area = "Content/Sound/SE/lock_area.wav";
		public const string magic01 = "Content/Sound/SE/magic01.wav";
		public const string select_stage = "Content/Sound/SE/select_stage.wav";
		public const string switch_push = "Content/Sound/SE/switch_push.wav";
		public const string title_kettei = "Content/Sound/SE/title_kettei.wav";
		public const string toge_up = "Content/Sound/SE/toge_up.wav";
		public const string touch_01 = "Content/Sound/SE/touch_01.wav";
		public const string touch_choice = "Content/Sound/SE/touch_choice.wav";
		public const string touch_logo = "Content/Sound/SE/touch_logo.wav";
		public const string warp = "Content/Sound/SE/warp.wav";
	}
}
