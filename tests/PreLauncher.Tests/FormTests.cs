/*
 * Starts PreLauncher.exe under mono with the same -name:value arguments the launcher passes,
 * inside a fresh temporary folder. That folder holds a root with Launcher.txt, a cache with the
 * archive and a subfolder, and a shell script named launcher that appends its arguments and a ---
 * line to args.txt. The standard output of every started process is collected into _output, which
 * WaitForLine polls to tell how far the form got. Dispose kills any process still running and
 * deletes the folder, so each test starts clean. AssertNothingUpdated checks for three signs of an
 * update: a new Launcher.txt, a Data folder and a started launcher.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace PreLauncher.Tests
{
    /// <summary>
    /// Runs the built PreLauncher.exe under Mono as the launcher starts it, with a shell-script
    /// launcher that records its arguments.
    /// </summary>
    public class FormTests : IDisposable
    {
        // Test assembly: tests/PreLauncher.Tests/bin/<Configuration>/net48/.
        static readonly string TestDir = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory);
        /// <summary>
        /// Going five levels up from TestDir reaches the repository root; the configuration folder
        /// name is reused so the tests run the build of the same configuration.
        /// </summary>
        static readonly string ExePath = Path.GetFullPath(Path.Combine(TestDir, "..", "..", "..", "..", "..",
            "002_PreLauncher", "bin", new DirectoryInfo(TestDir).Parent.Name, "net48", "PreLauncher.exe"));

        /// <summary>
        /// A new GUID per test instance gives each test its own folder.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "PreLauncherTests-" + Guid.NewGuid().ToString("N"));
        readonly string _root, _cache, _archive, _argsFile;
        readonly List<string> _output = new List<string>();
        readonly List<Process> _processes = new List<Process>();

        public FormTests()
        {
            _root = Directory.CreateDirectory(Path.Combine(_dir, "root")).FullName;
            // The cache holds a subfolder too: the update clears folders as well as files.
            _cache = Directory.CreateDirectory(Path.Combine(_dir, "cache", "old")).Parent.FullName;
            _archive = Path.Combine(_cache, "x.7z");
            _argsFile = Path.Combine(_dir, "args.txt");
            // update.7z from the test output becomes the archive the form extracts.
            File.Copy(Path.Combine(TestDir, "update.7z"), _archive);
            File.WriteAllText(Path.Combine(_root, "Launcher.txt"), "launcher 1.0\n");
            var launcher = Path.Combine(_root, "launcher");
            // The script prints each argument on its own line, then ---, so args.txt shows where
            // arguments begin and end even when they contain spaces.
            File.WriteAllText(launcher, "#!/bin/sh\nprintf '%s\\n' \"$@\" >> '" + _argsFile + "'\necho --- >> '" + _argsFile + "'\n");
            // WaitForExit makes sure the script is executable before any test runs it.
            Process.Start("chmod", "+x \"" + launcher + "\"").WaitForExit();
        }

        public void Dispose()
        {
            foreach (var p in _processes)
                if (!p.HasExited)
                    p.Kill();
            Directory.Delete(_dir, true);
        }

        Process StartProcess(string file, params string[] args)
        {
            // Each argument is wrapped in double quotes so that arguments with spaces reach the
            // process as one argument.
            var info = new ProcessStartInfo(file, string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            var process = new Process { StartInfo = info };
            // Output arrives on other threads, so every access to _output locks it; a null Data
            // marks the end of the stream and is dropped.
            process.OutputDataReceived += (s, e) => { lock (_output) if (e.Data != null) _output.Add(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            // Tracked so that Dispose can kill whatever is still running.
            _processes.Add(process);
            return process;
        }

        Process StartPreLauncher(params string[] args)
        {
            return StartProcess("mono", new[] { ExePath }.Concat(args).ToArray());
        }

        /// <summary>Waits until the form printed a line containing text, then a little longer.</summary>
        void WaitForLine(string text)
        {
            var timeout = Stopwatch.StartNew();
            while (true)
            {
                lock (_output)
                    if (_output.Any(l => l.Contains(text)))
                        break;
                // Fails after 60 seconds and reports all the output collected so far.
                Assert.True(timeout.Elapsed.TotalSeconds < 60, "No line with: " + text + "\n" + string.Join("\n", _output));
                Thread.Sleep(100);
            }
            Thread.Sleep(2000);
        }

        [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(string name);
        [DllImport("libX11.so.6")] static extern byte XKeysymToKeycode(IntPtr display, ulong keysym);
        [DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr display);
        [DllImport("libXtst.so.6")] static extern int XTestFakeKeyEvent(IntPtr display, uint keycode, bool press, ulong delay);

        /// <summary>Presses Return on the X display, which closes the message box that has the focus.</summary>
        static void PressReturn()
        {
            // Passing null opens the default display named by the DISPLAY environment variable.
            var display = XOpenDisplay(null);
            var key = XKeysymToKeycode(display, 0xff0d);
            // A press followed by a release makes one keystroke.
            XTestFakeKeyEvent(display, key, true, 0);
            XTestFakeKeyEvent(display, key, false, 0);
            XCloseDisplay(display);
        }

        void AssertNothingUpdated()
        {
            Assert.Equal("launcher 1.0\n", File.ReadAllText(Path.Combine(_root, "Launcher.txt")));
            Assert.False(Directory.Exists(Path.Combine(_root, "Data")));
            Assert.False(File.Exists(_argsFile));
        }

        [Fact]
        public void Update_EndsLauncher_Extracts_ClearsCache_AndRestartsLauncherWithUnmatchedArgs()
        {
            // The id of this sleep process is passed as -pid, and the form must end it before
            // updating.
            var oldLauncher = StartProcess("sleep", "300");
            var form = StartPreLauncher("-pid:" + oldLauncher.Id, "-isUnityEditor:false", "-launcherRoot:" + _root,
                "-launcherExeName:launcher", "-archivePath:" + _archive, "-lang:English", "extra", "arg with space");

            // The form gets 60 seconds to finish, and its output is shown if it does not.
            Assert.True(form.WaitForExit(60000), string.Join("\n", _output));
            Assert.True(oldLauncher.WaitForExit(10000));
            Assert.Equal("launcher 2.0\n", File.ReadAllText(Path.Combine(_root, "Launcher.txt")));
            Assert.Equal("2.0.0\n", File.ReadAllText(Path.Combine(_root, "Data", "version.txt")));
            // Empty means the old subfolder was removed along with the archive.
            Assert.Empty(Directory.EnumerateFileSystemEntries(_cache));
            // The launcher may still be writing its file right after the form exited.
            var timeout = Stopwatch.StartNew();
            while (!File.Exists(_argsFile) || !File.ReadAllText(_argsFile).EndsWith("---\n"))
            {
                Assert.True(timeout.Elapsed.TotalSeconds < 30, "The launcher was not started.");
                Thread.Sleep(100);
            }
            Thread.Sleep(500);
            // The form's own path (the first command-line arg) is not forwarded.
            Assert.Equal(new[] { "extra", "arg with space", "---" }, File.ReadAllLines(_argsFile));
        }

        [Fact]
        public void MissingArchive_ShowsMessage_AndExtractsNothing()
        {
            // No -pid is given, so no running launcher is involved.
            var form = StartPreLauncher("-isUnityEditor:false", "-launcherRoot:" + _root,
                "-launcherExeName:launcher", "-archivePath:" + Path.Combine(_cache, "missing.7z"));

            WaitForLine("Updating...");

            // The message box keeps the form open.
            Assert.False(form.HasExited);
            lock (_output)
                Assert.DoesNotContain("Archive exists", string.Join("\n", _output));
            AssertNothingUpdated();
            Assert.True(File.Exists(_archive));
        }

        [Fact]
        public void CorruptArchive_ShowsMessage_AndNeitherClearsCacheNorRestartsLauncher()
        {
            // A text file takes the archive's place, so extraction throws.
            File.WriteAllText(_archive, "not a 7z archive");
            var form = StartPreLauncher("-isUnityEditor:false", "-launcherRoot:" + _root,
                "-launcherExeName:launcher", "-archivePath:" + _archive);

            WaitForLine("Exception");
            PressReturn();
            // Gives the form time to act on the closed box before checking that it is still open.
            Thread.Sleep(2000);

            // The form stays open after the message box, as it does for a missing archive.
            Assert.False(form.HasExited);
            AssertNothingUpdated();
            Assert.True(File.Exists(_archive));
        }

        [Fact]
        public void FromEditor_SkipsUpdate_AndLeavesRunningLauncher()
        {
            var launcher = StartProcess("sleep", "300");
            var form = StartPreLauncher("-pid:" + launcher.Id, "-isUnityEditor:true", "-launcherRoot:" + _root,
                "-launcherExeName:launcher", "-archivePath:" + _archive);

            // With the editor flag the form keeps polling the launcher process instead of
            // updating.
            WaitForLine("Checking Launcher Process tick");

            Assert.False(launcher.HasExited);
            Assert.False(form.HasExited);
            AssertNothingUpdated();
            Assert.True(File.Exists(_archive));
        }

        [Fact]
        public void NoEditorArg_SkipsUpdate()
        {
            // Without -isUnityEditor the form logs that it skips updating.
            var form = StartPreLauncher("-launcherRoot:" + _root, "-launcherExeName:launcher", "-archivePath:" + _archive);

            WaitForLine("skipping actual updating process");

            AssertNothingUpdated();
            Assert.True(File.Exists(_archive));
        }
    }
}
