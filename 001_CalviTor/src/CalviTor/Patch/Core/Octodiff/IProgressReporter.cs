/*
 * Receives progress as an operation label, a current position and a total.
 */
namespace CalviTor.Patch.Core.Octodiff
{
    internal interface IProgressReporter
    {
        void ReportProgress(string operation, long currentPosition, long total);
    }
}
