/*
 * Three horizontal alignment choices: left, center and right.
 */
namespace NowherePatrol.Engine.graphics
{
    public enum Align
    {
        left,
        center,
        right
    }
}
