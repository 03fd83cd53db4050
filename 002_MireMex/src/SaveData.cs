/*
 * Keeps the player's saved progress in one shared instance: a best Magic and Miss count per stage,
 * a list of viewed comic names and several flags, all written to XML. It also holds the in-play
 * result and the chosen stage, which are never saved. Initialize loads the file at startup or
 * builds defaults when the file is absent. The lookup methods give any stage without a record 100
 * before clamping it for display. AppData must be initialized first, because the default save is
 * sized from its stage list.
 */
using Platinum;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace MireMex
{
    /// <summary>
    /// セーブデータクラス
    /// </summary>
    public class SaveData
    {
        /// <summary>
        /// ファイル名
        /// </summary>
        public const string FileName = @"./Documents/SaveData.xml";
        /// <summary>
        /// This value is given to a stage's Magic and Miss in a fresh save and is used for any
        /// stage that lacks a record.
        /// </summary>
        private const int InitialStageScoreValue = 100;

        /// <summary>
        /// インスタンス
        /// </summary>
        public static SaveData Instance
        {
            get;
            private set;
        }

        /// <summary>
        /// 選択可能ステージの最大数
        /// </summary>
        public int SelectStageMax
        {
            get;
            set;
        }

        public bool IsPurchased
        {
            get;
            set;
        }

        public bool IsGalleryDialog
        {
            get;
            set;
        }

        public bool IsHiddenAreaDialog
        {
            get;
            set;
        }

        /// <summary>
        /// ステージ別の最高成績
        /// </summary>
        public List<StageResultData> StageBestData
        {
            get;
            set;
        }

        /// <summary>
        /// 現在のプレイ状況
        /// </summary>
        [XmlIgnore]
        public StageResultData CurrentResult
        {
            get;
            set;
        }

        /// <summary>
        /// 選択されたステージ
        /// </summary>
        [XmlIgnore]
        public int BeginStage
        {
            get;
            set;
        }

        public List<string> ComicViewList {
            get;
            set;
        }

        public void SelectStage(int beginStage)
        {
            BeginStage = beginStage;
            // The new result's StageNumber stays 0 because the constructor leaves it unset;
            // InitializeCurrentRecord is the method that sets it.
            CurrentResult = new StageResultData();
        }

        /// <summary>
        /// Returns true if the name was already listed and false when it is newly added. Only an
        /// addition writes the file, so repeat views cause no save. The list is created here when
        /// the loaded data has none.
        /// </summary>
        public bool AddComicViewList(string name) {
            if (this.ComicViewList == null) {
                this.ComicViewList = new List<string>();
            }
            var r = this.ComicViewList.Contains( name);
            if( ! r) {
                this.ComicViewList.Add( name);
                SaveXML(FileName);
            }
            return r;
        }

        public bool GetComicViewList(string name) {
            // A missing list counts as nothing viewed.
            return (this.ComicViewList != null) && this.ComicViewList.Contains( name);
        }


        /// <summary>
        /// ステージごとのベスト成績を取得する
        /// </summary>
        /// <param name="stageNumber">ステージ番号</param>
        /// <returns>ベスト成績データ</returns>
        public StageResultData GetStageBestResult(int stageNumber)
        {
            // Returns null when no record carries this number; with duplicates, the first one
            // wins.
            return StageBestData.FirstOrDefault(x => x.StageNumber == stageNumber);
        }

        public int GetAreaMagicTotal(int beginIndex, int endIndex)
        {
            int total = 0;
            // Both bounds are inclusive, and a begin greater than the end gives 0. For example,
            // stages 0 to 2 with no records sum to 300, and twelve such stages give 1200, which is
            // clamped to 999.
            for (int i = beginIndex; i <= endIndex; i++)
            {
                StageResultData data = GetStageBestResult(i);
                total += data != null ? data.Magic : InitialStageScoreValue;
            }
            return Math.Min(total, AppData.DisplayAreaMaxNumber);
        }

        public int GetAreaMissTotal(int beginIndex, int endIndex)
        {
            int total = 0;
            for (int i = beginIndex; i <= endIndex; i++)
            {
                StageResultData data = GetStageBestResult(i);
                total += data != null ? data.Miss : InitialStageScoreValue;
            }
            return Math.Min(total, AppData.DisplayAreaMaxNumber);
        }

        public int GetStageMagicTotal(int stageIndex)
        {
            StageResultData data = GetStageBestResult(stageIndex);
            int value = data != null ? data.Magic : InitialStageScoreValue;
            // A stage without a record yields 100, which is shown as 99.
            return Math.Min(value, AppData.DisplayResultMaxNumber);
        }

        public int GetStageMissTotal(int stageIndex)
        {
            StageResultData data = GetStageBestResult(stageIndex);
            int value = data != null ? data.Miss : InitialStageScoreValue;
            return Math.Min(value, AppData.DisplayResultMaxNumber);
        }

        public void InitializeCurrentRecord(int stageNumber = 0)
        {
            CurrentResult = new StageResultData() { StageNumber = stageNumber };
        }

        public static void Initialize(string filename)
        {
            // The file's existence is checked before loading so a failure can be told apart. A
            // missing file gets default data, kept in memory until the next save. A file that
            // exists but cannot be loaded makes this throw instead of being replaced with
            // defaults.
            var exists = File.Exists(filename);
            try
            {
                Instance = Serializer.Load<SaveData>(filename, true);
            }
            catch (Exception) 
            {
                if (exists)
                {
                    throw new Exception();
                }
                else
                {
                    //データが作られていなかったので、
                    //はじめからデータを作成する
                    CreateInitialSaveData();
                }
            }
        }

        /// <summary>
        /// Resets progress to defaults and writes them. A failed write is caught inside SaveXML and
        /// only sets its flag, which this reads to give a false result.
        /// </summary>
        public static bool DataInitialize(string filename)
        {
            try
            {
                CreateInitialSaveData();
                Instance.SaveXML( filename);
                return !SaveErrorManager.SaveFailed;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void CreateInitialSaveData()
        {
            // A fresh instance has null lists, so both branches always run here. The first adds
            // one record per stage asset, numbered by its index, each with 100 Magic and 100 Miss.
            Instance = new SaveData();
            if (Instance.StageBestData == null)
            {
                Instance.StageBestData = new List<StageResultData>();
                for (int i = 0; i < AppData.Instance.StageAssets.Count; i++)
                {
                    var result = new StageResultData();
                    result.Magic = InitialStageScoreValue;
                    result.Miss = InitialStageScoreValue;
                    result.StageNumber = i;
                    Instance.StageBestData.Add(result);
                }
            }
            if (Instance.ComicViewList == null) {
                Instance.ComicViewList = new List<string>();
            }
        }

        

        public void SaveXML(string filename)
        {
            try
            {
                // Writes the shared Instance, whichever object this is called on. Any failure sets
                // SaveErrorManager.SaveFailed instead of throwing.
                Serializer.Save<SaveData>(filename, Instance, true);
            }
            catch (Exception)
            {
                SaveErrorManager.SaveFailed = true;
            }
        }

        /// <summary>
        /// ステージごとの最高成績データ
        /// </summary>
        public class StageResultData
        {
            /// <summary>
            /// ステージ番号
            /// </summary>
            [XmlAttribute("ID")]
            public int StageNumber
            {
                get;
                set;
            }

            /// <summary>
            /// Like StageNumber, which is written as the ID attribute, Magic and Miss are stored as
            /// attributes of the record element.
            /// </summary>
            [XmlAttribute]
            public int Magic
            {
                get;
                set;
            }

            [XmlAttribute]
            public int Miss
            {
                get;
                set;
            }

            /// <summary>
            /// New results, such as the in-play one, start from zero; records in a fresh save are
            /// set to 100 afterwards.
            /// </summary>
            public StageResultData()
            {
                Magic = 0;
                Miss = 0;
            }

            public override string ToString()
            {
                return string.Format("StageNumber={0} Magic={1}, Miss={2}",
                    StageNumber, Magic, Miss);
            }
        }
    }
}
