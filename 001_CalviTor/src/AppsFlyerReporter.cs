/*
 * Sends analytics events to AppsFlyer through one shared instance. InitSDk must run first: it
 * builds the module only when the launcher's current channel is pc or epic, and then starts it.
 * OnSendEvent then forwards lowercased event keys to that module.
 */
using UnityEngine;
using System;
using AppsFlyerSDK;

public class AppsFlyerReporter
{
    static AppsFlyerReporter instance = null;
    static readonly object padlock = new object();
    private AppsflyerModule afm;
    public static AppsFlyerReporter Instance
    {
        get
        {
            if (instance == null)
            {
                // The second null check under the lock stops two threads that both saw null from
                // each creating an instance.
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new AppsFlyerReporter();
                    }
                }
            }
            return instance;
        }
    }

    public void InitSDk()
    {
        Debug.Log("AppsFlyer InitSDK");
        // The channel is lowercased and trimmed before comparing, so " PC " also selects the pc
        // app id.
        if (LauncherManager.Instance.CurrentInfoServerSettings.currentChannel.ToLower().Trim() == "pc")
        {
            afm = new AppsflyerModule("YOUR_APPSFLYER_DEV_KEY", "YOUR_PC_APP_ID", LauncherManager.Instance, false);
        }
        else if (LauncherManager.Instance.CurrentInfoServerSettings.currentChannel.ToLower().Trim()  == "epic") {
            afm = new AppsflyerModule("YOUR_APPSFLYER_DEV_KEY", "YOUR_EPIC_APP_ID", LauncherManager.Instance, false);
        }
       
        // Any other channel leaves afm null, so nothing is started.
        if (afm != null)
        {
            afm.Start(false);
        }
    }

    private void AppsFlyerOnRequestResponse (object sender, EventArgs e)
    {
        var requestArgs = e as AppsFlyerRequestEventArgs;
        Debug.Log("AppsFlyerOnRequestResponse");
        AppsFlyer.AFLog ("AppsFlyerOnRequestResponse", " status code " + requestArgs.statusCode.ToString ());
    }

    public void OnSendEvent(string eventKey)
    {
        Debug.Log("AppsFlyer Event:" + eventKey);

        eventKey = eventKey.ToLower();
        // Events sent before InitSDk, or on other channels, are dropped by the null-conditional
        // call.
        afm?.LogEvent(eventKey, null, null);
    }
}
