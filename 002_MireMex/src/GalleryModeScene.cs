namespace MireMex
{
	// TEMPORARY skeleton: being written now.
	public class GalleryModeScene : SceneBase
	{
		public GalleryModeScene(SceneManager owner) : base(owner) { }
	}
}
