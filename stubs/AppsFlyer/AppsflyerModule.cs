// Stand-in for the AppsFlyer SDK (AppsFlyerSDK): logs the attribution calls it is asked for, reaches no service.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AppsFlyerSDK
{
    public class AppsflyerModule
    {
        private readonly string _appId;

        /// <summary>
        /// The stub ignores devKey and mono and keeps appId only for its log lines, unlike the
        /// SDK's module, which sends its requests with the dev key.
        /// </summary>
        public AppsflyerModule(string devKey, string appId, MonoBehaviour mono, bool isSandbox)
        {
            _appId = appId;
            Debug.Log("AppsflyerModule created: appId=" + appId + " sandbox=" + isSandbox);
        }

        public void Start(bool skipFirst)
        {
            Debug.Log("AppsflyerModule.Start " + _appId + " skipFirst=" + skipFirst);
        }

        public void LogEvent(string eventName, Dictionary<string, object> eventParameters, Dictionary<string, object> customParameters)
        {
            Debug.Log("AppsflyerModule.LogEvent " + eventName + " {" + Join(eventParameters) + "} {" + Join(customParameters) + "}");
        }

        private static string Join(Dictionary<string, object> parameters)
        {
            return parameters == null ? "" : string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value));
        }
    }

    public static class AppsFlyer
    {
        public static void AFLog(string methodName, string message)
        {
            Debug.Log("AppsFlyer " + methodName + ": " + message);
        }
    }

    public class AppsFlyerRequestEventArgs : EventArgs
    {
        public int statusCode { get; set; }
    }
}
