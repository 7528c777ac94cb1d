using System;
using System.IO;
using System.Reflection;
using CalviTor.Patch.Launcher.Scripts;
using Scripts;
using StandInServer;
using UnityEngine;

namespace CalviTor.Tests
{
    /// <summary>
    /// The launcher's patch path on the engine stand-in: a LauncherManager (inactive, so only what
    /// the patch core calls runs), its dispatcher, a Launcher, and the stand-in server serving a
    /// copy of the sample builds from a temp folder.
    /// </summary>
    public sealed class PatchHost : IDisposable
    {
        /// <summary>
        /// Temp root holding the server copy, the game install, the engine data and the persistent
        /// folders.
        /// </summary>
        public readonly string Folder;
        public readonly string ServerFolder;
        /// <summary>
        /// Install root given to the manager as CurrentPreferences.rootPath.
        /// </summary>
        public readonly string GameFolder;
        public readonly string BaseUrl;
        public readonly LauncherManager Manager;
        public readonly Launcher Launcher;
        private readonly StaticFileServer _server;
        /// <summary>
        /// Request log the server writes into. It is wrapped in a synchronized writer because the
        /// server logs from its own threads.
        /// </summary>
        private readonly StringWriter _log = new StringWriter();

        public PatchHost(ContentDownloader downloader = ContentDownloader.BestHttpDownloader)
        {
            Folder = Path.Combine(Path.GetTempPath(), "patch-tests-" + Guid.NewGuid().ToString("N"));
            ServerFolder = Path.Combine(Folder, "server");
            GameFolder = Path.Combine(Folder, "game");
            // Only the patch subtree is copied, so tests can delete, move or rewrite served files
            // without touching the sample data.
            LauncherScene.CopyFolder(Path.Combine(LauncherScene.Repo, "stubs/server/data/patch"), Path.Combine(ServerFolder, "patch"));

            Engine.Reset();
            Engine.Initialize(Path.Combine(Folder, "data"), Path.Combine(Folder, "persistent"));
            _server = new StaticFileServer { Log = TextWriter.Synchronized(_log) };
            // The server is started before the settings are filled in, because its returned base
            // URL goes into hot_patch_url.
            BaseUrl = _server.Start(ServerFolder);

            var managerObject = new GameObject("LauncherManager");
            managerObject.SetActive(false);
            Manager = managerObject.AddComponent<LauncherManager>();
            // The static Instance is assigned by hand, because the manager's object stays
            // inactive.
            LauncherManager.Instance = Manager;
            Manager.Dispatcher = new GameObject("Dispatcher").AddComponent<Dispatcher>();
            var buttonObject = new GameObject("MainButtonController");
            buttonObject.SetActive(false);
            Manager.mainButtonController = buttonObject.AddComponent<MainButtonController>();
            Manager.pathLocator = new GameObject("PathLocator");
            Manager.downloader = downloader;
            // The URL ends in "/", so version folders are placed directly beneath "patch".
            Manager.CurrentInfoServerSettings = new InfoServerSettings { hot_patch_url = BaseUrl + "/patch/" };
            Manager.CurrentPreferences.gameLanguage = "English";
            Manager.CurrentPreferences.audioLanguage = "English";
            Manager.CurrentPreferences.rootPath = GameFolder;
            Launcher = new GameObject("Launcher").AddComponent<Launcher>();
            Manager.launcher = Launcher;
        }

        /// <summary>
        /// Reads the manager's private currentState field through reflection.
        /// </summary>
        public LauncherStates State =>
            (LauncherStates) typeof(LauncherManager).GetField("currentState", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Manager);

        public bool MessageBoxShown => GameObject.Find("MessageBox") != null;

        /// <summary>
        /// The file requests the server answered, e.g. "GET /patch/1.0.0/files/Data/big.bin 200".
        /// </summary>
        public string ServerLog => _log.ToString();

        /// <summary>
        /// Counts log lines that contain "/files/" plus the path. With the default empty path this
        /// counts every file download, while index.json and build.json requests, which are not
        /// under "/files/", are left out.
        /// </summary>
        public int FileRequests(string relativePath = "") => CountLines("/files/" + relativePath);

        /// <summary>
        /// Empties the StringBuilder behind the synchronized writer, so later counts cover only the
        /// requests made after this call.
        /// </summary>
        public void ClearServerLog() => _log.GetStringBuilder().Clear();

        public string GameFile(string relativePath) => Path.Combine(GameFolder, relativePath);

        public string ServerFile(string version, string relativePath) => Path.Combine(ServerFolder, "patch", version, "files", relativePath);

        /// <summary>
        /// Runs an update (Init) to its end: ready to launch, an error, or waiting for the user.
        /// </summary>
        public LauncherStates RunUpdate(bool validateAllFiles = false)
        {
            Launcher.Init(validateAllFiles);
            // Waits up to 60 for one of three end states. A run that stops anywhere else ends in a
            // TimeoutException, not an assertion failure.
            Assert(Engine.RunUntil(() => State == LauncherStates.WaitingToLaunchGame || State == LauncherStates.Error ||
                                         State == LauncherStates.WaitingToStartUpdate, 60));
            return State;
        }

        public void Publish(string version)
        {
            // Overwrites the served index so that "latest" names the given version, and the next
            // update's index request picks it up.
            File.WriteAllText(Path.Combine(ServerFolder, "patch", "index.json"), "{\"latest\": \"" + version + "\"}");
        }

        public void Dispose()
        {
            // The server is stopped before the folder is deleted, so it no longer serves from it.
            _server.Dispose();
            Engine.Reset();
            try
            {
                // An IOException on delete is swallowed, so cleanup never fails the test and the
                // temp folder may be left behind.
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }

        private int CountLines(string part)
        {
            var count = 0;
            // Splits on '\n' and counts each line once when it contains the part.
            foreach (var line in ServerLog.Split('\n'))
            {
                if (line.Contains(part))
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Throws TimeoutException when the condition is false.
        /// </summary>
        private static void Assert(bool condition)
        {
            if (!condition)
            {
                throw new TimeoutException("The update did not end in time.");
            }
        }
    }
}
