/*
 * Lists four sides of a rectangle, plus None.
 */
namespace PrintProcessor
{
    public enum SidePosition
    {
        Bottom,
        Left,
        Right,
        Top,
        None
    }
}
