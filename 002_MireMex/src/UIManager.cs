/*
 * Builds and drives one screen of UI parts. The static Initialize loads every group template from
 * an XML file; InitializeUI then picks a group by name, loads its texture atlas if one is named,
 * and wraps each part in a UIPartObject. Callers attach update, draw and touch handlers by part
 * name, then call Update and Draw each frame. List order decides both drawing order and which part
 * gets a touch first, and Dispose releases the atlas and every part object.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using System.Linq;

namespace MireMex {
	public class UIManager : IDisposable {
		public TextureAtlas TextureAtlas { get; private set; }

		/// <summary>
		/// UIの設定の記述場所
		/// </summary>
		public const string FileName = "./Application/Content/UISettings.xml";

		/// <summary>
		/// UIGroupのリスト
		/// </summary>
		static List<UIGroup> Template;

		/// <summary>
		/// UISettings.xmlの読み込み
		/// </summary>
		/// <param name="filename">ファイル名</param>
		public static void Initialize(string filename) {
			// Must run before InitializeUI, which reads this shared template list.
			Template = Serializer.Load<List<UIGroup>>(filename, false);
		}

		/// <summary>
		/// UIを使用するために最初に必要なデータを読み込む
		/// </summary>
		/// <param name="groupName">グループの名前</param>
		/// <param name="content">コンテント</param>
		public static UIManager InitializeUI(string groupName, ContentManager content, GraphicsDevice graphicDevice) {
			var ui = new UIManager();
			// First throws InvalidOperationException when no group has this name.
			var data = Template.First(x => x.Name == groupName);
			if(!string.IsNullOrEmpty(data.TextureAtlas)) {
				var atlas = TextureAtlas.Load(data.TextureAtlas, graphicDevice);
				ui.TextureAtlas = atlas;
			}
			foreach (var item in data.Parts) {
				var obj = new UIPartObject(item, content, graphicDevice);
				// Parts flagged IsTextureAtlas take their texture and source rectangle from the
				// group's atlas, so their group must name one.
				if (item.IsTextureAtlas) {
					var subTexture = ui.TextureAtlas.GetSubTexture(item.Asset);
					obj.SubTexture = subTexture;
					obj.Texture = ui.TextureAtlas.Texture;
				}
				ui.uiObjectList.Add(obj);
			}
			return ui;
		}

		public virtual void Dispose() {
			if (TextureAtlas != null) {
				TextureAtlas.Dispose();
			}
			foreach(var item in uiObjectList)
			{
				item.Dispose();
			}
			uiObjectList.Clear();
		}

		/// <summary>
		/// Updateイベントを追加する
		/// </summary>
		/// <param name="name">イベントを登録する対象の名前</param>
		/// <param name="actions">追加するイベント</param>
		public void AddUpdateEvent(string name, params Action<UIPartObject, GameTime>[] actions) {
			// Throws when no part has this name, unlike GetUIPartObject, which returns null.
			var target = uiObjectList.First(x => x.UIPart.Name == name);
			foreach (var action in actions) {
				target.UpdateEvent += action;
			}
		}

		/// <summary>
		/// Drawイベントを追加する
		/// </summary>
		/// <param name="name">イベントを登録する対象の名前</param>
		/// <param name="actions">追加するイベント</param>
		public void AddDrawEvent(string name, params Action<UIPartObject, GameTime, SpriteBatch>[] actions) {
			var target = uiObjectList.First(x => x.UIPart.Name == name);
			foreach (var action in actions) {
				target.DrawEvent += action;
			}
		}

		/// <summary>
		/// タッチイベントを登録する
		/// </summary>
		/// <param name="name">イベントを登録するUIの名前</param>
		/// <param name="actions">追加するイベント</param>
		public void AddTouchEvent(string name, params Action<UIPartObject, TouchPoint>[] actions) {
			var target = uiObjectList.First(x => x.UIPart.Name == name);
			foreach(var action in actions) {
				target.TouchEvent += action;
			}
		}

		/// <summary>
		/// Runs the action once, immediately, on the named part; nothing is stored for later
		/// frames.
		/// </summary>
		public void OnUpdate(string name, Action<UIPartObject> action) {
			var target = uiObjectList.First(x => x.UIPart.Name == name);
			action(target);
		}

		/// <summary>
		/// 更新処理
		/// </summary>
		public void Update(GameTime gameTime, GraphicsDevice graphicDevice) {
			foreach (var uiObj in uiObjectList) {
				uiObj.Update(gameTime, graphicDevice);
			}
			// Touches are handled only after every part has updated this frame.
			UpdateTouch();
		}

		/// <summary>
		/// ロード中の更新
		/// </summary>
		public void NowLoadingUpdate() {
			
		}

		/// <summary>
		/// タッチの更新処理
		/// </summary>
		public void UpdateTouch() {
			
				foreach (var touch in InputManager.GetTouches()) {
					// Walks from the end of the list, the part drawn last and so on top, toward
					// the first. The first visible part under the touch that has a touch handler
					// consumes the touch, and parts without handlers let it fall through to those
					// below.
					for (int i = uiObjectList.Count - 1; i >= 0; --i) {
						var uiObj = uiObjectList[i];
						if (uiObj.IsVisible && uiObj.Intersects(touch.Position.ToPoint()) && uiObj.OnTouchEvent(touch)) {
							break;
						}
					}
				}
		}

		/// <summary>
		/// 描画
		/// </summary>
		public void Draw(GameTime gameTime, SpriteBatch spriteBatch) {
			// Draws in list order, so later parts cover earlier ones.
			foreach (var uiObj in uiObjectList) {
				uiObj.Draw(gameTime, spriteBatch);
			}
		}

        public void AddUIPartObject(UIPartObject uiPartObject)
		{
			// An appended part is drawn above all existing parts and is tested for touches before
			// them.
			uiObjectList.Add(uiPartObject);
		}

		public UIPartObject GetUIPartObject(string name)
		{
			// Returns the first part with a matching name, or null when there is none.
			foreach(var uiPartObject in uiObjectList)
			{
				if(uiPartObject.UIPart.Name == name)
				{
					return uiPartObject;
				}
			}
			return null;
		}

		List<UIPartObject> uiObjectList = new List<UIPartObject>();
	}
}
