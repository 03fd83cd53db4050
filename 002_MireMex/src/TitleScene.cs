/*
 * Runs the title menu scene. It builds the UI layout and binds update, draw and touch handlers to
 * named parts, then each frame either drives an open store dialog or updates sprites, UI and
 * input. Keypad and touch both move a single menuIndex, and UpdateMenuSelect keeps each item's
 * on/off image pair in step with it. Modal dialogs are plain flags: HandleInput checks them first
 * and Draw renders them over the menu. Choosing an item stores nextScene and fades out, and
 * OnFadeOutFinished then hands nextScene to the owner.
 */
using System;
using MireMex.Sprites;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sce.PlayStation.Core.Services;

namespace MireMex
{
	public class TitleScene : SceneBase
	{
		private UIManager uiManager;
		private int menuIndex;
		/// <summary>
		/// Set by the OnXxxEnter methods just before FadeOut and read in OnFadeOutFinished, so it
		/// must be assigned before any fade-out finishes.
		/// </summary>
		private SceneBase nextScene;

		Random random = new Random();

		/// <summary>
		/// Non-null only while a store dialog is running; Update uses it to choose between driving
		/// that dialog and running the title screen.
		/// </summary>
		InAppPurchaseManager inAppPurchaseManager;

		/// <summary>
		/// Read once in LoadContent; it decides whether the purchase item counts toward the menu
		/// size and whether touching it moves focus.
		/// </summary>
		private bool isOnline;

		/// <summary>
		/// True when the scene was rebuilt after a successful purchase. It keeps the
		/// purchase-complete dialog up and blocks all menu input until B or Start clears it.
		/// </summary>
		private bool changeVersion;

		public TitleScene(SceneManager owner, bool changeVersion = false)
			: base(owner)
		{
			// 購入フロー制御系変数
			this.changeVersion = changeVersion;
			isPurchaseDialogEnter = false;
			isPurchaseError = false;
		}

		public override void Initialize(GameTime gameTime)
		{
			FadeIn();
			base.Initialize(gameTime);
		}

		public override void LoadContent()
		{
			// オンライン検査
			isOnline = this.GetOnlineState();

			// Registered here so OnDrawBG can fetch it by the same path every frame.
			AddTexture("Content/Graphic/UI/title_bg.dds");
			this.uiManager = UIManager.InitializeUI("Title", this.Content, this.Owner.GraphicsDeviceManager.GraphicsDevice);

			// アサイン
			this.uiManager.AddUpdateEvent("Logo", this.OnUpdateLogo);
			// All five focused-item images share one pulsing handler, so they animate in phase.
			this.uiManager.AddUpdateEvent("HowTo_TurnOn", this.OnUpdateFocusItem);
			this.uiManager.AddUpdateEvent("Start_TurnOn", this.OnUpdateFocusItem);
			this.uiManager.AddUpdateEvent("About_TurnOn", this.OnUpdateFocusItem);
			this.uiManager.AddUpdateEvent("Gallery_TurnOn", this.OnUpdateFocusItem);
			this.uiManager.AddUpdateEvent("Purchase_TurnOn", this.OnUpdateFocusItem);

			this.uiManager.AddDrawEvent("BG", this.OnDrawBG);

			this.uiManager.AddTouchEvent("Logo", this.OnTouchLogo);
			// Touching an unfocused image only moves focus to that item; a second touch on the
			// now-focused image enters it.
			this.uiManager.AddTouchEvent("Start_TurnOff", this.OnTouchStart_TurnOff);
			// Focused images get two handlers: OnTouchEnter plays the enter sound, and the second
			// one performs the item's action.
			this.uiManager.AddTouchEvent("Start_TurnOn", this.OnTouchEnter, this.OnTouchStart_TurnOn);
			this.uiManager.AddTouchEvent("HowTo_TurnOff", this.OnTouchHowTo_TurnOff);
			this.uiManager.AddTouchEvent("HowTo_TurnOn", this.OnTouchEnter, this.OnTouchHowTo_TurnOn);
			this.uiManager.AddTouchEvent("About_TurnOff", this.OnTouchAbout_TurnOff);
			this.uiManager.AddTouchEvent("About_TurnOn", this.OnTouchEnter, this.OnTouchAbout_TurnOn);
			this.uiManager.AddTouchEvent("Gallery_TurnOff", this.OnTouchGallery_TurnOff);
			this.uiManager.AddTouchEvent("Gallery_TurnOn", this.OnTouchEnter, this.OnTouchGallery_TurnOn);
			this.uiManager.AddTouchEvent("Purchase_TurnOff", this.OnTouchPurchase_TurnOff);
			this.uiManager.AddTouchEvent("Purchase_TurnOn", this.OnTouchEnter, this.OnTouchPurchase_TurnOn);
			this.uiManager.AddTouchEvent("AboutBG", this.OnTouchAboutBG);
			this.uiManager.AddDrawEvent("AboutBG", this.OnDrawAboutBG);
			this.uiManager.AddTouchEvent("BG", this.OnTouchTitleBG);

			// Passing false lays out the first focus state without playing the select sound.
			this.UpdateMenuSelect(this.menuIndex, false);

			// Must come after isOnline is read, because the count depends on it; this replaces the
			// field's default of 4.
			menuIndexCount = GetMenuIndexCount();

			SoundManager.Instance.PlayBGM(BgmName.Title);
		}

		public override void UnloadContent()
		{
			// Frees the UI that LoadContent created.
			this.uiManager.Dispose();
			base.UnloadContent();
		}

		public override void Update(GameTime gameTime)
		{
			// セーブエラーチェック(遷移用)
			SaveErrorManager.Update();

			// 購入ダイアログ進行中はタイトルの更新を行わない
			if (inAppPurchaseManager != null) {
				// While the store dialog is active the title screen is frozen. Once the dialog
				// closes, the reference is dropped and title updates resume on the next frame.
				if (inAppPurchaseManager.IsDialogActive == true) {
					inAppPurchaseManager.Update();
				}
				else {
					inAppPurchaseManager = null;
				}
			}
			else {
				SpriteManager.Update(gameTime);

				// UI and input are skipped while a fade runs, so a second choice cannot replace
				// nextScene during the fade-out.
				if (this.IsFadeEnabled == false)
				{
					this.uiManager.Update(gameTime, this.Owner.GraphicsDeviceManager.GraphicsDevice);

					this.HandleInput();

					this.CreateKiraSprite();
				}
			}
		}

		/// <summary>
		/// Dialogs are checked in priority order and each one returns early, so at most one
		/// consumes input per frame and menu movement waits until all are closed. While AboutBG is
		/// visible, that whole block is skipped, yet B or Start still reaches ChangeTitleMode
		/// below.
		/// </summary>
		private void HandleInput()
		{
			// abort= AboutBGの表示チェック
			if (this.uiManager.GetUIPartObject("AboutBG").IsVisible == false)
			{
				// バージョンチェンジ=完全版移行が完了している状態ならAボタン以外入力不可
				if (changeVersion) {
					if (
						InputManager.GetStatus (VirtualButtons.B) == InputState.Push ||
						InputManager.GetStatus (VirtualButtons.Start) == InputState.Push
					) {
						// Push Aボタン
						SoundManager.Instance.PlaySE_Enter ();
						// フラグを落とす
						changeVersion = false;
					}
					// Returning here also skips the confirm at the end, so the press that
					// dismisses the dialog does not enter a menu item in the same frame.
					return;
				}

				// 購入確認ダイアログ制御
				if (isPurchaseDialogEnter) {
					PurchaseDialogEnter();
					return;
				}

				if (isPurchaseError) {
					PurchaseErrorDialog();
					return;
				}

				if (SaveData.Instance.IsGalleryDialog == true) {
					NoticeGalleryDialog();
					return;
				}

				// Adding menuIndexCount before subtracting keeps the value non-negative: with 4
				// items, index 0 becomes (0 + 4 - 1) % 4 = 3.
				if (InputManager.GetStatus(VirtualButtons.Up) == InputState.Push)
				{
					// スティックの上▲押した
					this.menuIndex = (this.menuIndex + this.menuIndexCount - 1) % this.menuIndexCount;
					this.UpdateMenuSelect(this.menuIndex);
				}

				// Wraps forward: with 3 items, index 2 becomes (2 + 1) % 3 = 0.
				if (InputManager.GetStatus(VirtualButtons.Down) == InputState.Push)
				{
					// スティックの下▼押した
					this.menuIndex = (this.menuIndex + 1) % this.menuIndexCount;
					this.UpdateMenuSelect(this.menuIndex);
				}
			}


			// Bボタン押したらメニュー項目を選択を確定させる
			if (
				InputManager.GetStatus(VirtualButtons.B) == InputState.Push ||
				InputManager.GetStatus(VirtualButtons.Start) == InputState.Push)
			{
				// Push Aボタン
				this.ChangeTitleMode();
			}
		}


		/// <summary>
		/// Shows exactly one image of each on/off pair, chosen by focusIndex. Before purchase, slot
		/// 3 (Gallery) holds the purchase button, and Network_Off shows while that slot is
		/// unfocused and isOnline is false. After purchase, slot 3 shows Gallery only once
		/// SelectStageMax reaches 50; below that, the slot is hidden.
		/// </summary>
		private void UpdateMenuSelect(int focusIndex, bool isPlaySE = true)
		{
			this.uiManager.OnUpdate("Start_TurnOff", uiPart =>
			{
				uiPart.IsVisible = focusIndex != (int)SelectMode.Main;
			});

			this.uiManager.OnUpdate("Start_TurnOn", uiPart =>
			{
				uiPart.IsVisible = focusIndex == (int)SelectMode.Main;
			});

			this.uiManager.OnUpdate("HowTo_TurnOff", uiPart =>
			{
				uiPart.IsVisible = focusIndex != (int)SelectMode.HowTo;
			});

			this.uiManager.OnUpdate("HowTo_TurnOn", uiPart =>
			{
				uiPart.IsVisible = focusIndex == (int)SelectMode.HowTo;
			});

			this.uiManager.OnUpdate("About_TurnOff", uiPart =>
			{
				uiPart.IsVisible = focusIndex != (int)SelectMode.About;
			});

			this.uiManager.OnUpdate("About_TurnOn", uiPart =>
			{
				uiPart.IsVisible = focusIndex == (int)SelectMode.About;
			});

			// 購入後と購入前でボタンの数が変わる
			if (SaveData.Instance.IsPurchased == false) {
				// ギャラリーを非表示に
				this.uiManager.OnUpdate("Gallery_TurnOff", uiPart =>
					{
						uiPart.IsVisible = false;
					});

				this.uiManager.OnUpdate("Gallery_TurnOn", uiPart =>
					{
						uiPart.IsVisible = false;
					});

				// 購入ボタンを表示に
				this.uiManager.OnUpdate("Purchase_TurnOff", uiPart =>
					{
						uiPart.IsVisible = focusIndex != (int)SelectMode.Gallery;
					});

				this.uiManager.OnUpdate("Purchase_TurnOn", uiPart =>
					{
						uiPart.IsVisible = focusIndex == (int)SelectMode.Gallery;
					});

				// オンライン非表示
				this.uiManager.OnUpdate("Network_Off", uiPart =>
					{
						uiPart.IsVisible = ((focusIndex != (int)SelectMode.Gallery) && (!isOnline));
					});
			}
			else {
				// 購入ボタンを非表示に
				this.uiManager.OnUpdate("Purchase_TurnOff", uiPart =>
					{
						uiPart.IsVisible = false;
					});

				this.uiManager.OnUpdate("Purchase_TurnOn", uiPart =>
					{
						uiPart.IsVisible = false;
					});

				// オンラインアイコンも念のため非表示に
				this.uiManager.OnUpdate("Network_Off", uiPart =>
					{
						uiPart.IsVisible = false;
					});

				// Matches GetMenuIndexCount, which returns 3 in this case, so the keys never reach
				// the hidden slot.
				if (SaveData.Instance.SelectStageMax < 50) {
					// ギャラリーを非表示に
					this.uiManager.OnUpdate("Gallery_TurnOff", uiPart =>
					{
						uiPart.IsVisible = false;
					});

					this.uiManager.OnUpdate("Gallery_TurnOn", uiPart =>
					{
						uiPart.IsVisible = false;
					});
				}
				else {
					this.uiManager.OnUpdate("Gallery_TurnOff", uiPart =>
						{
							uiPart.IsVisible = focusIndex != (int)SelectMode.Gallery;
						});

					this.uiManager.OnUpdate("Gallery_TurnOn", uiPart =>
						{
							uiPart.IsVisible = focusIndex == (int)SelectMode.Gallery;
						});
				}
			}
			if (isPlaySE)
			{
				SoundManager.Instance.PlaySE_Select();
			}
		}

		private void OnUpdateFocusItem(UIPartObject sender, GameTime gameTime)
		{
			// Pulses between 0 and 1. A sine at 4 rad/s has a period of about 1.57 s, and at t = 0
			// the value is (0 + 1) / 2 = 0.5.
			sender.Amount = ((float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 4.0) + 1.0f) / 2.0f;
		}

		private void OnUpdateLogo(UIPartObject sender, GameTime gameTime)
		{
			// Fades the logo effect back out: after a touch sets 1.0, ten updates of 0.1 bring it
			// to 0, where Math.Max holds it.
			sender.Amount = Math.Max(sender.Amount - 0.1f, 0);
		}

		private void OnTouchLogo(UIPartObject sender, TouchPoint touch)
		{
			if (touch.State == InputState.Push)
			{
				SoundManager.Instance.PlaySE_LogoTouch();
				sender.Amount = 1.0f;
			}
		}

		private void OnTouchStart_TurnOff(UIPartObject sender, TouchPoint touch)
		{
			if (touch.State == InputState.Push)
			{
				this.menuIndex = (int)SelectMode.Main;
				this.UpdateMenuSelect(this.menuIndex);
			}
		}

		private void OnTouchStart_TurnOn(UIPartObject sender, TouchPoint touch)
		{
			if (touch.State == InputState.Push)
			{
				this.OnStartEnter();
			}
		}

		private void OnTouchHowTo_TurnOff(UIPartObject sender, TouchPoint touch)
		{
			if (touch.State == InputState.Push)
			{
				this.menuIndex = (int)SelectMode.HowTo;
				this.UpdateMenuSelect(this.menuIndex);
			}
		}

		private void OnTouchHowTo_TurnOn(UIPartObject sender, TouchPoint touch)
		{
			if (touch.State == InputState.Push)
			{
				this.OnHowToEnter();
			}
		}

		private void OnTouchAbout_TurnOff(UIPartObject sender, TouchPoint touch)
		{
			if (touch.State == InputState.Push)
			{
				this.menuIndex = (int)SelectMode.About;
				this.UpdateMenuSelect(this.menuIndex);
			}
		}

		private void OnTouchAbout_TurnOn(UIPartObject sender, TouchPoint touch)
		{
			if (touch.State == InputState.Push)
			{
				this.OnAboutEnter();
			}
		}

		private void OnTouchGallery_TurnOff(UIPartObject sender, TouchPoint touch)
		{
			if (touch.State == InputState.Push)
			{
				this.menuIndex = (int)SelectMode.Gallery;
				this.UpdateMenuSelect(this.menuIndex);
			}
		}

		private void OnTouchGallery_TurnOn(UIPartObject sender, TouchPoint touch)
		{
			if (touch.State == InputState.Push)
			{
				this.OnGalleryEnter();
			}
		}

		private void OnTouchPurchase_TurnOff(UIPartObject sender, TouchPoint touch)
		{
			// Focus moves to the purchase item by touch only when online.
			if (touch.State == InputState.Push && isOnline) {
				this.menuIndex = (int)SelectMode.Gallery;
				this.UpdateMenuSelect(this.menuIndex);
			}
		}

		private void OnTouchPurchase_TurnOn(UIPartObject sender, TouchPoint touch)
		{
			if (touch.State == InputState.Push)
			{
				// Opens only the confirmation question; the store dialog itself starts in
				// PurchaseDialogEnter when the player confirms.
				isPurchaseDialogEnter = true;
			}
		}

		private void OnTouchTitleBG(UIPartObject sender, TouchPoint touch)
		{
			if (touch.State == InputState.Push)
			{
				SoundManager.Instance.PlaySE_Select();
			}
		}

		private void OnTouchAboutBG(UIPartObject sender, TouchPoint touch)
		{
			if (touch.State == InputState.Push)
			{
				// Hiding the about page gives keypad menu movement and dialog handling back to
				// HandleInput.
				this.uiManager.OnUpdate("AboutBG", uiPart =>
				{
					uiPart.IsVisible = false;
				});
			}
		}

		private void OnTouchEnter(UIPartObject sender, TouchPoint touch)
		{
			if (touch.State == InputState.Push)
			{
				SoundManager.Instance.PlaySE_TitleEnter();
			}
		}

		private void OnStartEnter()
		{
			this.nextScene = new AreaSelectScene(this.Owner);
			this.FadeOut();
		}

		private void OnHowToEnter()
		{
			this.nextScene = new HowToScene(this.Owner);
			this.FadeOut();
		}

		private void OnAboutEnter()
		{
			this.nextScene = new CreditScene(this.Owner);
			this.FadeOut();
		}

		private void OnGalleryEnter()
		{
			this.nextScene = new GalleryModeScene(this.Owner);
			this.FadeOut();
		}


		/// <summary>
		/// The success handler stores the purchase, saves, and replaces this scene with a fresh
		/// TitleScene flagged true, which recounts the menu with the purchased rules and shows the
		/// purchase-complete dialog. A purchase whose ticket is not valid changes nothing. An error
		/// only raises isPurchaseError, which is drawn and dismissed once Update stops driving the
		/// manager.
		/// </summary>
		private void OnPurchaseEnter()
		{
			inAppPurchaseManager = new InAppPurchaseManager();
			inAppPurchaseManager.OnPurchased += product => {
				if (product.IsTicketValid == true) {
					SaveData.Instance.IsPurchased = true;
					SaveData.Instance.SaveXML(SaveData.FileName);
					Owner.ChangeScene(new TitleScene(Owner, true));	// フォントを切り替えるときに、Scenを一度切り替える。
				}
			};
			inAppPurchaseManager.OnError += (phase, result) => {
				// フラグを実行して購入エラーダイアログを表示
				isPurchaseError = true;
			};
			// 購入ダイアログ起動
			inAppPurchaseManager.ShowDialog("UNLOCK");
		}

		private void PurchaseDialogEnter()
		{
			// B or Start confirms and A cancels; if both arrive in one frame, confirm wins. The
			// flag clears either way, so the question is answered only once per request.
			bool Bpress = (InputManager.GetStatus (VirtualButtons.B) == InputState.Push ||
				InputManager.GetStatus (VirtualButtons.Start) == InputState.Push);
			bool Apress = (InputManager.GetStatus (VirtualButtons.A) == InputState.Push);
			if (Bpress || Apress) {
				if (Bpress) {
					SoundManager.Instance.PlaySE_Enter ();

					OnPurchaseEnter();
				} else {
					SoundManager.Instance.PlaySE_Cancel();
				}
				// フラグを落とす
				isPurchaseDialogEnter = false;	
			}
		}

		private void PurchaseErrorDialog()
		{
			// Only B dismisses this dialog; Start does not.
			if (InputManager.GetStatus(VirtualButtons.B) == InputState.Push) {
				SoundManager.Instance.PlaySE_Enter();

				// フラグを落とす
				isPurchaseError = false;	
			}
		}

		private void NoticeGalleryDialog()
		{
			if (InputManager.GetStatus(VirtualButtons.B) == InputState.Push) {
				SoundManager.Instance.PlaySE_Enter();

				// フラグを落とす
				SaveData.Instance.IsGalleryDialog = false;	
				// Saved immediately so that the cleared notice flag persists in the save file.
				SaveData.Instance.SaveXML(SaveData.FileName);
			}
		}

		private void ChangeTitleMode()
		{
			// The sound plays even when menuIndex matches no branch. In slot 3, the purchase state
			// decides between entering Gallery and opening the purchase confirmation.
			SoundManager.Instance.PlaySE_TitleEnter();
			if (this.menuIndex == (int)SelectMode.Main)
			{
				this.OnStartEnter ();
			}
			else if (this.menuIndex == (int)SelectMode.HowTo)
			{
				this.OnHowToEnter ();
			}
			else if (this.menuIndex == (int)SelectMode.About)
			{
				this.OnAboutEnter ();
			}
			else if (this.menuIndex == (int)SelectMode.Gallery)
			{
				if (SaveData.Instance.IsPurchased == true) {
					this.OnGalleryEnter ();
				}
				else {
					// 購入モードに移る
					isPurchaseDialogEnter = true;
				}
			}
		}

		// キラースプライトの表示
		private void CreateKiraSprite()
		{
			// Adds one sparkle per touch point on every frame that reaches this call.
			foreach (TouchPoint touchpoint in InputManager.GetTouches())
			{
				this.CreateKiraSprite(touchpoint.Position);
			}
		}

		private void CreateKiraSprite(Vector2 position)
		{
			// Next(21) yields 0 to 20, and {0:00} pads the value to two digits, so 7 becomes
			// kira_e_07.png.
			string fileName = string.Format("kira_e_{0:00}.png", random.Next(21));
			// Scale is 1.0 plus NextDouble, so it falls between 1 and 2. The sprite is handed to
			// SpriteManager, which updates and draws it.
			var sprite = new KiraSprite
			{
				Atlas = GlobalResource.CommonAtlas,
				AtlasName = fileName,

				Position = position,
				Gravity = new Vector2(random.NextFloat(), random.NextFloat()) / 2.0f,
				Alpha = 0.9f,
				Scale = 1.0f + (float)random.NextDouble()
			};
			SpriteManager.Add(sprite);
		}

		public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
		{
			// The UI is drawn with non-premultiplied blending, then the sparkles are drawn over it
			// with alpha blending in a separate batch.
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
			this.uiManager.Draw(gameTime, spriteBatch);
			spriteBatch.End();

			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
			SpriteManager.Draw(gameTime, spriteBatch);
			spriteBatch.End();

			// 購入完了ダイアログ
			OnDrawBuyCompleteDialog (gameTime, spriteBatch);

			// 購入ダイアログ
			OnDrawBuyCheckDialog(gameTime, spriteBatch);

			// The dialogs draw after the menu and sprites, and the save-error overlay draws last,
			// so it sits above everything else.
			OnDrawBuyErrorDialog(gameTime, spriteBatch);

			// 購入要請ダイアログ
			OnDrawGalleryNotificationDialog(gameTime, spriteBatch);

			// セーブエラーが起きたときの描画
			SaveErrorManager.Draw(gameTime, spriteBatch);
		}

		private void OnDrawBG(UIPartObject sender, GameTime gameTime, SpriteBatch spriteBatch)
		{
			Texture2D bgTexture = this.GetTexture("Content/Graphic/UI/title_bg.dds");
			spriteBatch.DrawBG(bgTexture, Color.White);
		}

		private void OnDrawAboutBG(UIPartObject sender, GameTime gameTime, SpriteBatch spriteBatch)
		{
			Texture2D aboutTexture = this.GetTexture("Content/Graphic/UI/aboutpage.dds");
			spriteBatch.DrawBG(aboutTexture, Color.White);
		}

		void OnDrawBuyCompleteDialog(GameTime gameTime, SpriteBatch spriteBatch)
		{
			if (changeVersion) {
				SceneHelper.DialogDraw (gameTime, spriteBatch, DialogMessage.BuyComplete);
			}
		}

		void OnDrawBuyCheckDialog(GameTime gameTime, SpriteBatch spriteBatch)
		{
			if (isPurchaseDialogEnter) {
				SceneHelper.DialogDraw (gameTime, spriteBatch, DialogMessage.ProductBuyCheck);
			}
		}

		void OnDrawGalleryNotificationDialog(GameTime gameTime, SpriteBatch spriteBatch)
		{
			if (SaveData.Instance.IsGalleryDialog == true) {
				SceneHelper.DialogDraw (gameTime, spriteBatch, DialogMessage.GalleryNotice);
			}
		}

		void OnDrawBuyErrorDialog(GameTime gameTime, SpriteBatch spriteBatch)
		{
			if (isPurchaseError) {
				SceneHelper.DialogDraw (gameTime, spriteBatch, DialogMessage.BuyFailed);
			}
		}


		public override void OnFadeOutFinished()
		{
			// Uses whichever scene the most recent OnXxxEnter stored.
			this.Owner.ChangeScene(this.nextScene);
		}

		// 購入モードで必要なページ数を変更する
		int GetMenuIndexCount()
		{
			// Before purchase the count is 4, or 3 when offline because the purchase slot is
			// dropped. After purchase it is 3 until SelectStageMax reaches 50, then 4.
			if (SaveData.Instance.IsPurchased == false) {
				// 購入前
				int minusCount = (isOnline == true) ? 0 : -1;

				return (int)SelectMode.Count + minusCount;
			} else {
				// 購入後 Galleryが出現するか
				if (SaveData.Instance.SelectStageMax < 50) {
					// 出なかったら
					return (int)SelectMode.Gallery;

				} else {
					return (int)SelectMode.Count;
				}
			}
		}

		// ネットワーク接続確認
		bool GetOnlineState()
		{
			// Returns true, so isOnline is true and the purchase slot counts toward the menu.
			return true;
		}

		/// <summary>
		/// The order here sets each item's menu index, and Count is the item total used for
		/// wrap-around.
		/// </summary>
		enum SelectMode
		{
			Main,
			HowTo,
			About,
			Gallery,
			Count
		}

		/// <summary>
		/// Default of 4; LoadContent replaces it with the value from GetMenuIndexCount.
		/// </summary>
		int menuIndexCount = (int)SelectMode.Count;

		// 購入フロー制御フラグ（購入モードから抜ける場合EXITさせたくない）
		bool isPurchaseDialogEnter;
		bool isPurchaseError;
	}

	public struct TouchPoint
	{
		public InputState State { get; set; }
		public Vector2 Position { get; set; }
		public bool Repeat { get; set; }

		public override string ToString()
		{
			return string.Format("[TouchPoint: State={0}, Position={1}, Repeat={2}]", this.State, this.Position, this.Repeat);
		}

		/// <summary>
		/// Preset with State Push; Position and Repeat keep their default values.
		/// </summary>
		public static readonly TouchPoint Push = new TouchPoint { State = InputState.Push };
	}
}
