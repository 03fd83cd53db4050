/*
 * Wraps one UIPart for drawing and input. It holds the texture or atlas sub-texture, visibility,
 * tint and tween amount, and raises caller-supplied update, draw and touch events. Drawing uses
 * the destination rectangle from GetRectangle, and the same rectangle drives hit tests. Parts that
 * name an asset can read its .xnb bytes asynchronously into buffer, with flags and assetLoadType
 * tracking progress.
 */
using System;
using Microsoft.Xna.Framework;
using System.IO;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using System.Xml.Serialization;

namespace MireMex {
	public class UIPartObject : IDisposable {
		public FileStream inputStream;

		Texture2D dot = null;

		public event Action<UIPartObject, GameTime> UpdateEvent;

		public event Action<UIPartObject, GameTime, SpriteBatch> DrawEvent;

		public event Action<UIPartObject, TouchPoint> TouchEvent;

		public UIPart UIPart { get; private set; }

		public Texture2D Texture { get; set; }

		public SubTexture SubTexture { get; set; }

		public bool IsVisible { get; set; }

		public float Amount { get; set; }

		public bool IsLoadComplete { get; set; }

		public bool IsBeforeLoadComplete { get; set; }

		public byte[] buffer { get; set; }

		public Color DrawColor { get; set; }

		public AssetLoadType assetLoadType { get; set; }

		public UIPartObject(UIPart uiPart, ContentManager content, GraphicsDevice graphicDevice)
		{
			UIPart = uiPart;
			IsVisible = uiPart.IsVisible;
			DrawColor = Color.White;
			assetLoadType = AssetLoadType.None;
			// ロードが必要な時,必要でない時
			if(string.IsNullOrEmpty(UIPart.Asset)) {
				IsLoadComplete = true;
				IsBeforeLoadComplete = true;
				assetLoadType = AssetLoadType.Complete;
			}
			else
			{
				IsBeforeLoadComplete = false;
				IsLoadComplete = false;
			}
			// A 1x1 white texture owned by this object and released in Dispose.
			dot = new Texture2D(graphicDevice, 1, 1);
			dot.SetData(new[] { Color.White });
		}

		public virtual void Dispose() {
			// The IsDisposed check lets Dispose be called more than once.
			if (dot != null && !dot.IsDisposed) {
				dot.Dispose();
			}
		}

		public void AssetLoadStart()
		{
			if(!string.IsNullOrEmpty(UIPart.Asset))
			{
				AsyncCallback asyncCallback = new AsyncCallback(OnCompletedRead);
				// The path is built as /Application/Content/<Asset>.xnb, and the stream stays open
				// until OnCompletedRead ends the read.
				inputStream = File.OpenRead("/Application/Content/" + UIPart.Asset + ".xnb");
				buffer = new byte[inputStream.Length];
				// Requests the whole file length in one BeginRead and passes the stream as state,
				// so the callback can end the read and close the stream.
				inputStream.BeginRead(buffer, 0, (int)inputStream.Length, asyncCallback, inputStream);
				assetLoadType = AssetLoadType.Start;
			}
			else
			{
				IsLoadComplete = true;
				IsBeforeLoadComplete = true;
				assetLoadType = AssetLoadType.Complete;
			}
		}

		void OnCompletedRead(System.IAsyncResult result)
		{
			// Disposing the stream closes the file, and EndRead rethrows any read error here.
			using (var stream = (FileStream)result.AsyncState) {
				stream.EndRead(result);
			}
			// Only IsLoadComplete changes here; assetLoadType stays at Start.
			IsLoadComplete = true;
		}

		/// <summary>
		/// 更新
		/// </summary>
		public void Update(GameTime gameTime, GraphicsDevice graphicDevice) {
			if (UpdateEvent != null) {
				UpdateEvent(this, gameTime);
			}
		}

		/// <summary>
		/// 描画する
		/// </summary>
		public void Draw(GameTime gameTime, SpriteBatch spriteBatch) {
			var dest = GetRectangle();
			// A draw handler replaces default drawing entirely. Both paths are skipped while the
			// part is invisible, and with no handler and no texture nothing is drawn.
			if (DrawEvent != null && IsVisible)
			{
				DrawEvent(this, gameTime, spriteBatch);
			}
			else if (Texture != null && IsVisible) {
				DrawPart(spriteBatch, dest, DrawColor);
			}
		}

		public void DrawPart(SpriteBatch spriteBatch, Rectangle dest, Color color)
		{
			// Atlas parts use their sub-texture's rectangle, and other parts use Source from the
			// settings.
			var source = UIPart.IsTextureAtlas ? this.SubTexture.ToRectangle() : UIPart.Source;
			spriteBatch.Draw(Texture, dest, source, color);
		}

		private void DrawRect(SpriteBatch spriteBatch, Rectangle dest)
		{
		}

		/// <summary>
		/// 現在の描く領域の矩形を取得
		/// </summary>
		/// <returns>矩形</returns>
		public Rectangle GetRectangle() {
			// Blends Rectangle toward Tween by Amount through the Lerp extension on Rectangle.
			return UIPart.Rectangle.Lerp(UIPart.Tween, Amount);
		}

		public bool Intersects(Point position)
		{
			var rect = GetRectangle();
			// Edges are inclusive on all sides, so a rectangle at X 0 with Width 10 accepts X from
			// 0 to 10, which is eleven columns.
			if (position.X >= rect.X && position.Y >= rect.Y && position.X <= rect.X + rect.Width && position.Y <= rect.Y + rect.Height)
			{
				return true;
			}
			return false;
		}

		public bool OnTouchEvent(TouchPoint touch)
		{
			// Returning false tells UIManager.UpdateTouch to keep passing the touch to the parts
			// below.
			if(TouchEvent == null)
			{
				return false;
			}
			TouchEvent(this, touch);
			return true;
		}
	}
}
