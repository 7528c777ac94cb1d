using System;
using System.IO;

namespace CalviTor.Patch.Launcher.Scripts
{
    /// <summary>
    /// The launcher's data as set in the inspector, plus the progress and the timer of the
    /// running update. Main thread only, except DownloadComplete.
    /// </summary>
    [Serializable]
    public class LauncherData
    {
        /// <summary>
        /// The game's executable, relative to the game path.
        /// </summary>
        public string GameExecutableName = "Game.exe";

        /// <summary>
        /// The running launcher's own executable, which a restart starts from the root path.
        /// </summary>
        public string LauncherExecutableName => Path.GetFileName(Environment.GetCommandLineArgs()[0]);

        /// <summary>
        /// 0..1 of the running download.
        /// </summary>
        public float CurrentProgress { get; set; }

        private const float TimerInterval = 1f;
        private Action _timer;
        private float _nextTick;

        public void LogStatus(string status)
        {
            LauncherManager.Instance.SetStatusMessage(status);
        }

        public void DownloadComplete(object sender, EventArgs e)
        {
            UnityEngine.Debug.Log("[Launcher] Download complete.");
        }

        /// <summary>
        /// Calls action once a second, from the launcher's Update, until StopTimer.
        /// </summary>
        public void StartTimer(Action action)
        {
            _timer = action;
            _nextTick = 0;
        }

        public void StopTimer()
        {
            _timer = null;
        }

        public void UpdateTimer(float time)
        {
            if (_timer != null && time >= _nextTick)
            {
                _nextTick = time + TimerInterval;
                _timer();
            }
        }
    }
}
