/*
 * Declares an Update action alongside a long-valued progress range amount.
 */
namespace CalviTor.Patch.Core.Client
{
    public interface IUpdater
    {
        void Update();
        long ProgressRangeAmount();
    }
}
