// Stand-in for the Backtrace Unity crash reporter (Backtrace.Unity, .Model, .Types): logs what it is asked to set up, reports nothing.
using System.Collections.Generic;
using System.Linq;
using Backtrace.Unity.Model;
using UnityEngine;

namespace Backtrace.Unity
{
    public class BacktraceClient : MonoBehaviour
    {
        public BacktraceConfiguration Configuration;

        public static BacktraceClient Initialize(string url, string databasePath, Dictionary<string, string> attributes, string gameObjectName)
        {
            Debug.Log("BacktraceClient.Initialize url=" + url + " database=" + databasePath + " object=" + gameObjectName
                + " attributes={" + string.Join(", ", attributes.Select(a => a.Key + "=" + a.Value)) + "}");
            return new GameObject(gameObjectName).AddComponent<BacktraceClient>();
        }
    }

    public class BacktraceDatabase : MonoBehaviour
    {
    }
}

namespace Backtrace.Unity.Model
{
    public class BacktraceConfiguration : ScriptableObject
    {
    }
}

namespace Backtrace.Unity.Types
{
}
