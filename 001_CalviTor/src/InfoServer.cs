/*
 * Fetches the launcher's server settings as JSON from an info server and publishes them to
 * InfoServerSettings and the launcher manager. The request URL is a base URL, which an environment
 * variable can replace, plus a tag resolved from the command line, a bundled resource or the
 * default. GetAsync reuses a result younger than one minute; otherwise it downloads on a worker
 * thread, and a failed download shows a message box whose OK button retries. Init should run
 * before the first GetTag, because the tag is cached after its first lookup.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using System.IO;
using System.Net.NetworkInformation;
using I2.Loc;   
using SolteVo.UI;
using CalviTor.Patch.Core.Client.Advanced.IO.BestHttp;
using System.Text;
public static class InfoServer {  
    private static int errTimeOutCount = 0;
    private static string URL = "https://info3.launcher.example";
    private static Tuple<DateTime,InfoServerSettings>lastResult;
    private static string Tag;
    private static string tagInResources;
    public static string persistentDataPath;
    public static Task<InfoServerSettings> GetAsync()
    {
        TaskCompletionSource<InfoServerSettings> tcs = new TaskCompletionSource<InfoServerSettings>();
        // Read once into a local so the age check and the returned settings come from the same
        // tuple, even if a worker thread replaces lastResult in between.
        Tuple<DateTime, InfoServerSettings> cached = lastResult;
        if(cached != null)
        {
            //缓存时间内
            if (DateTime.Now.Subtract(cached.Item1) < TimeSpan.FromMinutes(1))
            {
                if(LauncherManager.Instance != null)
                {
                    LauncherManager.Instance.CurrentInfoServerSettings = cached.Item2;
                }
                tcs.SetResult(cached.Item2);
                return tcs.Task;
            }
        } 
        // The download blocks, so it runs off the main thread; the task completes from that thread,
        // or from a retry's once the message box's OK brings the settings. A failed try only shows
        // the box, so no error callback ends the task; it fails only when the box cannot be shown
        // (no launcher manager).
        Task.Run(() =>
        { 
                Query((result) =>
                {
                    Debug.Log("信息服访问成功");
                    OnResult(result);
                    // OnResult has just set InfoServerSettings.Instance, so that object is what
                    // gets cached. It is stamped when the download completes, so the one-minute
                    // window starts then.
                    lastResult = Tuple.Create(DateTime.Now, InfoServerSettings.Instance);
                    if (LauncherManager.Instance != null)
                    {
                        LauncherManager.Instance.CurrentInfoServerSettings = lastResult.Item2;
                    } 
                    tcs.TrySetResult(lastResult.Item2);
                }); 

        }).ContinueWith(t => tcs.TrySetException(t.Exception.InnerException), TaskContinuationOptions.OnlyOnFaulted);  
        return tcs.Task;
    }
    public static void Query(System.Action<string> succeedCallBack, System.Action<string> errorCallBack = null)
    {
        // The environment variable replaces the whole base URL, and the tag is always appended
        // after a slash.
        string query = (Environment.GetEnvironmentVariable("CALVITOR_INFO_URL") ?? URL) + "/" + GetTag();
        Debug.LogFormat("访问信息服: {0}", query);
        HttpGetString(query, succeedCallBack, errorCallBack);
    }
    // get
    public static void HttpGetString(string url, System.Action<string> succeedCallBack, System.Action<string> errorCallBack = null, int retryCount = 5, int timeout = 5)
    { 
        try
        { 
            // Runs synchronously on the caller's thread, so the success callback also runs there,
            // which is off the main thread when called from GetAsync.
            string result = BestHttpDownloader.DownloadString(url);
            succeedCallBack.Invoke(result);
        }
        catch (Exception ex)
        {
            string err = ex.Message;
            Debug.LogError("load tag error:" + err);
            // The message box is shown through the launcher's dispatcher, because this code can
            // run on a worker thread.
            LauncherManager.Instance.Dispatcher.Invoke(()=>{
                EasyMessageBox.Show(ScriptLocalization.Updater.tipFailedToRetrieveUrl, null, null, null, false, null, ScriptLocalization.Updater.textOK, () =>
                {
                    // 重试
                    Task.Run(() => HttpGetString(url, succeedCallBack, errorCallBack, retryCount, timeout));
                }, null, null, null, null, null, null, null, null, false, null, null, null, null, null,
                MessageBox.Buttons.Button1, MessageBox.InAnimationTypes.Popup, null, null, MessageBox.OutAnimationTypes.None, null, MessageBox.MessageLayout.Horizontal, MessageBox.MultipleCallBehaviours.ShowNewInstance, MessageBox.DragTypes.TitleOnly, 0); 
                // The error callback fires when the box is shown, not when the user picks retry.
                errorCallBack?.Invoke(err); 
            });
        }
    }
    public static void OnResult(string rawResult)
    {
        InfoServerSettings.RawResult = rawResult;
        // JsonUtility fills public fields by name, so keys missing from the reply leave default
        // values. A new object replaces the previous one on every call.
        InfoServerSettings.Instance = JsonUtility.FromJson<InfoServerSettings>(rawResult);
    }

    public static void Init()
    {
        persistentDataPath = Application.persistentDataPath;
        // Loads Resources/serverTag; trimming drops surrounding whitespace, including a trailing
        // newline.
        TextAsset ta = Resources.Load<TextAsset>("serverTag");
        if (ta != null)
        {
            tagInResources = ta.text.Trim();
        } 
    }
    /// <summary>
    /// Lookup order is the cached tag, then the first "-tag:" argument, then the bundled resource
    /// tag, then DefaultTag. The chosen tag is stored in Tag, and later calls return it while it is
    /// non-empty.
    /// </summary>
    public static string GetTag()
    {
        if (!string.IsNullOrEmpty(Tag))
        {
            return Tag;
        }
        string[] argv = Environment.GetCommandLineArgs();
        for (int i = 0; i < argv.Length; i++)
        {
            if (argv[i].StartsWith("-tag:"))
            {
                // Substring(5) skips the five-character "-tag:" prefix, so "-tag:beta" gives
                // "beta".
                Tag = argv[i].Substring(5).Trim();
                Debug.Log("Override tag: " + Tag);
                return Tag;
            }
        }
        if (!string.IsNullOrEmpty(tagInResources))
        {
           return Tag = tagInResources;
        }
        return Tag = DefaultTag.DEFAULT_TAG;
    }

    static void AlertTagWin()
    {
        EasyMessageBox.Show("", null, null, "Tag", false, null, ScriptLocalization.Updater.textOK, null, null, null, null, null, null, null, null, null, false, "current Tag", null, null, null,
        (string inputText, string otherText) =>
        {
            Debug.Log(inputText);
            if (!string.IsNullOrEmpty(inputText))
            {
                UpdateTagConfig(inputText);
            }
        }, MessageBox.Buttons.Button1, MessageBox.InAnimationTypes.Popup, null, null, MessageBox.OutAnimationTypes.None, null, MessageBox.MessageLayout.Horizontal, MessageBox.MultipleCallBehaviours.ShowNewInstance, MessageBox.DragTypes.TitleOnly, 0);
    }


    // 修改本地配置文件
    public static bool UpdateTagConfig(string str)
    {
        // The persistent-data copy is written only if it already exists. Otherwise the file under
        // the project's Resources folder is written when a bundled serverTag resource loads.
        // Neither write changes the cached Tag.
        if (File.Exists(Application.persistentDataPath + "/serverTag.txt") && !string.IsNullOrEmpty(str))
        {
            Debug.Log("UpdateTagConfig:" + str);
            WriteFile(Application.persistentDataPath + "/serverTag.txt", str);
            return true;
        }

        if (Resources.Load<TextAsset>("serverTag") != null && !string.IsNullOrEmpty(str))
        {
            WriteFile(Application.dataPath + "/Resources/serverTag.txt", str);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Creates the directory when needed and overwrites unless append is true. Null content or any
    /// I/O exception returns false, and the exception is only logged.
    /// </summary>
    public static bool WriteFile(string fullpath, System.String content, System.Boolean append = false)
    {
        if (content == null)
        {
            return false;
        }
        System.Boolean success = true;
        try
        {
            System.String dir = Path.GetDirectoryName(fullpath);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(fullpath, append, System.Text.Encoding.UTF8))
            {
                sw.Write(content);
                sw.Dispose();
                sw.Close();
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("WriteFile append Exception:" + e.ToString());
            success = false;
        }
        return success;
    }
}
