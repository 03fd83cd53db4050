/*
 * Nine virtual buttons; the trailing __MaxCount__ equals nine, their count.
 */
namespace MireMex
{
    /// <summary>
    /// 仮想ボタン
    /// </summary>
    public enum VirtualButtons
    {
        Up,
        Down,
        Left,
        Right,
        A,
        B,
        X,
        Y,
        Start,
        __MaxCount__,
    }
}
