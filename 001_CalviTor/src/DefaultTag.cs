/*
 * Holds the fallback server tag and allows changing it unless it contains "prod".
 */
using UnityEngine;

public static class DefaultTag
{
    public static string DEFAULT_TAG = "ex-release";

    public static bool CanChange()
    {
        int index = DEFAULT_TAG.IndexOf("prod", System.StringComparison.OrdinalIgnoreCase);
        return index == -1;
    }
}
