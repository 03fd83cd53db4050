using Microsoft.Xna.Framework;
namespace MireMex
{
	// TEMPORARY skeleton: being written now.
	public class ComicPlayScene : SceneBase
	{
		public ComicPlayScene(SceneManager owner, string comicName, SceneBase nextScene) : base(owner) { }
	}
}
