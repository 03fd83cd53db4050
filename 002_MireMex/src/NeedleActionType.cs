/*
 * Four actions, numbered zero to three in declaration order.
 */
namespace MireMex
{
    public enum NeedleActionType
    {
        Attack,
        MoveUp,
        MoveDown,
        Stop,
    }
}
