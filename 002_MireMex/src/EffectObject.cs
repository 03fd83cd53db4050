/*
 * Holds one effect's remaining display time, asset name and position; the constructor only copies
 * its three arguments into those properties.
 */
using Microsoft.Xna.Framework;

// 一つのエフェクトを管理するクラス
namespace MireMex
{
    public class EffectObject
    {
        /// <summary>
        /// エフェクト表示残り時間.
        /// </summary>
        public int Time { get; set; }

        /// <summary>
        /// エフェクトアセット名.
        /// </summary>
		public string AssetName { get; set; }

        /// <summary>
        /// 座標.
        /// </summary>
		public Vector2 Pos { get; set; }
        
        public EffectObject(int Time, Vector2 Pos, string AssetName)
        {
            this.Time = Time;
            this.Pos = Pos;
            this.AssetName = AssetName;
        }
    }
}
