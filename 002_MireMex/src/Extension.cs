/*
 * Extension helpers for random numbers, rectangle and vector math, and drawing. Fixed tables of
 * source rectangles, positions, rotations and origins let DrawBG and DrawHowTo build one picture
 * from several pieces of a texture, some turned a quarter turn. DrawString centers text in a UI
 * part.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace MireMex
{
    public static class Extension
    {
        public static float NextFloat(this Random random)
        {
            // Maps NextDouble's range of [0, 1) onto [-1, 1). For example, 0 gives -1 and 0.75
            // gives 0.5.
            return (float)((random.NextDouble() - 0.5) * 2.0);
        }

        /// <summary>
        /// 二つの矩形を線形補間する
        /// </summary>
        /// <param name="rect1">変化前の座標</param>
        /// <param name="rect2">変化後の座標</param>
        /// <param name="amount">補間の割合</param>
        /// <returns>変化後の座標</returns>
        public static Rectangle Lerp(this Rectangle rect1, Rectangle rect2, float amount)
        {
            // Each component is interpolated and then truncated toward zero. For example, X going
            // from 0 to 10 at amount 0.25 gives 2.5, which is stored as 2.
            return new Rectangle
            {
                X = (int)MathHelper.Lerp(rect1.X, rect2.X, amount),
                Y = (int)MathHelper.Lerp(rect1.Y, rect2.Y, amount),
                Width = (int)MathHelper.Lerp(rect1.Width, rect2.Width, amount),
                Height = (int)MathHelper.Lerp(rect1.Height, rect2.Height, amount)
            };
        }

        /// <summary>
        /// Vector2をPointにする
        /// </summary>
        /// <param name="sender">変換したいVector2</param>
        /// <returns>変換後のPoint</returns>
        public static Point ToPoint(this Vector2 sender)
        {
            // Casting truncates toward zero, so (-1.5, 2.7) becomes (-1, 2).
            return new Point((int)sender.X, (int)sender.Y);
        }

        /// <summary>
        /// The pieces tile a 960x544 screen. The 960x512 main region sits at the top. Two strips
        /// from the texture's right edge are turned -90 degrees around their top-right corner. The
        /// 32x512 strip then lies along x 0 to 512 and the 32x448 strip along x 512 to 960, both at
        /// y 512 to 544.
        /// </summary>
        static readonly Vector2[] DrawBG_Positions = {
            new Vector2(0, 0),
            new Vector2(0, 512),
            new Vector2(512, 512)
        };

        static readonly Rectangle[] DrawBG_Rectangles = { 
            new Rectangle(0, 0, 960, 512),
            new Rectangle(960, 0, 32, 512),
            new Rectangle(992, 0, 32, 448)
        };

        static readonly float[] DrawBG_Rotations = {
            MathHelper.ToRadians(0),
            MathHelper.ToRadians(-90),
            MathHelper.ToRadians(-90)
        };

        static readonly Vector2[] DrawBG_Origins = {
            new Vector2(0,0),
            new Vector2( 32,0),
            new Vector2( 32 ,0)
        };

        public static void DrawBG(this SpriteBatch spriteBatch, Texture2D texture, Color color)
        {
            for (int i = 0; i < 3; i++)
            {
                spriteBatch.Draw(texture, DrawBG_Positions[i],
                    DrawBG_Rectangles[i], color,
                    DrawBG_Rotations[i], DrawBG_Origins[i], 1.0f, SpriteEffects.None, 0);
            }
        }
        static readonly Vector2[] DrawHowTo_Positions = {
            new Vector2(0, 0),
            new Vector2( 512, 0)
        };

        static readonly Rectangle[] DrawHowTo_Rectangles = {
            new Rectangle(0, 0, 512, 332),
            new Rectangle(0, 332, 332, 74)
        };

        static readonly float[] DrawHowTo_Rotations = {
            MathHelper.ToRadians(0),
            MathHelper.ToRadians(-90)
        };

        /// <summary>
        /// Turning the 332x74 piece -90 degrees about its top-right corner lays it out as a 74x332
        /// column at x 512 to 586, beside the 512x332 piece and relative to position.
        /// </summary>
        static readonly Vector2[] DrawHowTo_Origins = { 
            new Vector2(0, 0),
            new Vector2(332, 0)
        };
        public static void DrawHowTo(this SpriteBatch spriteBatch, Texture2D texture, Vector2 position, Color color)
        {
            for (int i = 0; i < 2; i++)
            {
                spriteBatch.Draw(texture, DrawHowTo_Positions[i] + position,
                    DrawHowTo_Rectangles[i], color,
                    DrawHowTo_Rotations[i], DrawHowTo_Origins[i], 1.0f, SpriteEffects.None, 0);
            }
        }

        public static void DrawString(this SpriteBatch spriteBatch, BMFont font, string text, UIPartObject sender, Color color)
        {
            var r = sender.GetRectangle();
            // Centers the text in the part's rectangle. A rectangle at (100, 50) sized 200x40,
            // with text measuring 80x20, draws at (160, 60).
            var pos = new Vector2(r.X, r.Y) + new Vector2(r.Width, r.Height) * 0.5f;
            var size = font.MeasureString(text);
            var p = pos - size * 0.5f;
            BMFontExtension.DrawString(spriteBatch, font, text, p, color);
        }
    }
}
