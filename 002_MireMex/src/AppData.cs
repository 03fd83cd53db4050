/*
 * Holds the game's tuning values, read once from an XML file into a single shared instance that
 * the rest of the game reads. Initialize must run before anything uses Instance. SaveData, for
 * one, sizes its fresh save from StageAssets and caps its shown totals with the two limits here.
 */
using Microsoft.Xna.Framework;
using Platinum;
using System.Collections.Generic;
using Serializer = System.Serializer;

namespace MireMex
{
    public class AppData
    {
        /// <summary>
        /// This is the cap for a single stage's shown counts. SaveData clamps to it, so a stage
        /// with no record shows 99 instead of its default 100.
        /// </summary>
        public const int DisplayResultMaxNumber = 99;
        /// <summary>
        /// This is the cap for counts summed over several stages.
        /// </summary>
        public const int DisplayAreaMaxNumber = 999;
        public const string FileName = @"./Application/Content/AppData.xml";

        public static AppData Instance
        {
            get;
            private set;
        }
        
        public string AppName { get; set; }
        
        public Point ScreenSize { get; set; }
        
        public Point ThumbMargin { get; set; }
        
        public Point MapChipSize { get; set; }
        
        public bool IsFullScreen { get; set; }
        
        public float FadeSpeed { get; set; }

        public Point PlayerSize { get; set; }

        public Vector2 PlayerStartPosition { get; set; }

        public float PlayerMoveSpeed { get; set; }

        public float PlayerJumpPower { get; set; }

        public float PlayerGravity { get; set; }

        public float PlayerGravityMax { get; set; }

        public float JumpBlockRate { get; set; }

        public float ShowBlockSecond { get; set; }

        public float HideBlockSecond { get; set; }

        public float ActionNeedleAttackSecond { get; set; }
        public float ActionNeedleMoveUpSecond { get; set; }
        public float ActionNeedleMoveDownSecond { get; set; }
        public float ActionNeedleStopSecond { get; set; }

        public int MapLayerMax { get; set; }
        public int MagicDamageMax { get; set; }
        public float BGMVolume { get; set; }
        public float SEVolume { get; set; }
        public float BGMMinVolume { get; set; }
        public int BGMFadeInFrame { get; set; }

        public int HowToTextInterval { get; set; }
        public int HowToNextInterval { get; set; }
        public string EndingLabel { get; set; }

        /// <summary>
        /// Its count sets how many stage records a fresh save starts with.
        /// </summary>
        public List<string> StageAssets
        {
            get;
            set;
        }
        
        public List<Parts> MapChipTable
        {
            get;
            set;
        }
        
        public static void Initialize(string filename)
        {
            // Replaces any instance loaded earlier.
            Instance = Serializer.Load<AppData>(filename, false);
            Instance.Dump();
        }
        
        private void Dump()
        {
            foreach(Parts p in MapChipTable)
            {
            }
        }
    }
}
