/*
 * Plain data shape for the info server's JSON reply. JsonUtility fills the public instance fields
 * by matching names, while the static fields hold the last raw text and parsed object for the
 * whole process.
 */
using UnityEngine;

public class InfoServerSettings
{
    public static string RawResult;
    public static InfoServerSettings Instance;
    public string agreement_url;
    public string channel_url;
    public string hot_patch_url;
    public string backup_patch_url;
    public int backup_patch_url_use_rate;
    public bool internal_mode;
    public string login_type;
    public string login_url;
    public string log_other_url;
    public string ns;
    public bool yincang;
    public string pc_version;
    public string currentChannel;
    public string launcher_root_url;
    public string launcher_version;
    public string launcher_version_mandatory;
    public string launcher_video_url;
    public string allowConsole;

    public string GetInfo()
    {
        // Builds a one-line summary of the two URLs; a null field appears as empty text in the
        // concatenation.
        return "hot_patch_url: " + hot_patch_url + ", login_url: " + login_url;
    }
}
