/*
 * Builds a plain-text report: an opening banner, the caller's extra text, the settings'
 * ToDebugString output and a closing banner, separated by blank lines.
 */
using CalviTor.Patch.Core.Serializing;

namespace CalviTor.Patch.Core.Utilities
{
    public static class Debugger
    {
        public static string GenerateDebugReport<TSettings>(TSettings settings, string additionalInfo, ISerializer serializer)
            where TSettings : ISettings
        {
            // Lines always end in "\n" on every platform; a null additionalInfo is inserted as an
            // empty string.
            return
                "===================== START DEBUG REPORT =====================\n" +
                "==============================================================\n\n" +
                $"{additionalInfo}\n\n" +
                $"{settings.ToDebugString()}\n\n" +
                "====================== END DEBUG REPORT ======================\n" +
                "==============================================================\n";
        }
    }
}
