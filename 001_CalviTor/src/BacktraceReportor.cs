/*
 * Sets up Backtrace crash reporting on the launcher's GameObject. Init reuses or adds a
 * BacktraceClient and a BacktraceDatabase component there. Only when a BacktraceConfiguration
 * asset loads from Resources does it assign that asset and replace the held client with the one
 * BacktraceClient.Initialize returns. Update does nothing.
 */
using System.Collections.Generic;
using Backtrace.Unity;
using Backtrace.Unity.Model;
using Backtrace.Unity.Types;
using UnityEngine;

public class BacktraceReportor
{
    private BacktraceClient _backtraceClient;

    public void Init()
    {
        string key = "YOUR_BACKTRACE_TOKEN";
        string gameObjectName = "Backtrace";
        string applicationPath = "${Application.persistentDataPath}/sample/backtrace/path";
        var attributes = new Dictionary<string, string>()
        {
            { "my-super-cool-attribute-name", "attribute-value" }
        };
        
        string submissionUrl = $"https://crash-reports.example:6098/post?format=json&token={key}";
        
        // Reusing a component that is already present keeps repeated Init calls from stacking
        // duplicate clients on the same GameObject.
        if (LauncherManager.Instance.gameObject.GetComponent<BacktraceClient>() != null)
        {
            _backtraceClient = LauncherManager.Instance.gameObject.GetComponent<BacktraceClient>();
        }
        else
        {
            _backtraceClient = LauncherManager.Instance.gameObject.AddComponent<BacktraceClient>();
        }

        BacktraceDatabase localDatabase = null;
        
        // The local database is found or added the same way as the client, so at most one is
        // attached by this code.
        if (LauncherManager.Instance.gameObject.GetComponent<BacktraceDatabase>() != null)
        {
            localDatabase = LauncherManager.Instance.gameObject.GetComponent<BacktraceDatabase>();
        }
        else
        {
            localDatabase = LauncherManager.Instance.gameObject.AddComponent<BacktraceDatabase>();
        }

        if (_backtraceClient != null && localDatabase != null)
        {
            // If no asset loads from this Resources path, configuration and initialization are
            // both skipped, and the components stay attached but unconfigured.
            BacktraceConfiguration config = Resources.Load<BacktraceConfiguration>("Backtrace Configuration");
            if (config != null)
            {
                _backtraceClient.Configuration = config;
                // The returned client replaces the field, so later uses of _backtraceClient refer
                // to it rather than to the component found or added above.
                _backtraceClient = BacktraceClient.Initialize(submissionUrl, applicationPath, attributes, gameObjectName);
            }
        }

    }

    public void Update()
    {
        
    }
}
