/// <summary>
/// Two display modes; UseTotalProgress is 0 and so the default.
/// </summary>
public enum LauncherProgressDisplayMode
{
    UseTotalProgress,
    Flexible
}
