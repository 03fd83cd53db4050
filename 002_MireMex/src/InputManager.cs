/*
 * Polls keyboard, gamepad, mouse and touch panel and turns them into per-button and per-touch
 * states that the rest of the game reads through static getters. UpdateStatus must run once each
 * frame before any getter, because every state and hold count is measured in calls to it. Each
 * button keeps a two-bit history, with the previous frame in bit 1 and the current frame in bit 0,
 * plus a count of consecutive held frames that drives key repeat. Touch slot 0 always holds the
 * left mouse button, and the following slots take touch panel locations in the order the panel
 * reports them.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace MireMex {
	/// <summary>
	/// 入力管理クラス
	/// </summary>
	public class InputManager {
		// タッチ可能な最大数
		const int TouchPointMax = 11;


		/// <summary>
		/// そのフレームにボタンが押された状態かを取得
		/// キーリピートなし
		/// </summary>
		/// <returns>ボタンの入力状態</returns>
		/// <param name="button">取得したいボタン名</param>
		public static InputState GetStatus(VirtualButtons button) {
			// Returns the raw two-bit history cast to InputState, with no repeat, so it only
			// reflects input as of the last UpdateStatus call.
			return (InputState)buttonStatus[(int)button];
		}

		/// <summary>
		/// キーリピートあり
		/// </summary>
		public static bool GetRepeatStatus(VirtualButtons button) {
			var status = (InputState)buttonStatus[(int)button];
			// Adds repeats while the button is held: with KeyRepeatBegin 60 and KeyRepeatFrame 5,
			// the first repeat fires on held frame 65, then on 70, 75 and so on.
			var isRepeat = IsRepeatPush(pressCount[(int)button]);
			return status == InputState.Push || isRepeat;
		}

		/// <summary>
		/// 現在のタッチの状態を取得する
		/// </summary>
		/// <returns>TouchPointのデータ</returns>
		public static IEnumerable<TouchPoint> GetTouches() {
			for (int i = 0; i < TouchPointMax; ++i) {
				// Slots whose state casts to Free are skipped, and Repeat uses the same hold
				// timing as the buttons.
				var status = (InputState)touchStatus[i];
				if (status == InputState.Free) continue;
				var repeat = IsRepeatPush(touchPressCount[i]);
				yield return new TouchPoint {
					State = status,
					Position = touchPoints[i],
					Repeat = repeat
				};
			}
		}

		private static bool IsRepeatPush(int count) {
			// The comparison is strictly greater than 60, so held frame 60 itself never repeats,
			// and the modulo picks every fifth frame after that.
			return count > KeyRepeatBegin && count % KeyRepeatFrame == 0;
		}

		/// <summary>
		/// Gets the index of the current player.
		/// </summary>
		/// <value>The index of the current player.</value>
		public static PlayerIndex CurrentPlayerIndex { get; set; }

		/// <summary>
		/// Stick deflection of half its range or more counts as a direction press in the Up, Down,
		/// Left and Right checks.
		/// </summary>
		private const float ThumbStickDeadZone = 0.5f;
		private const int KeyRepeatBegin = 60;
		private const int KeyRepeatFrame = 5;

		/// <summary>
		/// Two-bit histories indexed by VirtualButtons; values stay in 0..3 because UpdateStatus
		/// masks them with 3.
		/// </summary>
		private static int[] buttonStatus = new int[(int)VirtualButtons.__MaxCount__];
		/// <summary>
		/// Consecutive frames each button has been held, reset to 0 on the first frame it is up.
		/// </summary>
		private static int[] pressCount = new int[(int)VirtualButtons.__MaxCount__];
		private static int[] touchStatus = new int[TouchPointMax];
		private static int[] touchPressCount = new int[TouchPointMax];
		private static Vector2[] touchPoints = new Vector2[TouchPointMax];
		private static KeyboardState keyboard;
		private static GamePadState gamePad;

		/// <summary>
		/// 全てのキーの状態を更新する
		/// </summary>
		public static void UpdateStatus() {
			// The keyboard is always read as player one, while the gamepad follows
			// CurrentPlayerIndex.
			keyboard = Keyboard.GetState(PlayerIndex.One);
			gamePad = GamePad.GetState(CurrentPlayerIndex);
			// Each virtual button merges its keyboard and gamepad sources, so a press from either
			// one counts.
			UpdateStatus(ref buttonStatus[(int)VirtualButtons.Up], ref pressCount[(int)VirtualButtons.Up], GetUpStatus());
			UpdateStatus(ref buttonStatus[(int)VirtualButtons.Down], ref pressCount[(int)VirtualButtons.Down], GetDownStatus());
			UpdateStatus(ref buttonStatus[(int)VirtualButtons.Left], ref pressCount[(int)VirtualButtons.Left], GetLeftStatus());
			UpdateStatus(ref buttonStatus[(int)VirtualButtons.Right], ref pressCount[(int)VirtualButtons.Right], GetRightStatus());
			UpdateStatus(ref buttonStatus[(int)VirtualButtons.A], ref pressCount[(int)VirtualButtons.A], GetAStatus());
			UpdateStatus(ref buttonStatus[(int)VirtualButtons.B], ref pressCount[(int)VirtualButtons.B], GetBStatus());
			UpdateStatus(ref buttonStatus[(int)VirtualButtons.X], ref pressCount[(int)VirtualButtons.X], GetXStatus());
			UpdateStatus(ref buttonStatus[(int)VirtualButtons.Y], ref pressCount[(int)VirtualButtons.Y], GetYStatus());
			UpdateStatus(ref buttonStatus[(int)VirtualButtons.Start], ref pressCount[(int)VirtualButtons.Start], GetStartStatus());
			UpdateTouch();
		}

		private static void UpdateStatus(ref int status, ref int press, bool isPress) {
			// Moves the old current bit into bit 1 and puts this frame's press into bit 0. For
			// example, status 1 (held last frame) with a press now gives (2|1)&3 = 3, and a
			// release instead gives 2.
			status = ((status << 1) | (isPress ? 1 : 0)) & 3;
			UpdatePress(ref press, isPress);
		}

		private static void UpdatePress(ref int press, bool isPress) {
			press = isPress ? press + 1 : 0;
		}

		private static void UpdateTouch() {
			for (int i = 0; i < TouchPointMax; ++i) {
				// Ages every slot first, so a slot the panel no longer reports decays to 0 after
				// two updates instead of staying pressed.
				touchStatus[i] = (touchStatus[i] << 1) & 3;
			}
			int index = 0;
			var mouse = Mouse.GetState();
			bool isTouch = mouse.LeftButton == ButtonState.Pressed;
			touchStatus[index] |= isTouch ? 1 : 0;
			UpdatePress(ref touchPressCount[index], isTouch);
			// The position is recorded while either history bit is set, so the release frame still
			// carries a position; otherwise it is zeroed.
			touchPoints[index] = touchStatus[index] != 0 ? new Vector2(mouse.Position.X, mouse.Position.Y) : Vector2.Zero;
			++index;
			bool isPress;
			var touches = TouchPanel.GetState();
			foreach (var item in touches) {
				// Pressed and Moved both count as down; any other state writes 0 into bit 0, which
				// moves the slot toward released.
				isPress = item.State == TouchLocationState.Pressed || item.State == TouchLocationState.Moved;
				touchStatus[index] |= isPress ? 1 : 0;
				UpdatePress(ref touchPressCount[index], isPress);
				touchPoints[index] = touchStatus[index] != 0 ? item.Position : Vector2.Zero;
				++index;
			}
		}

		private static bool GetUpStatus() {
			if (keyboard.IsKeyDown(Keys.Up) || gamePad.DPad.Up == ButtonState.Pressed || gamePad.ThumbSticks.Left.Y >= ThumbStickDeadZone) {
				return true;
			}
			return false;
		}

		private static bool GetDownStatus() {
			if (keyboard.IsKeyDown(Keys.Down) || gamePad.DPad.Down == ButtonState.Pressed || gamePad.ThumbSticks.Left.Y <= -ThumbStickDeadZone) {
				return true;
			}
			return false;
		}

		private static bool GetLeftStatus() {
			if (keyboard.IsKeyDown(Keys.Left) || gamePad.DPad.Left == ButtonState.Pressed || gamePad.ThumbSticks.Left.X <= -ThumbStickDeadZone) {
				return true;
			}
			return false;
		}

		private static bool GetRightStatus() {
			if (keyboard.IsKeyDown(Keys.Right) || gamePad.DPad.Right == ButtonState.Pressed || gamePad.ThumbSticks.Left.X >= ThumbStickDeadZone) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Keyboard keys Z, X, A and S stand in for gamepad buttons A, B, X and Y, in that order.
		/// </summary>
		private static bool GetAStatus() {
			if (keyboard.IsKeyDown(Keys.Z) || gamePad.Buttons.A == ButtonState.Pressed) {
				return true;
			}
			return false;
		}

		private static bool GetBStatus() {
			if (keyboard.IsKeyDown(Keys.X) || gamePad.Buttons.B == ButtonState.Pressed) {
				return true;
			}
			return false;
		}

		private static bool GetXStatus() {
			if (keyboard.IsKeyDown(Keys.A) || gamePad.Buttons.X == ButtonState.Pressed) {
				return true;
			}
			return false;
		}

		private static bool GetYStatus() {
			if (keyboard.IsKeyDown(Keys.S) || gamePad.Buttons.Y == ButtonState.Pressed) {
				return true;
			}
			return false;
		}

		private static bool GetStartStatus() {
			// Enter and Space both act as Start.
			if (keyboard.IsKeyDown(Keys.Enter) || keyboard.IsKeyDown(Keys.Space) || gamePad.Buttons.Start == ButtonState.Pressed) {
				return true;
			}
			return false;
		}
	}
}
