/*
 * Owns the current scene and drives it each frame. A newly set scene is initialized and loaded on
 * the next Update, then either updated or asked to check its loading, and it is drawn only once it
 * reports its load complete. A white full-screen overlay is faded in or out over every frame, and
 * the scene is told when each fade ends. ChangeScene disposes the outgoing scene, so a scene
 * object must not be set again after it has been replaced.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.Diagnostics;
using Microsoft.Xna.Framework.Media;

namespace MireMex
{
	/// <summary>
	/// シーン遷移管理クラス.
	/// </summary>
	public class SceneManager
	{
		/// <summary>
		/// 上に持ち上がっているフレーム.
		/// </summary>
		private const short UpPositionFrameNumber = 5;

		/// <summary>
		/// アニメーション 上昇値.
		/// </summary>
		private const short UpLoadingValue = -2;

		/// <summary>
		/// アニメーション 下降値.
		/// </summary>
		private const short DownLoadingValue = 2;

		/// <summary>
		/// ローディング中表記の長さ.
		/// </summary>
		private const short NowLoadingStrLength = 9;

		/// <summary>
		/// 最低ローディング時間.
		/// </summary>
		private const int LoadingSceneMinTimeValue = 3000;

		/// <summary>
		/// 現在のシーン.
		/// </summary>
		private SceneBase nowScene;

		/// <summary>
		/// フェードタイプ.
		/// </summary>
		public FadeType FadeStatus { get; private set; }
		
		/// <summary>
		/// フェードに利用するアルファ値.
		/// </summary>
		public float FadeAlpha { get; private set; }

		/// <summary>
		/// コンテンツロードにかかった時間の計測用.
		/// </summary>
		private Stopwatch swLoadContent = new Stopwatch();

		/// <summary>
		/// オープンしたファイル名.
		/// </summary>
		private string fileName;

		/// <summary>
		/// フェード用白点画像.
		/// </summary>
		private Texture2D dot;

		/// <summary>
		///  現在のフェーズの生存時間計測用(ここ以外でも利用するので公開）.
		/// </summary>
		public double changeGameTime;

		/// <summary>
		/// ゲーム取得.
		/// </summary>
		public Game Game { get; private set; }

		/// <summary>
		/// グラフィックデバイスマネージャ取得.
		/// </summary>
		public GraphicsDeviceManager GraphicsDeviceManager
		{
			get
			{
				// Game must be a Game1 instance; otherwise the as-cast yields null and reading
				// this property throws a NullReferenceException.
				return (Game as Game1).GraphicsDeviceManager;
			}
		}

		/// <summary>
		/// ローディング中に表示するちょっと点滅している一文字（今、どれを表示しているか）.
		/// </summary>
		private short targetIndex;

		/// <summary>
		/// ローディング中に表示するちょっと点滅しているアニメーション用カウンタ.
		/// </summary>
		private short animCounter;

		/// <summary>
		/// フェードタイプの指定.
		/// </summary>
		public enum FadeType
		{
			/// <summary>
			/// 通常.
			/// </summary>
			None,

			/// <summary>
			/// フェードイン.
			/// </summary>
			FadeIn,

			/// <summary>
			/// フェードアウト.
			/// </summary>
			FadeOut,
		}

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		/// <param name="game">Gameクラスを指定.</param>
		public SceneManager(Game game, string fileName = null)
		{
			Game = game;
			this.fileName = fileName;
		}

		/// <summary>
		/// 初期化.
		/// </summary>
		public void Initialize()
		{
			// ミュートチェック
			MediaPlayer.Volume = 1.0f;

			// 初期シーンを設定する
			ChangeScene(new BootScene(this));

			// フェードする画像を生成
			dot = new Texture2D(Game.GraphicsDevice,1,1);
			// DrawFade stretches this single white pixel over the viewport and tints it by
			// FadeAlpha. The boot scene set above is only initialized on the first Update, after
			// this texture exists.
			dot.SetData( new[] { Color.White } );
		}

		/// <summary>
		/// 画像のロード.
		/// </summary>
		/// <param name="content">Contents.</param>
		public void LoadContent(ContentManager content)
		{
		}

		/// <summary>
		/// 画像アンロード.
		/// </summary>

		public void UnloadContent()
		{
		}


		/// <summary>
		/// シーンの変更.
		/// </summary>
		/// <param name="scene">シーンクラスを指定.</param>
		public void ChangeScene(SceneBase scene)
		{
			// それまで使ってたシーンを終了させる
			if (null != nowScene)
			{
				nowScene.Dispose();
				// The collection runs right after disposal, so the old scene's unreachable objects
				// are reclaimed before the new scene loads. The new scene itself is initialized by
				// the next Update.
				GC.Collect();				// 明示的にGCをさせる
			}

			// 新たなシーンを入れる
			nowScene = scene;
		}


		/// <summary>
		/// 処理.
		/// </summary>
		/// <param name="gameTime">ゲーム内時間.</param>
		public void Update(GameTime gameTime)
		{
			if (nowScene != null)
			{
				// シーンの初期化チェック
				if (!nowScene.Initialized)
				{
					// シーン内の変数初期化
					nowScene.Initialize(gameTime);

					// ロード処理初期化
					nowScene.IsLoadCompleted = false;
					// The loading-animation state restarts for every new scene, and changeGameTime
					// marks the frame on which this scene began.
					targetIndex = 0;
					changeGameTime = gameTime.TotalGameTime.TotalMilliseconds;
					animCounter = 0;

					// ロード処理
					swLoadContent.Reset();
					swLoadContent.Start();
					// The stopwatch times only this synchronous call. IsLoadCompleted was just
					// cleared, so from now on SceneLoadingCheck runs each frame in place of the
					// scene's Update until the scene sets the flag itself.
					nowScene.LoadContent();
					swLoadContent.Stop();
				}
				
				// ロードが終わっているなら
				if (nowScene.IsLoadCompleted)
				{
					// シーン内の更新処理
					nowScene.Update(gameTime);
				}
				else
				{
					// ローディングシーン直接の各サブクラスに任せる
					nowScene.SceneLoadingCheck();
				}

				// フェードを更新
				UpdateFade();
			}

			// The counter advances every frame, even with no scene; getNowLoadingOffset resets it
			// each time the highlighted character moves on.
			animCounter++;
		}

		/// <summary>
		/// フェードの演出を更新.
		/// </summary>
		private void UpdateFade()
		{
			// 状態に応じて処理を変える
			float fadeSpeed = AppData.Instance != null ? AppData.Instance.FadeSpeed : 0.05f;
			// Each call moves FadeAlpha one fadeSpeed step (0.05 when AppData has no instance).
			// The end test runs before the step, so with 0.05 a fade-in from 1.0 reaches 0 after
			// about 20 calls, and OnFadeInFinished fires on the call after that.
			if (FadeStatus == FadeType.FadeIn)
			{
				// フェードイン
				if (FadeAlpha <= 0.0f)
				{
					// イン終了
					FadeStatus = FadeType.None;
					if (nowScene != null)
					{
						nowScene.OnFadeInFinished();
					}
				}
				FadeAlpha = MathHelper.Clamp(FadeAlpha - fadeSpeed, 0.0f, 1.0f);
			}
			else if (FadeStatus == FadeType.FadeOut)
			{
				// フェードアウト
				if (FadeAlpha >= 1.0f)
				{
					// アウト終了
					FadeStatus = FadeType.None;
					if (nowScene != null)
					{
						nowScene.OnFadeOutFinished();
					}
				}
				// A finished fade-out leaves FadeAlpha at 1.0, so the screen stays fully white
				// until FadeIn is called.
				FadeAlpha = MathHelper.Clamp(FadeAlpha + fadeSpeed, 0.0f, 1.0f);
			}
		}

		/// <summary>
		/// 描画.
		/// </summary>
		/// <param name="gameTime">ゲーム内時間.</param>
		/// <param name="spriteBatch">画像制御クラスのインスタンス.</param>
		public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
		{
			if (nowScene != null )
			{
				if (nowScene.IsLoadCompleted)
				{
					// シーン毎に処理を分ける
					nowScene.Draw(gameTime, spriteBatch);
				}
			}

			// The overlay is drawn last, with its own Begin and End, so the scene's Draw must have
			// ended its SpriteBatch before returning.
			DrawFade(spriteBatch);	// フェード描画

		}


		/// <summary>
		/// ローディング中の演出.
		/// </summary>
		/// <returns>The now loading offset.</returns>
		/// <param name="checkIndex">Check index.</param>
		private short getNowLoadingOffset(short checkIndex)
		{
			if (this.targetIndex == checkIndex)
			{
				// The offset rises and then falls over ten frames. animCounter 0 to 4 gives 0, -2,
				// -4, -6, -8; from 5 on, the offset is -10 + (animCounter - 5) * 2, so -10, -8,
				// -6, -4, -2 and 0 at 10.
				short feedValue = (short)(SceneManager.UpLoadingValue * this.animCounter);

				if (this.animCounter < SceneManager.UpPositionFrameNumber)
				{
					// 上昇中
					return feedValue;
				}
				else
				{
					// 下降中
					// 10 = フレームの数
					short movingValue = (short)(SceneManager.UpLoadingValue * SceneManager.UpPositionFrameNumber + (this.animCounter - SceneManager.UpPositionFrameNumber) * SceneManager.DownLoadingValue);

					// At 10 the highlight moves to the next character and the counter restarts;
					// targetIndex runs 0 through 9 and then wraps to 0.
					if (this.animCounter >= 10)
					{
						// 次のローディング時用文字に進める
						this.targetIndex++;
						this.animCounter = 0;
						if (this.targetIndex > SceneManager.NowLoadingStrLength)
						{
							this.targetIndex = 0;
						}
					}

					return movingValue;
				}
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// フェードの描画.
		/// </summary>
		/// <param name="spriteBatch">画像制御クラスのインスタンス.</param>
		private void DrawFade(SpriteBatch spriteBatch)
		{
			// 不透明度が0以上なら
			if (FadeAlpha > 0.0f)
			{
				// 全画面四角で描画する
				Rectangle screen = Game.GraphicsDevice.Viewport.Bounds;
				// FromNonPremultiplied multiplies the white by the alpha, which matches
				// SpriteBatch's default premultiplied blending, so FadeAlpha 0.5 lays a roughly
				// half-strength white over the scene.
				Color color = Color.FromNonPremultiplied(new Vector4(1, 1, 1, FadeAlpha));	// アルファ値
				spriteBatch.Begin();
				spriteBatch.Draw( dot, screen, color );
				spriteBatch.End();
			}
		}

		/// <summary>
		/// フェードインを開始する.
		/// </summary>
		public void FadeIn()
		{
			// Both fade starters overwrite any fade in progress: FadeIn jumps to fully white and
			// clears, and FadeOut jumps to clear and whitens.
			FadeAlpha = 1.0f;
			FadeStatus = FadeType.FadeIn;
		}

		/// <summary>
		/// フェードアウトを開始する.
		/// </summary>
		public void FadeOut()
		{
			FadeAlpha = 0.0f;
			FadeStatus = FadeType.FadeOut;
		}
	}
}
