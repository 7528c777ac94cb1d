/*
 * Launches and tracks one external game process through static state shared by all callers.
 * StartGame refuses while the status is Running, starts the process with all three standard
 * streams redirected, and wires output, error and exit handlers. It then marks the status Running
 * and reports to LauncherManager. Standard error lines are logged and standard output is dropped.
 * On exit the handler logs timings, clears the process and reports GameExited; an Epic build also
 * quits the launcher. KillGameProcess ends the process and marks it Exited without reporting.
 */
using System;
using System.Diagnostics;

public class GameProcessManager
{
        
  private static Process _gameProcess;
    private bool _isInitialized;
    
    public static GameProcessStatus GameStatus { get; private set; }
    
    public static void StartGame(string gamePath, string arguments)
    {
        // Only Running blocks a launch, and a failed start leaves the status unchanged, so the
        // call can be retried.
        if(GameStatus == GameProcessStatus.Running)
            return;
        
        try
        {
            _gameProcess = new Process();
            // Without EnableRaisingEvents the Exited event never fires, and the status would stay
            // Running after the game closes.
            _gameProcess.EnableRaisingEvents = true;
            _gameProcess.StartInfo = new ProcessStartInfo();
            _gameProcess.StartInfo.FileName = gamePath;
            // Redirecting the standard streams requires UseShellExecute to be false.
            _gameProcess.StartInfo.UseShellExecute = false;
            _gameProcess.StartInfo.RedirectStandardOutput = true;
            _gameProcess.StartInfo.RedirectStandardInput = true;
            _gameProcess.StartInfo.RedirectStandardError = true;
            _gameProcess.StartInfo.Arguments = arguments;
            _gameProcess.OutputDataReceived += DataReceived;
            _gameProcess.ErrorDataReceived += ErrorReceived;
            _gameProcess.Exited += OnGameExited;
            _gameProcess.Start();
            // Asynchronous reads can only begin after Start, and they pass each line to the
            // handlers attached above.
            _gameProcess.BeginOutputReadLine();
            _gameProcess.BeginErrorReadLine();

            UnityEngine.Debug.Log("Successfully launched app");
            // Status and the launcher report are set only after Start succeeds; any exception
            // skips both and is only logged.
            GameStatus = GameProcessStatus.Running;
            LauncherManager.Instance.ReportState(LauncherStates.GameRunning);
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError("Unable to launch app: " + e.Message);
        }
    }

    public static void KillGameProcess()
    {
        if(_gameProcess != null && !_gameProcess.HasExited)
        {
            _gameProcess.Kill();
            // With the field cleared, the killed process's Exited handler skips its logging but
            // still reports GameExited, unless a newer game has been started by then.
            _gameProcess = null;
            GameStatus = GameProcessStatus.Exited;
        }
    }
    
    private static void DataReceived(object sender, DataReceivedEventArgs eventArgs)
    {
        
    }
    
    private static void ErrorReceived(object sender, DataReceivedEventArgs eventArgs)
    {
        UnityEngine.Debug.LogError(eventArgs.Data);
    }
    
    private static void OnGameExited(object sender, EventArgs e)
    {
        // A killed game's late Exited leaves the newer game that now runs alone.
        if (_gameProcess != null && _gameProcess != sender)
            return;
        if (_gameProcess != null)
        {
            UnityEngine.Debug.Log("Exit Code: " + _gameProcess.ExitCode.ToString());
            UnityEngine.Debug.Log("Exit Time: " + _gameProcess.ExitTime.ToString());
            // Session length in seconds, so a start at 10:00:00 and an exit at 10:05:30 give 330.
            UnityEngine.Debug.Log("Session Time: " + (_gameProcess.ExitTime - _gameProcess.StartTime).TotalSeconds);
            _gameProcess = null;
        }
        
        GameStatus = GameProcessStatus.Exited;
        LauncherManager.Instance.ReportState(LauncherStates.GameExited);
        
        // In an Epic build the launcher closes itself when the game ends, without asking for
        // confirmation.
        if (LauncherManager.Instance.IsEpicBuild)
        {
            LauncherManager.Instance.ForceQuitWithoutConfirmation();
        }
    }
}
