namespace MireMex
{
    /// <summary>
    /// ボタンの状態
    /// </summary>
    public enum InputState
    {
        /// <summary>
        /// 解放
        /// </summary>
        Free,
        /// <summary>
        /// 押下
        /// </summary>
        Push,
        /// <summary>
        /// 解放
        /// </summary>
        Release,
        Press,
    }
}
