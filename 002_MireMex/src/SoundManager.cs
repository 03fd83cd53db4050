/*
 * Plays looping background music and preloaded sound effects, and lowers the music while certain
 * effects play. Initialize must be called on the lazily created singleton before InitializeSE,
 * because it creates the player dictionaries, which are keyed by resolved path. When PlaySE plays
 * an effect named in VolumeDownSeList, it opens a window as long as that effect. Update, called
 * each frame, holds the music at the minimum volume during that window and then ramps it back up
 * over a set number of frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Audio;

namespace MireMex
{
	/// <summary>
	/// BGMとSEをすべて管理する.
	/// </summary>
	public class SoundManager : AbstractSoundManager
	{
		static SoundManager instance = null;

		public static SoundManager Instance
		{
			get
			{
				if (instance == null)
				{
					return (instance = new SoundManager());
				}
				else
				{
					return instance;
				}
			}
		}

		/// <summary>
		/// 音量が変更される効果音リスト
		/// サウンド再生時間中は他のサウンドとのボリューム比を変更する
		/// </summary>
		readonly List<string> VolumeDownSeList = new List<string>
		{
			SeName.clear,
			SeName.die01,
		};

		/// <summary>
		/// 再生中のBGM.
		/// </summary>
		Bgm bgm = null;
		/// <summary>
		/// BGMプレイヤー.
		/// </summary>
		BgmPlayer bgmPlayer = null;
		/// <summary>
		/// SEのダミー.
		/// </summary>
		Dictionary<string, Sound> soundList;
		/// <summary>
		/// SE実体.
		/// </summary>
		Dictionary<string, SoundPlayer> soundPlayerList;
		/// <summary>
		/// アプリ起動中に再生中のBGM.
		/// </summary>
		string currentBGM;
		/// <summary>
		/// 音量下げ処理を行う時間 秒
		/// </summary>
		float volumeDownTime;
		/// <summary>
		/// 音量下げ処理中のフレーム数 フェードインの処理のため
		/// </summary>
		int volumeDownFrame;

		public override void Initialize()
		{
			// もし立っていたら下げる
			bgm = null;
			bgmPlayer = null;
			currentBGM = null;

			// 現在のところは事前にすべてのSEをこっちに詰める
			soundList = new Dictionary<string, Sound>();
			soundPlayerList = new Dictionary<string, SoundPlayer>();

			base.Initialize();
		}

		/// <summary>
		/// リストに入っている分のSEを事前に読み込む.
		/// </summary>
		/// <param name="list">List.</param>
		public void InitializeSE(params string[] list)
		{
			foreach (var s in list)
			{
				var filepath = Helper.GetAppContent(s);
				var sound = new Sound(filepath);
				var player = sound.CreatePlayer();
				// Dictionary.Add throws on a path that is already loaded, so each effect may be
				// listed only once across all InitializeSE calls.
				soundList.Add(filepath, sound);
				soundPlayerList.Add(filepath, player);
			}
		}

		/// <summary>
		/// BGMをすべて開放する.
		/// </summary>
		void DisposeBGM()
		{
			if (bgm != null)
			{
				bgm.Dispose();
				bgm = null;
			}

			if (bgmPlayer != null)
			{
				bgmPlayer.Dispose();
				bgmPlayer = null;
			}
		}

		/// <summary>
		/// BGMをループ再生する.
		/// </summary>
		/// <param name="path">BGMのファイルパス.</param>
		public override void PlayBGM(string path)
		{

			// 相対 → 絶対パスに変換
			var absolutePath = Helper.GetAppContent(path);

			// 現在再生しているBGMと同じならスルー
			if (currentBGM == absolutePath) return;

			// 再生中のBGMを破棄する
			DisposeBGM();
			// Cleared before the empty check, so PlayBGM with an empty path stops the music and
			// any later track starts again.
			this.currentBGM = null;

			if(string.IsNullOrEmpty(path)) return;

			// BGMを登録
			this.currentBGM = absolutePath;

			// BGM設定
			bgm = new Bgm(absolutePath);
			bgmPlayer = bgm.CreatePlayer();
			bgmPlayer.Volume = AppData.Instance.BGMVolume;
			// This initial volume lasts only until Update, which sets the music volume each frame
			// while it plays.
			bgmPlayer.Loop = true;
			bgmPlayer.Play();
		}

		/// <summary>
		/// SEを鳴らす.
		/// </summary>
		/// <param name="path">SEのファイルパス.</param>
		public override void PlaySE(string path)
		{
			// たまに空を指定したら例外を投げるのでスルー
			var absolutePath = Helper.GetAppContent(path);
			if (string.IsNullOrEmpty(path)) return;

			// The effect must have been preloaded with InitializeSE. An unknown path makes the
			// dictionary lookup throw KeyNotFoundException.
			var player = soundPlayerList[absolutePath];

            // Stopping first restarts an effect that is still playing, rather than leaving it to
            // continue.
            player.Stop();
			player.Volume = AppData.Instance.SEVolume;
			player.Play();

			// 音量下げ処理を行うなら下げる時間をセットする
			if (VolumeDownSeList.Contains(path))
			{
                // The window check uses the relative name, while the player lookup uses the
                // resolved path. Update treats Duration as seconds and counts it down.
                volumeDownTime = (float)player.Duration;
			}
		}

		public override void Update(float elapsedSeconds)
		{
			// 音量下げタイム徐々に減らす
			volumeDownTime = Math.Max(volumeDownTime - elapsedSeconds, 0);
			// 音量下げタイム中は音量を下げる
			volumeDownFrame = (volumeDownTime > 0) ? 0 : (volumeDownFrame + 1);

			var duration = AppData.Instance != null ? AppData.Instance.BGMFadeInFrame : 0;
			// Example: with BGMFadeInFrame 60, min 0.2 and max 1.0, thirty frames after the window
			// ends the factor is 0.5 and the volume is 0.2 + 0.8 × 0.5 = 0.6. From frame 60 on it
			// stays at max. volumeDownFrame stays 0 throughout a window, so the ramp starts over
			// each time a listed effect plays.
			var factor = Math.Min((float)volumeDownFrame / duration, 1);

			// Without AppData both bounds are 1.0, so the computed volume never changes.
			var max = AppData.Instance != null ? AppData.Instance.BGMVolume : 1.0f;
			var min = AppData.Instance != null ? AppData.Instance.BGMMinVolume : 1.0f;

			var volume = (volumeDownTime > 0) ? min : Lerp(min, max, factor);

			SetBGMVolume(volume);

			base.Update(elapsedSeconds);
		}

		public override void SetBGMVolume(float volume)
		{
			// BGM再生していなかったらスルー
			if (bgmPlayer == null || bgmPlayer.Status != BgmStatus.Playing || bgmPlayer.Volume == volume)
			{
				// Skipping an unchanged value means the player volume is not written again every
				// frame once the ramp has settled.
				return;
			}

			bgmPlayer.Volume = volume;
		}

		/// <summary>
		/// Lerpの実装.
		/// </summary>
		/// <param name="start"></param>
		/// <param name="end"></param>
		/// <param name="factor"></param>
		/// <returns></returns>
		private static float Lerp(float start, float end, float factor)
		{
			return start + ((end - start) * factor);
		}

		/// <summary>
		/// ロゴでタッチ.
		/// </summary>
		public void PlaySE_LogoTouch()
		{
			PlaySE(SeName.touch_logo);
		}

		/// <summary>
		/// メニュー選択.
		/// </summary>
		public void PlaySE_Select()
		{
			PlaySE(SeName.touch_01);
		}

		/// <summary>
		/// ステージ番号選択.
		/// </summary>
		public void PlaySE_StageSelect()
		{
			PlaySE(SeName.select_stage);
		}

		/// <summary>
		/// 確定.
		/// </summary>
		public void PlaySE_Enter()
		{
			PlaySE(SeName.touch_choice);
		}

		/// <summary>
		/// タイトルで開始.
		/// </summary>
		public void PlaySE_TitleEnter()
		{
			PlaySE(SeName.title_kettei);
		}

		/// <summary>
		/// キャンセル.
		/// </summary>
		public void PlaySE_Cancel()
		{
			PlaySE(SeName.cancel);
		}
	}
}
