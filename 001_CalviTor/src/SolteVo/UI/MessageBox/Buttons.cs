/*
 * Identifies one of three buttons, or All of them together.
 */
namespace SolteVo.UI.MessageBox
{
    public enum Buttons
    {
        Button1,
        Button2,
        Button3,
        All
    }
}
