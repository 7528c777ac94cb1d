/*
 * Drag modes: title only, title and message, or disabled entirely.
 */
namespace SolteVo.UI.MessageBox
{
    public enum DragTypes
    {
        TitleOnly,
        TitleAndMessage,
        Disabled
    }
}
