/*
 * Holds the fonts, the shared UI atlas, the dialog message strings and the player object as static
 * properties shared by every scene. Initialize loads all of them and must run once with a graphics
 * device before any property is read. Until then each property is null.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

using Serializer = System.Serializer;

namespace MireMex
{
	/// <summary>
	/// すべてのシーンで共有されるリソース.
	/// </summary>
	public class GlobalResource
	{
		/// <summary>
		/// 共通の白フォント.
		/// </summary>
		public static BMFont MPlus28 { get; private set; }

		/// <summary>
		/// 共通の白フォント小.
		/// </summary>
		public static BMFont Setofont24 { get; private set; }

		/// <summary>
		/// 共通のUIアトラス.
		/// </summary>
		public static TextureAtlas CommonAtlas { get; private set; }

		public static List<string> DialogMessages { get; private set; }

		public static PlayerObject Player { get; private set; }

		/// <summary>
		/// 共有リソースの読み込み.
		/// </summary>
		/// <param name="graphicsDevice"></param>
		public static void Initialize(GraphicsDevice graphicsDevice)
		{
			MPlus28 = BMFont.Load(graphicsDevice, "Content/Font/MPlus28.fnt", ".dds");
			Setofont24 = BMFont.Load(graphicsDevice, "Content/Font/Setofont24.fnt", ".dds");

			CommonAtlas = TextureAtlas.Load("Content/Graphic/UI/common_ui.xml", graphicsDevice);

			// The message list is deserialized from XML resolved under the application root.
			DialogMessages = Serializer.Load<List<string>>(Helper.GetAppContent("Content/DialogMessages.xml"), false);

			Player = new PlayerObject(graphicsDevice, Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Vector2.Zero);
			// The player is created at the origin and initialized here, so scenes get an instance
			// that is ready to use.
			Player.Initialize();
		}
	}
}
