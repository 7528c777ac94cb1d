using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using StandInServer;
using UnityEngine;

namespace CalviTor.Tests
{
    /// <summary>
    /// The launcher as the example joins it: the host's scene on the engine stand-in, with a fresh
    /// player folder (CalviTor_Data/Resources), preferences folder, and the stand-in server (in
    /// process) serving a copy of stubs/server/data whose addresses name its port.
    /// </summary>
    public sealed class LauncherScene : IDisposable
    {
        public readonly string Folder;
        public readonly string DataPath;
        public readonly string PersistentPath;
        public readonly string ServerData;
        public readonly string BaseUrl;
        public readonly GameObject Scene;
        private readonly StaticFileServer _server;
        private readonly StringWriter _log = new StringWriter();

        /// <param name="tag">Written to the serverTag resource, as a player build ships it.</param>
        public LauncherScene(string tag = "ex-release")
        {
            Folder = Path.Combine(Path.GetTempPath(), "launcher-tests-" + Guid.NewGuid().ToString("N"));
            DataPath = Path.Combine(Folder, "player", "CalviTor_Data");
            PersistentPath = Path.Combine(Folder, "persistent");
            ServerData = Path.Combine(Folder, "server");
            Directory.CreateDirectory(ServerData);
            _server = new StaticFileServer { Log = TextWriter.Synchronized(_log) };
            BaseUrl = _server.Start(ServerData);
            var port = new Uri(BaseUrl).Port.ToString();
            CopyFolder(Path.Combine(Repo, "stubs/server/data"), ServerData, text => text.Replace("127.0.0.1:8765", "127.0.0.1:" + port));
            CopyFolder(Path.Combine(Repo, "001_CalviTor/Resources"), Path.Combine(DataPath, "Resources"), null);
            File.WriteAllText(Path.Combine(DataPath, "Resources", "serverTag.txt"), tag);
            Environment.SetEnvironmentVariable("CALVITOR_INFO_URL", BaseUrl + "/info");

            Engine.Reset();
            Engine.Initialize(DataPath, PersistentPath, "CalviTor", "CalviTor Games", "1.0.0");
            // The info server keeps its tag and last answer for the whole run: a new run starts clean.
            foreach (var name in new[] { "Tag", "tagInResources", "lastResult" })
                typeof(InfoServer).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            Scene = Program.BuildScene();
        }

        public static string Repo => Path.GetFullPath(Path.Combine(SourceFolder(), "../.."));

        public LauncherManager Manager => LauncherManager.Instance;

        public LauncherStates State =>
            (LauncherStates) typeof(LauncherManager).GetField("currentState", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Manager);

        /// <summary>The requests the server answered, e.g. "GET /info/ex-release 200".</summary>
        public string ServerLog => _log.ToString();

        /// <summary>Activates the scene: every Awake, then the Starts in the first frame.</summary>
        public LauncherScene Start()
        {
            Scene.SetActive(true);
            return this;
        }

        /// <summary>Runs a typed line, as a user types it; returns what it printed.</summary>
        public string Type(string line) => Engine.Execute(line);

        public string Dump() => Engine.Execute("dump");

        public bool RunUntil(Func<bool> done, float seconds = 30) => Engine.RunUntil(done, seconds);

        public bool RunUntilState(LauncherStates state, float seconds = 60) => Engine.RunUntil(() => State == state, seconds);

        public void Dispose()
        {
            Engine.Reset();
            _server.Dispose();
            Environment.SetEnvironmentVariable("CALVITOR_INFO_URL", null);
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }

        internal static void CopyFolder(string source, string destination, Func<string, string> editJson = null)
        {
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(destination, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                if (editJson != null && file.EndsWith(".json"))
                    File.WriteAllText(target, editJson(File.ReadAllText(file)));
                else
                    File.Copy(file, target);
            }
        }

        private static string SourceFolder([CallerFilePath] string path = "") => Path.GetDirectoryName(path);
    }
}
