/*
 * Names the drag region: title or message; Title is zero and so the default.
 */
namespace SolteVo.UI.MessageBox
{
    public enum DragTarget
    {
        Title,
        Message
    }
}
