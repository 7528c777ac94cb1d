/*
 * Two layout orientations, horizontal (value 0, the default) or vertical.
 */
namespace SolteVo.UI.MessageBox
{
    public enum MessageLayout
    {
        Horizontal,
        Vertical
    }
}
