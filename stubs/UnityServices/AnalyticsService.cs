// Stand-in for Unity Analytics (Unity.Services.Analytics): logs the consent checks and events it is asked to send, sends nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Unity.Services.Analytics
{
    public class AnalyticsService
    {
        public static AnalyticsService Instance { get; } = new AnalyticsService();

        public Task CheckForRequiredConsents()
        {
            Debug.Log("AnalyticsService.CheckForRequiredConsents");
            return Task.CompletedTask;
        }

        public void CustomData(string eventName, Dictionary<string, object> eventParams)
        {
            string parameters = eventParams == null ? "" : string.Join(", ", eventParams.Select(p => p.Key + "=" + p.Value));
            Debug.Log("AnalyticsService.CustomData " + eventName + " {" + parameters + "}");
        }
    }

    public class ConsentCheckException : Exception
    {
    }
}
