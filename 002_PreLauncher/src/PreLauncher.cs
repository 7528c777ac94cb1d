/*
 * Waits for a running launcher to go away, then unpacks an update archive into the launcher's
 * folder and starts the launcher again. Load reads the tagged command-line arguments and enables a
 * 200 ms timer. Each tick is marshalled to the UI thread, where CheckLauncherProcess finds the
 * launcher by id, may kill it, and hands over to UpdateLauncher once. UpdateLauncher sizes the
 * progress bar from the archive and runs Decompress on its own thread. A 100 ms timer then polls
 * the extractor's byte count; once that thread has ended, the timer clears the archive's folder,
 * relaunches with the untagged arguments and exits. The two timers, _decompressionState and th are
 * the state these threads share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using Timer = System.Timers.Timer;
using System.Text;
using System.Configuration;

namespace PreLauncher {
    public partial class PreLauncher : Form {

        public PreLauncher() {
            InitializeComponent();
        }

        StringBuilder logSb = new StringBuilder();

        /// <summary>
        /// Every log line goes to standard output only.
        /// </summary>
        private void LogLine(string line) {
            Console.WriteLine(line);
        }

        /// <summary>
        /// Each value stays empty when its tag is absent. An empty pid makes int.Parse throw in
        /// CheckLauncherProcess, which is then treated as the launcher being gone.
        /// </summary>
        private string _argLauncherPid = "";
        /// <summary>
        /// Compared with "false" after lowering its case. Only that value lets the real kill and
        /// update run, so an absent flag skips both.
        /// </summary>
        private string _argIsUnityEditor = "";
        private string _argLauncherRootPath = "";
        private string _argLauncherExeName = "";
        private string _argArchivePath = "";
        private string _argLauncherLanguage = "";

        /// <summary>
        /// Both timers are created disabled, and the main one is enabled only after every argument
        /// has been read, so the first check already sees the parsed pid and paths.
        /// </summary>
        private void PreLauncher_Load(object sender, EventArgs e) {
            label1.Text = "Initializing...";

            _mainTimer = new Timer();
            _mainTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedEvent);
            _mainTimer.Interval = 200;
            _mainTimer.Enabled = false;

            _progressTimer = new Timer();
            _progressTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnProgressTimerEvent);
            _progressTimer.Interval = 100;
            _progressTimer.Enabled = false;

            var args = Environment.GetCommandLineArgs();
            StringBuilder sb = new StringBuilder();
            this._passedThroughArgs = new List<string>();
            // Element 0 is this executable's own path, which is not forwarded.
            for (int i = 1; i < args.Length; i++) {
                sb.AppendLine(args[i]);
                // Tags are found with Contains and tried in this order, and Replace strips the
                // tag, so "-pid:1234" yields "1234". Arguments with no known tag are kept in their
                // original order for the relaunch.
                if (args[i].Contains("-pid:")) {
                    _argLauncherPid = args[i].Replace("-pid:", "");
                    LogLine("Received arg -pid, value: " + _argLauncherPid);
                } else if (args[i].Contains("-launcherRoot:")) {
                    _argLauncherRootPath = args[i].Replace("-launcherRoot:", "");
                    LogLine("Received arg -launcherRoot:, value: " + _argLauncherRootPath);
                } else if (args[i].Contains("-isUnityEditor:")) {
                    _argIsUnityEditor = args[i].Replace("-isUnityEditor:", "");
                    LogLine("Received arg -isUnityEditor, value: " + _argIsUnityEditor);
                } else if (args[i].Contains("-launcherExeName:")) {
                    _argLauncherExeName = args[i].Replace("-launcherExeName:", "");
                    LogLine("Received arg -launcherExeName, value: " + _argLauncherExeName);
                } else if (args[i].Contains("-archivePath:")) {
                    _argArchivePath = args[i].Replace("-archivePath:", "");
                    LogLine("Received arg -archivePath, value: " + _argArchivePath);
                } else if (args[i].Contains("-lang:")) {
                    _argLauncherLanguage = args[i].Replace("-lang:", "");
                    // Sets the process-wide language that picks UpdateLauncher's status text; an
                    // unrecognised name falls back to the English text.
                    TextLocalization.CurrentLanguage = _argLauncherLanguage;
                    LogLine("Received arg -lang, value: " + _argLauncherLanguage);
                } else {
                    this._passedThroughArgs.Add(args[i]);
                }
            }


            if (!_isUpdateStarted) {
                _mainTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Untagged arguments, quoted one by one and joined with spaces to form the relaunched
        /// launcher's command line.
        /// </summary>
        private List<string> _passedThroughArgs;

        /// <summary>
        /// Quotes one argument so that the usual Windows command-line parsing reads it back as the
        /// same single argument. Non-empty text with no space, tab or quote is returned unchanged,
        /// while an empty string becomes a pair of quotes.
        /// </summary>
        private static string QuoteArgument(string arg)
        {
            if (arg.Length > 0 && arg.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
                return arg;

            var quoted = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char ch in arg)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }
                // A run of backslashes before a quote is doubled, and one more escapes the quote
                // itself; before any other character the run is copied as is. Example: say "x"
                // becomes "say \"x\"".
                if (ch == '"')
                    quoted.Append('\\', backslashes * 2 + 1);
                else
                    quoted.Append('\\', backslashes);
                backslashes = 0;
                quoted.Append(ch);
            }
            // Trailing backslashes are doubled so the closing quote still ends the argument.
            // Example: a b\ becomes "a b\\".
            quoted.Append('\\', backslashes * 2);
            quoted.Append('"');
            return quoted.ToString();
        }

        /// <summary>
        /// Runs on a thread-pool thread every 100 ms. Once the extraction thread has ended without
        /// a failure, it finishes the update exactly once, because the state and the timer are
        /// switched off first.
        /// </summary>
        private void OnProgressTimerEvent(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Only the Started state acts, so ticks after Finished, or after a failure set Idle,
            // do nothing.
            if (this._decompressionState == DecompressionState.Started)
            {
                if (th == null || !th.IsAlive)
                {
                    this._decompressionState = DecompressionState.Finished;
                    this._progressTimer.Enabled = false;

                    LogLine("Finished!");

                    // The cache folder is the archive's own directory, so the archive is deleted
                    // too, along with every file and subfolder beside it.
                    var cacheFolderPath = Path.GetDirectoryName(_argArchivePath);
                    LogLine("Cache folder: " + cacheFolderPath);

                    var cacheFolder = new DirectoryInfo(cacheFolderPath);
                    foreach (var file in cacheFolder.EnumerateFiles()) {
                        file.Delete();
                    }
                    foreach (var dir in cacheFolder.EnumerateDirectories()) {
                        dir.Delete(true);
                    }

                    LogLine("Launching launcher...");

                    var info = new ProcessStartInfo();
                    // The executable is found by joining the -launcherRoot and -launcherExeName
                    // values. The process starts directly rather than through the shell.
                    info.FileName = Path.Combine(_argLauncherRootPath, _argLauncherExeName);
                    info.Arguments = string.Join(" ", _passedThroughArgs.Select(QuoteArgument));
                    info.UseShellExecute = false;
                    info.CreateNoWindow = true;

                    var process = new Process();
                    process.StartInfo = info;
                    process.Start();
                    // Reached only after a successful extraction; a failed one switched the state
                    // off before its message box.
                    Application.Exit();
                }
                else
                {
                    // Progress is the extractor's byte count against a maximum of the archive's
                    // size, both in KiB so that archives past 2 GB fit an int.
                    if (this.InvokeRequired)
                        this.BeginInvoke(new Action(delegate { this.progressBar1.Value = (int)(SevenZipExtractor.getBytesRead() / 1024); }));
                }
            }
        }

        /// <summary>
        /// Cancels the extractor before aborting the thread so native extraction stops too. With no
        /// extraction thread, the timers are stopped and disposed all the same.
        /// </summary>
        private void PreLauncher_Closed(object sender, EventArgs e)
        {

            if (th != null && th.IsAlive)
            {
                SevenZipExtractor.sevenZcancel();
                th.Abort();
            }

            _mainTimer.Enabled = false;
            _mainTimer.Dispose();

            _progressTimer.Enabled = false;
            _progressTimer.Dispose();
        }

        /// <summary>
        /// _mainTimer drives the launcher check every 200 ms and _progressTimer the progress poll
        /// every 100 ms. These System.Timers timers raise Elapsed on thread-pool threads.
        /// </summary>
        Timer _mainTimer;
        Timer _progressTimer;
        /// <summary>
        /// Looked up once and reused on later ticks, so a later HasExited is read from the same
        /// handle.
        /// </summary>
        Process _launcherProcess;

        private void OnTimedEvent(object sender, System.Timers.ElapsedEventArgs e)
        {
            // I cannot update form from inner thread directly, use invoke instead
            this.Invoke(new Action(CheckLauncherProcess));
        }

        /// <summary>
        /// _isKillingLauncherProcess lets Kill run at most once. _isUpdateStarted lets
        /// UpdateLauncher do its work at most once, even if several ticks find the launcher gone.
        /// </summary>
        bool _isKillingLauncherProcess;
        bool _isUpdateStarted;

        private void CheckLauncherProcess()
        {
            LogLine("Checking Launcher Process tick: ");

            bool readyToUpdate = false;
            try
            {
                // A missing, unparsable or ended pid throws here and is caught below, which counts
                // as the launcher being gone.
                if (_launcherProcess == null)
                {
                    _launcherProcess = Process.GetProcessById(int.Parse(_argLauncherPid));
                }
                else
                {
                    LogLine("Already has the launcher process. Exited: " + _launcherProcess.HasExited);
                }
            }
            catch (Exception ex)
            {
                LogLine("Failed to get launcher process, message: " + ex.Message);
                _launcherProcess = null;
            }

            if (_launcherProcess == null)
            {
                label1.Text = @"Launcher process not found. Ready to update.";
                readyToUpdate = true;
            }
            else
            {
                if (_launcherProcess.HasExited)
                {
                    label1.Text = "Launcher process exited. Ready to update.";
                    readyToUpdate = true;
                }
                else
                {
                    label1.Text = "Launcher is running.";

                    // Killing happens only when the app config sets KillLauncherProcessOnLaunch to
                    // exactly "true". Otherwise the check repeats on each tick until the launcher
                    // exits by itself.
                    if (ConfigurationManager.AppSettings["KillLauncherProcessOnLaunch"] == "true")
                    {
                        if (_argIsUnityEditor.ToLower() == "false")
                        {
                            if (!_isKillingLauncherProcess)
                            {
                                LogLine("Killing launcher process..........");
                                label1.Text = "Killing launcher process...";
                                _launcherProcess.Kill();
                                // Kill does not wait, so HasExited may still be false here. In
                                // that case a later tick sees the exit through the reused handle
                                // and becomes ready to update.
                                LogLine("Exited? " + _launcherProcess.HasExited);
                                _isKillingLauncherProcess = true;

                                if (_launcherProcess.HasExited)
                                {
                                    label1.Text = "Launcher process killed. Ready to update";
                                    readyToUpdate = true;
                                }
                            }
                        }
                        else
                        {
                            // The timer is stopped before the message box, so later ticks do not
                            // show it again.
                            _mainTimer.Enabled = false;
                            MessageBox.Show("Launched by UnityEditor, skipping actual updating process. The prelauncher will exit now.");
                        }
                    }
                }
            }

            if (readyToUpdate)
            {
                // Stopping the timer first means no further checks run once the update path is
                // taken.
                _mainTimer.Enabled = false;
                LogLine("Launcher exited, starting update process. Ready to update ");
                // Only an explicit "false" runs the update; any other value just logs and leaves
                // the form waiting.
                if (_argIsUnityEditor.ToLower() == "false")
                {
                    UpdateLauncher();
                }
                else
                {
                    LogLine("Launched by UnityEditor or in the VSProject, skipping actual updating process.");
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread, reached from CheckLauncherProcess.
        /// </summary>
        private void UpdateLauncher()
        {
            if (_isUpdateStarted)
            {
                return;
            }

            // Set before the archive check, so a missing archive is reported once and never
            // retried.
            _isUpdateStarted = true;

            LogLine("Updating...");
            label1.Text = TextLocalization.TextUpdating;

            if (!File.Exists(_argArchivePath))
            {
                MessageBox.Show("Archive file not found, please check the path: " + _argArchivePath);
                return;
            }

            LogLine("Archive exists....");

            string extractPath = Path.GetDirectoryName(_argArchivePath);

            LogLine("Extraction path: " + extractPath);
            LogLine("Archive path: " + _argArchivePath);

            LogLine("Starting...");

            this._fileProgressArray = new int[1];

            if (!File.Exists(_argArchivePath))
            {
                MessageBox.Show("Archive file not found, please check the path: " + _argArchivePath);
                return;
            }

            FileInfo file = new FileInfo(_argArchivePath);
            // The bar counts KiB: a 3,145,728-byte archive gives a maximum of 3072.
            this._archiveSize = (ulong)file.Length;

            progressBar1.Maximum = (int)(_archiveSize / 1024);

            // The state is set before the thread starts, and the progress timer only after it, so
            // the first tick finds the thread alive rather than taking it as finished.
            _decompressionState = DecompressionState.Started;
            th = new Thread(Decompress);
            th.Start();
            this._progressTimer.Enabled = true;
        }

        int[] _fileProgressArray;

        /// <summary>
        /// Set to Started by UpdateLauncher, to Finished by the progress tick and to Idle by a
        /// failed extraction. It starts as Idle, the enum's zero value.
        /// </summary>
        DecompressionState _decompressionState;

        /// <summary>
        /// Archive length in bytes, read once before extraction starts.
        /// </summary>
        ulong _archiveSize;

        /// <summary>
        /// Runs on th and extracts the archive into the launcher root folder, not into the
        /// archive's own directory.
        /// </summary>
        void Decompress()
        {
            LogLine("Decompressing from [" + this._argArchivePath + "] to [" + this._argLauncherRootPath + "]");
            try {
                SevenZipExtractor.doDecompress7zip(this._argArchivePath, this._argLauncherRootPath, this._fileProgressArray, true, true, null, null);
            } catch (Exception ex) {
                Console.WriteLine(ex);
                // The state and the timer are switched off first, so the cache is kept and the
                // launcher is not started; the form stays open, as for a missing archive.
                this._decompressionState = DecompressionState.Idle;
                this._progressTimer.Enabled = false;
                MessageBox.Show("Failed to update. message: " + ex.Message);
            }
        }

        /// <summary>
        /// The extraction thread; the close handler aborts it if it is still running.
        /// </summary>
        Thread th;

    }
}

public enum DecompressionState {
    Idle,
    Started,
    Paused,
    Finished
}
