/*
 * Runs the how-to screen: a list of titles loaded from HowToData.xml, plus a detail view. The
 * detail view types out each page's message one character at a time, blinks a Next marker once the
 * text is complete, and cycles the page's frame textures. Both views share one UI layout and are
 * crossfaded by phaseAmount, which Update moves 0.05 per update toward 0 for the list or 1 for the
 * detail view. Every part registered with OnUpdateTween copies that value into its Amount. Keys
 * and touches are ignored while phaseAmount lies between the two ends, and backing out of the list
 * fades to TitleScene.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MireMex {
	public class HowToScene : SceneBase {
		private enum Phase {
			Index,
			Detail,
		}

		private UIManager uiManager;

		private Phase phase;
		/// <summary>
		/// 0 means the list is fully shown and 1 means the detail view is. At 0.05 per update, a
		/// full switch takes 20 updates.
		/// </summary>
		private float phaseAmount;

		private BMFont font;
		private HowToData[] howToDataList;

		private int howToIndex;
		private int pageIndex;

		/// <summary>
		/// Updates left before the next character of the page message is revealed.
		/// </summary>
		private int currentTextInterval;
		private string currentText;
		/// <summary>
		/// Drives the Next marker's blink; it is reset whenever a character is revealed.
		/// </summary>
		private int nextVisibleCount;

		private int frameIndex;
		private float frameInterval;
		/// <summary>
		/// Seconds left before the animation steps to the next texture; it is refilled from
		/// frameInterval.
		/// </summary>
		private float currentFrameInterval;
		private List<Texture2D> frameTextures;

		public HowToScene( SceneManager owner ) : base( owner ) {
		}

		public override void Initialize( GameTime gameTime ) {
			FadeIn();
			base.Initialize( gameTime );
		}

		public override void LoadContent() {
			AddTexture( "Content/Graphic/UI/area_01_bg.dds" );
			uiManager = UIManager.InitializeUI( "HowTo", Content, Owner.GraphicsDeviceManager.GraphicsDevice );

			uiManager.AddDrawEvent( "BG", OnDrawBG );
			uiManager.AddTouchEvent( "BG", OnTouchTitleBG );

			uiManager.AddTouchEvent( "List_Ok", OnTouchList_Ok );
			uiManager.AddTouchEvent( "List_Back", OnTouchList_Back );
			uiManager.AddTouchEvent( "Detail_Back", OnTouchDetail_Back );
			uiManager.AddDrawEvent( "FrameImage", OnDrawFrameImage );
			uiManager.AddDrawEvent( "Header", OnDrawHeader );
			uiManager.AddDrawEvent( "Page", OnDrawPage );
			uiManager.AddDrawEvent( "Message", OnDrawMessage );

			uiManager.AddUpdateEvent( "List_Ok", OnUpdateTween );
			uiManager.AddUpdateEvent( "List_Back", OnUpdateTween );
			uiManager.AddUpdateEvent( "Detail_Back", OnUpdateTween );
			uiManager.AddUpdateEvent( "FrameImage", OnUpdateTween );
			uiManager.AddUpdateEvent( "Frame", OnUpdateTween );
			uiManager.AddUpdateEvent( "HeaderFrame", OnUpdateTween );
			uiManager.AddUpdateEvent( "Header", OnUpdateTween );
			uiManager.AddUpdateEvent( "MessageFrame", OnUpdateTween );
			uiManager.AddUpdateEvent( "Message", OnUpdateTween );
			uiManager.AddUpdateEvent( "Page", OnUpdateTween );
			uiManager.AddUpdateEvent( "Next", OnUpdateTween );

			// Registers Title_01 to Title_06. GetHowToIndex parses the number back out of these
			// names, so any title part must keep the Prefix_NN form.
			for ( int i = 0 ; i < 6 ; i++ ) {
				string partName = string.Format( "Title_{0:00}", i + 1 );
				uiManager.AddTouchEvent( partName, OnTouchTitle );
				uiManager.AddUpdateEvent( partName, OnUpdateTween );
				uiManager.AddDrawEvent( partName, OnDrawTitle );
			}

			font = GlobalResource.Setofont24;
			howToDataList = Serializer.Load<HowToData[]>( Helper.GetAppContent( "Content/HowToData.xml" ), false );

			howToIndex = 0;
			pageIndex = 0;
			currentTextInterval = 0;
			// currentText is the revealed prefix of the page message; starting empty keeps Length
			// valid for the comparisons in the update methods.
			currentText = "";

			frameTextures = new List<Texture2D>();

			phase = Phase.Index;
		}

		public override void UnloadContent() {
			uiManager.Dispose();
			DisposeFrameTexture();

			base.UnloadContent();
		}

		private void DisposeFrameTexture() {
			foreach ( var item in frameTextures ) {
				item.Dispose();
			}
			frameTextures.Clear();
		}

		public override void Update( GameTime gameTime ) {
			// Nothing updates during a fade, so input cannot start a transition while the screen
			// is fading in or out.
			if ( IsFadeEnabled ) {
				return;
			}
			uiManager.Update( gameTime, Owner.GraphicsDeviceManager.GraphicsDevice );
			HandleInput();
			var prevPhaseAmount = phaseAmount;
			if ( phase == Phase.Index ) {
				phaseAmount = MathHelper.Clamp( phaseAmount - 0.05f, 0f, 1f );
				// Frame textures are freed only on the update where the list becomes fully visible
				// again, so the fading detail view can still draw them.
				if ( phaseAmount == 0 && prevPhaseAmount > 0 ) {
					DisposeFrameTexture();
				}
			} else if ( phase == Phase.Detail ) {
				UpdateDetail( gameTime );
				phaseAmount = MathHelper.Clamp( phaseAmount + 0.05f, 0f, 1f );
			}
		}

		private void OnUpdateTween( UIPartObject sender, GameTime gameTime ) {
			sender.Amount = phaseAmount;
		}

		private void UpdateDetail( GameTime gameTime ) {
			UpdateMessage();
			UpdateNextUIPart();
			UpdateFrame( gameTime );
		}

		private void HandleInput() {
			// Same test as GetScrollStatus: keys do nothing until a crossfade has finished.
			if ( phaseAmount > 0f && phaseAmount < 1f ) {
				return;
			}
			if ( phase == Phase.Index ) {
				if ( InputManager.GetStatus( VirtualButtons.Up ) == InputState.Push ) {
					// Adding Length-1 steps back one entry without a negative remainder. With 6
					// entries, index 0 becomes (0+5)%6 = 5.
					howToIndex = ( howToIndex + ( howToDataList.Length - 1 ) ) % howToDataList.Length;
					SoundManager.Instance.PlaySE_Select();
				} else if ( InputManager.GetStatus( VirtualButtons.Down ) == InputState.Push ) {
					howToIndex = ( howToIndex + 1 ) % howToDataList.Length;
					SoundManager.Instance.PlaySE_Select();
				}
			}
			// B confirms the selection or advances the page; A leaves the list or returns from the
			// detail view. Both reuse the touch handlers with the matching UI part.
			if ( InputManager.GetStatus( VirtualButtons.B ) == InputState.Push ) {
				if ( phase == Phase.Index ) {
					var sender = uiManager.GetUIPartObject( "List_Ok" );
					OnTouchList_Ok( sender, TouchPoint.Push );
				} else {
					UpdateNextPage();
				}
			} else if ( InputManager.GetStatus( VirtualButtons.A ) == InputState.Push ) {
				if ( phase == Phase.Index ) {
					var sender = uiManager.GetUIPartObject( "List_Back" );
					OnTouchList_Back( sender, TouchPoint.Push );
				} else {
					var sender = uiManager.GetUIPartObject( "Detail_Back" );
					OnTouchDetail_Back( sender, TouchPoint.Push );
				}
			}
		}

		private void UpdateMessage() {
			var data = GetHowToData();
			var page = data.Pages[pageIndex];
			// When the countdown is at 0, one character is revealed and the countdown is refilled
			// with N = HowToTextInterval, so a new character appears every N+1 updates. With N =
			// 2, characters appear on updates 1, 4 and 7.
			if ( currentTextInterval <= 0 ) {
				var text = page.ToMessage();
				if ( currentText.Length < text.Length ) {
					currentText = text.Substring( 0, currentText.Length + 1 );
					nextVisibleCount = 0;
					// Each new character hides Next and restarts its blink count, so the marker
					// only shows once the text is complete.
					uiManager.GetUIPartObject( "Next" ).IsVisible = false;
				}
				currentTextInterval = AppData.Instance.HowToTextInterval;
			} else {
				currentTextInterval--;
			}
		}

		private void UpdateNextUIPart() {
			var data = GetHowToData();
			var page = data.Pages[pageIndex];
			var text = page.ToMessage();
			if ( currentText.Length < text.Length ) {
				return;
			}
			var interval = AppData.Instance.HowToNextInterval;
			// The count cycles through 0..2·interval-1, and the marker shows while it is below
			// interval. With interval 30, it is visible for 30 updates and hidden for 30.
			nextVisibleCount = ( nextVisibleCount + 1 ) % ( interval * 2 );
			var visible = nextVisibleCount / interval == 0;

			uiManager.GetUIPartObject( "Next" ).IsVisible = visible;
		}

		private void UpdateFrame( GameTime gameTime ) {
			if ( frameTextures == null ||
				frameTextures.Count == 0 ) {
				return;
			}
			// Uses elapsed seconds, not updates. At most one frame is advanced per update, and the
			// timer refills to the full interval without carrying the overshoot.
			currentFrameInterval -= (float)gameTime.ElapsedGameTime.TotalSeconds;
			if ( currentFrameInterval <= 0f ) {
				frameIndex = ( frameIndex + 1 ) % frameTextures.Count;
				currentFrameInterval = frameInterval;
			}
		}

		private void OnTouchTitleBG( UIPartObject sender, TouchPoint touch ) {
			// Tapping the background advances the detail view only; in the list it does nothing.
			if ( phase == Phase.Detail &&
				touch.State == InputState.Push &&
				GetScrollStatus() == false ) {
				UpdateNextPage();
			}
		}

		private void OnTouchList_Ok( UIPartObject sender, TouchPoint touch ) {
			if ( touch.State == InputState.Push &&
				GetScrollStatus() == false ) {
				// Simulates a push on the highlighted title part, so keyboard and touch selection
				// share OnTouchTitle.
				var name = string.Format( "Title_{0:00}", howToIndex + 1 );
				var button = uiManager.GetUIPartObject( name );
				OnTouchTitle( button, new TouchPoint { State = InputState.Push } );
			}
		}

		private void OnTouchList_Back( UIPartObject sender, TouchPoint touch ) {
			if ( touch.State == InputState.Push &&
				GetScrollStatus() == false ) {
				SoundManager.Instance.PlaySE_Cancel();
				FadeOut();
			}
		}

		private void OnTouchDetail_Back( UIPartObject sender, TouchPoint touch ) {
			if ( touch.State == InputState.Push &&
				GetScrollStatus() == false ) {
				SoundManager.Instance.PlaySE_Cancel();
				// Going back only sets the phase; Update then fades phaseAmount down and frees the
				// frame textures at 0.
				phase = Phase.Index;
			}
		}

		private void OnTouchDetail_Last_Back( UIPartObject sender, TouchPoint touch ) {
			if ( touch.State == InputState.Push &&
				GetScrollStatus() == false ) {
				// Same as Detail_Back, but with the Enter sound, because it is reached by
				// finishing the last page.
				SoundManager.Instance.PlaySE_Enter();
				phase = Phase.Index;
			}
		}

		/// <summary>
		/// Has three outcomes per press: finish typing the current page at once, move to the next
		/// page, or on the last page return to the list. Because of the guard at 429, the modulo at
		/// 431 never wraps.
		/// </summary>
		private void UpdateNextPage() {
			if ( phase == Phase.Index ||
				phaseAmount < 1f ) {
				return;
			}
			var data = GetHowToData();
			var page = data.Pages[pageIndex];
			var text = page.ToMessage();
			if ( currentText.Length < text.Length ) {
				currentText = text;
				SoundManager.Instance.PlaySE_Select();
			} else if ( pageIndex < data.Pages.Count - 1 ) {
				currentText = "";
				pageIndex = ( pageIndex + 1 ) % data.Pages.Count;
				UpdateFrameTextures();
				SoundManager.Instance.PlaySE_Select();
			} else {
				var button = uiManager.GetUIPartObject( "Detail_Back" );
				OnTouchDetail_Last_Back( button, TouchPoint.Push );
			}
		}

		private void UpdateFrameTextures() {
			var data = GetHowToData();
			var page = data.Pages[pageIndex];
			// A page without textures keeps the previous page's animation running, since only a
			// non-empty list replaces the current frames.
			if ( page.Textures != null &&
				page.Textures.Count > 0 ) {
				DisposeFrameTexture();
				foreach ( var item in page.Textures ) {
					frameTextures.Add( Helper.LoadTexture2D( GraphicsDevice, item ) );
				}
				frameIndex = 0;
				frameInterval = page.Interval;
				currentFrameInterval = frameInterval;
			}
		}

		private void OnUpdateFocusItem( UIPartObject sender, GameTime gameTime ) {
			// Maps a sine into the range 0..1. With a factor of 4 it completes one pulse about
			// every 1.57 seconds.
			sender.Amount = ( (float)Math.Sin( gameTime.TotalGameTime.TotalSeconds * 4 ) + 1 ) * 0.5f;
		}

		private void OnTouchTitle( UIPartObject sender, TouchPoint touch ) {
			if ( touch.State == InputState.Push &&
				GetScrollStatus() == false ) {
				phase = Phase.Detail;
				SoundManager.Instance.PlaySE_Select();
				var index = GetHowToIndex( sender );
				howToIndex = index;
				pageIndex = 0;
				// A countdown of 0 makes the first character appear on the first detail update.
				currentTextInterval = 0;
				currentText = "";
				UpdateFrameTextures();
			}
		}

		private HowToData GetHowToData() {
			return GetHowToData( howToIndex );
		}

		private HowToData GetHowToData( int index ) {
			return howToDataList[index];
		}

		public override void Draw( GameTime gameTime, SpriteBatch spriteBatch ) {
			// NonPremultiplied blending assumes texture colours are not premultiplied by alpha.
			spriteBatch.Begin( SpriteSortMode.Deferred, BlendState.NonPremultiplied );
			uiManager.Draw( gameTime, spriteBatch );
			spriteBatch.End();
		}

		private void OnDrawBG( UIPartObject sender, GameTime gameTime, SpriteBatch spriteBatch ) {
			var texture = GetTexture( "Content/Graphic/UI/area_01_bg.dds" );
			spriteBatch.DrawBG( texture, Color.White );
		}

		private void OnDrawFrameImage( UIPartObject sender, GameTime gameTime, SpriteBatch spriteBatch ) {
			// The index is checked because the frames can be cleared and reloaded with fewer
			// textures than before.
			if ( frameTextures == null ||
				frameTextures.Count == 0 ||
				frameIndex >= frameTextures.Count ) {
				return;
			}
			var texture = frameTextures[frameIndex];
			var rect = sender.GetRectangle();
			spriteBatch.DrawHowTo( texture, new Vector2( rect.X, rect.Y ), Color.White );
		}

		private void OnDrawHeader( UIPartObject sender, GameTime gameTime, SpriteBatch spriteBatch ) {
			var data = GetHowToData();
			spriteBatch.DrawString( font, data.Title, sender, Color.White );
		}

		private void OnDrawTitle( UIPartObject sender, GameTime gameTime, SpriteBatch spriteBatch ) {
			int index = GetHowToIndex( sender );
			HowToData data = GetHowToData( index );
			Rectangle rect = sender.GetRectangle();
			// The highlighted title is drawn white and the others gray, so the keyboard selection
			// is visible.
			Color color = index == howToIndex ? Color.White : Color.Gray;
			sender.DrawPart( spriteBatch, rect, color );
			spriteBatch.DrawString( font, data.Title, sender, Color.White );
		}

		private void OnDrawPage( UIPartObject sender, GameTime gameTime, SpriteBatch spriteBatch ) {
			var rect = sender.GetRectangle();
			var pos = new Vector2( rect.X, rect.Y );
			var howToData = GetHowToData();
			// Shows page 3 of 10 as "03/10".
			var text = string.Format( "{0:00}/{1:00}", pageIndex + 1, howToData.Pages.Count );
			spriteBatch.DrawString( font, text, pos, Color.White );
		}

		private void OnDrawMessage( UIPartObject sender, GameTime gameTime, SpriteBatch spriteBatch ) {
			var rect = sender.GetRectangle();
			var pos = new Vector2( rect.X, rect.Y );
			spriteBatch.DrawString( font, currentText, pos, Color.White );
		}

		public override void OnFadeOutFinished() {
			Owner.ChangeScene( new TitleScene( Owner, false ) );
		}

		private int GetHowToIndex( UIPartObject sender ) {
			var name = sender.UIPart.Name;
			// "Title_03" splits into "Title" and "03", giving index 2. A name without an
			// underscore or a number after it would throw here.
			return int.Parse( name.Split( '_' )[1] ) - 1;
		}

		private bool GetScrollStatus() {
			// True while the views are crossfading; every touch handler ignores input then.
			return phaseAmount > 0f && phaseAmount < 1f;
		}
	}
}
