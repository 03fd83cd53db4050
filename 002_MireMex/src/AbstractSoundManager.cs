using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MireMex
{
	public abstract class AbstractSoundManager
	{
		/// <summary>
		/// 再生中のBGMのパス
		/// </summary>
		protected static string currentPath;

		public virtual void Initialize()
		{
		}

		/// <summary>
		/// BGMを再生する
		/// </summary>
		/// <param name="path">Path.</param>
		public virtual void PlayBGM(string path)
		{
		}

		/// <summary>
		/// BGMをフェードアウトさせて停止
		/// </summary>
		public virtual void FadeOutBGM()
		{
		}

		/// <summary>
		/// BGMのボリューム変更
		/// </summary>
		/// <param name="volume"></param>
		public virtual void SetBGMVolume(float volume)
		{
		}

		/// <summary>
		/// SEを鳴らす
		/// </summary>
		/// <param name="path">Path.</param>
		public virtual void PlaySE(string path)
		{
		}

		/// <summary>
		/// 更新処理
		/// </summary>
		/// <param name="elapsedSeconds">Elapsed seconds.</param>
		public virtual void Update(float elapsedSeconds)
		{
			UpdateBGM(elapsedSeconds);
			UpdateSE(elapsedSeconds);
		}

		/// <summary>
		/// BGMについての更新処理
		/// </summary>
		/// <param name="elapsedSeconds">Elapsed seconds.</param>
		protected virtual void UpdateBGM(float elapsedSeconds)
		{
		}

		/// <summary>
		/// SEについての更新処理
		/// </summary>
		/// <param name="elapsedSeconds">Elapsed seconds.</param>
		protected virtual void UpdateSE(float elapsedSeconds)
		{
		}
	}
}
