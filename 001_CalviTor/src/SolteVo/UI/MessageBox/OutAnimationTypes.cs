/*
 * Four exit animation choices; None is value 0 and so the default.
 */
namespace SolteVo.UI.MessageBox
{
    public enum OutAnimationTypes
    {
        None,
        Shrink,
        Spin,
        Fade
    }
}
