/*
 * Six entry animation choices; None is zero and so the default value.
 */
namespace SolteVo.UI.MessageBox
{
    public enum InAnimationTypes
    {
        None,
        Popup,
        Stamp,
        Spin,
        HorizontalExpand,
        VerticalExpand
    }
}
