/*
 * Static helpers that resolve relative content paths under the application root, load and release
 * textures, and load maps with per-area chip setup. GetAppContent is the common path step used by
 * texture, atlas and message loading.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework.Graphics;

using System.IO;
using Platinum;

namespace MireMex
{
	public static class Helper
	{
		/// <summary>
		/// XNAパスをPlayStationパスに変換する
		/// </summary>
		/// <returns>The application root.</returns>
		public static string GetAppRoot()
		{
			// 現在のディレクトリのリソースのルートパスを返す（実行時起動ディレクトリに依存するため絶対パスは用いない）
			const string path = "./Application";
			// The path is relative to the working directory, so content resolves only when the
			// process starts in the folder that contains Application.
			return path;
		}

		/// <summary>
		/// ファイルパスの取得
		/// </summary>
		/// <returns>The application content.</returns>
		/// <param name="path">Path.</param>
		public static string GetAppContent(string path)
		{
			return Path.Combine(GetAppRoot(), path);
		}

		/// <summary>
		/// Load texture2d.
		/// </summary>
		/// <returns>The texture2d.</returns>
		/// <param name="graphicsDevice">Graphics device.</param>
		/// <param name="path">Path.</param>
		public static Texture2D LoadTexture2D(GraphicsDevice graphicsDevice, string path)
		{
			// 相対パスを絶対パスに変える
			var absolutePath = GetAppContent(path);

			// ファイル存在しないと例外飛ばす
			if (System.IO.File.Exists(absolutePath) == false)
			{
				// Checked first so that a missing file fails with the full resolved path in the
				// exception.
				throw new FileNotFoundException(absolutePath);
			}

			using (System.IO.FileStream stream = System.IO.File.OpenRead(absolutePath))
			{
				return Texture2D.FromStream(graphicsDevice, stream);
			}
		}

		/// <summary>
		/// Texture解放
		/// </summary>
		/// <returns>The texture.</returns>
		/// <param name="texture">Texture.</param>
		public static Texture2D DisposeTexture(Texture2D texture)
		{
			if (texture != null && !texture.IsDisposed)
			{
				texture.Dispose();
			}
			// Always returns null, so a caller can write tex = Helper.DisposeTexture(tex) to
			// release and clear a field in one step. Null or already disposed textures are
			// skipped.
			return null;
		}

		/// <summary>
		/// Map.Loadラッパー.
		/// </summary>
		/// <returns>The map.</returns>
		/// <param name="filename">filename.</param>
		public static Platinum.Map LoadMap(string filename, int areaIndex)
		{
			var fieldMap = Map.Load(filename);
			// Only .fmf maps get this setup. Parts slot 0 stays null and slot 1 holds the chip set
			// for areaIndex. The map needs at least five layers, or the naming below throws.
			if (Path.GetExtension(filename) == ".fmf")
			{
				var chip = AppData.Instance.MapChipTable[areaIndex];
				fieldMap.Parts = new List<Parts>() { null, chip };

				fieldMap.Layer[0].Name = "Bg1";
				fieldMap.Layer[1].Name = "Bg2";
				fieldMap.Layer[2].Name = "Switch";
				fieldMap.Layer[3].Name = "Game";
				fieldMap.Layer[4].Name = "Player";

				// Layers 1 to 3 draw from the area chip set in slot 1. Layers 0 and 4 keep
				// whatever parts index Map.Load gave them.
				fieldMap.Layer[1].PartsIndex = 1;
				fieldMap.Layer[2].PartsIndex = 1;
				fieldMap.Layer[3].PartsIndex = 1;
			}

			return fieldMap;
		}

	}
}
