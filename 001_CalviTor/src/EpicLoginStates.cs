/// <summary>
/// Five login states; NotStarted is 0, the default of an unset field.
/// </summary>
public enum EpicLoginStates
{
    NotStarted,
    LoggingIn,
    LogInSucceeded,
    LogInFailed,
    LoggedOut
}
