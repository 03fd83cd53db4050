/*
 * Names three asset load states: None, Start and Complete.
 */
namespace MireMex
{
	public enum AssetLoadType
	{
        // 何もしない
        None, 
        // 非同期に置き換わる
        Start, 
        // 非同期に伴ったコンテンツのリセット処理が終わったら
        Complete
	}
}
