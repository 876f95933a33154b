/*
 * Two interaction modes: the default state and a drawing state.
 */
namespace TunnelDesigner
{
    enum ActionMode
    {
        DEFAULT,
        DRAW
    }
}
