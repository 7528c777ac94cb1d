/*
 * Exposes the launcher's root folder as a settable string path.
 */
namespace CalviTor.Patch.Core.Client
{
    public interface ILauncherSettings
    {
        string RootPath { get; set; }
    }
}
