/*
 * Handling for repeated calls: show a new instance or queue, defaulting to ShowNewInstance.
 */
namespace SolteVo.UI.MessageBox
{
    public enum MultipleCallBehaviours
    {
        ShowNewInstance,
        Queue
    }
}
