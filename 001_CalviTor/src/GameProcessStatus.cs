/// <summary>
/// Three process states; NotLaunched is 0, so it is the default.
/// </summary>
public enum GameProcessStatus
{
    NotLaunched,
    Running,
    Exited
}
