/*
 * Signs the player in to Epic Online Services, reports the outcome to the launcher, and keeps the
 * refresh token and launcher command-line values in static state. EpicService's Awake publishes
 * the singleton and makes sure a platform interface and an EOSManager exist, and Start runs the
 * first login pass after a short wait. With no prior success, a pass logs in with the launcher's
 * exchange code. Its callback records success and the refresh token and, while still in the
 * exchange step, runs a second pass. That pass checks the stored token's expiry and reports
 * success, or clears the flag and starts over if the token has expired.
 */
using System;
using System.Globalization;
using Epic.OnlineServices;
using Epic.OnlineServices.Auth;
using PlayEveryWare.EpicOnlineServices;
using UnityEngine;



public class EpicService : MonoBehaviour
{
    /// <summary>
    /// Chooses the branch of each pass: false means log in with the exchange code, true means check
    /// the token that login produced.
    /// </summary>
    private bool isLoginSuccess = false;
    /// <summary>
    /// Tells the connect step whether it follows an exchange-code login, which starts a second
    /// pass, or a refresh check.
    /// </summary>
    private LoginStep _step;

    /// <summary>
    /// Handle of the running pass, kept so LoginEpicData can stop it before starting another.
    /// </summary>
    private Coroutine currentLoginCor;
    public static EpicService Instance { get; private set; }
    void Awake()
    {
        // A later instance replaces this reference; nothing shown clears it.
        Instance = this; 
        // A platform interface is installed only when none is set, so one registered elsewhere is
        // kept.
        if (EOSManagerPlatformSpecifics.Instance == null)
        {  
            EOSManagerPlatformSpecifics.SetEOSManagerPlatformSpecificsInterface(new EOSPlatformSpecificsWindows());
        }
        // Added to this object only when missing, so an object that already has an EOSManager does
        // not get a second one.
        if (gameObject.GetComponent<EOSManager>() == null)
        {
            // Add EOS component.
            gameObject.AddComponent<EOSManager>();
        } 
    }

    private System.Collections.IEnumerator Start()
    {
        // Login begins 0.3 seconds of scaled game time after Start, once Awake has set up the
        // EOSManager.
        yield return new WaitForSeconds(0.3f);
        UnityEngine.Debug.Log("start epic exchange code login");
        LoginEpicData(); 
    }


    void LoginForExchangeCode()
    {
        _step = LoginStep.Exchange; 
        // The exchange code is the launcher's -AUTH_PASSWORD value as read by EOSManager, and the
        // id argument is null. The result arrives in StartLoginWithLoginTypeAndTokenCallback.
        EOSManager.Instance.StartLoginWithLoginTypeAndToken(LoginCredentialType.ExchangeCode, null, EOSManager.Instance.GetCommandLineArgsFromEpicLauncher().authPassword, StartLoginWithLoginTypeAndTokenCallback);
    }

    public void LoginEpicData()
    {
        // Stopping the previous pass keeps only one running. A login already handed to EOS is not
        // cancelled, and its callback still arrives.
        if (currentLoginCor != null)
        {
            StopCoroutine(currentLoginCor);
        }
        currentLoginCor = StartCoroutine(AsycGetLoginData());
    }
    
    System.Collections.IEnumerator AsycGetLoginData ()
    {
        // Waiting for the end of the frame lets a caller, such as a login callback or this
        // coroutine itself, return before the new pass does its work.
        yield return new WaitForEndOfFrame();
        UnityEngine.Debug.Log("start epic exchange code login");
        if (isLoginSuccess)
        { 
            _step = LoginStep.Refresh;
            // Both values come from the auth token EOS holds for the local user that the
            // exchange-code pass signed in.
            var refreshToken = (Utf8String)EOSManager.Instance.GetUserAuthTokenForAccountId(EOSManager.Instance.GetLocalUserId()).Value.RefreshToken;
            var refreshExpires =(Utf8String) EOSManager.Instance.GetUserAuthTokenForAccountId(EOSManager.Instance.GetLocalUserId()).Value.RefreshExpiresAt;
            //先判断有没有refreshToken 或者 refreshExpires
            if (string.IsNullOrEmpty(refreshToken) || string.IsNullOrEmpty(refreshExpires))
            {
                UnityEngine.Debug.LogError("refreshToken or refreshExpires is null");
                yield break;
            }
            UnityEngine.Debug.LogFormat("refreshExpires:{0}",refreshExpires);
            // Stored before the expiry check, so the static holds this token even on the expired
            // path until the next successful login replaces it.
            EpicSettings.RefreshToken = refreshToken;
            // An expiry string that cannot be parsed counts as not expired, so that case is also
            // reported as success.
            if(!IsRefreshTokenExpired(refreshExpires))
            {
                LauncherManager.Instance.OnEpicLoginStateChanged(EpicLoginStates.LogInSucceeded);
            }
            else
            {
                UnityEngine.Debug.LogError("token 过期");
                // An expired refresh token signs in again with the exchange code.
                isLoginSuccess = false;
                // With the flag cleared, the restarted pass takes the exchange-code branch again.
                LoginEpicData();
            }
 
        }
        else
        {
            LoginForExchangeCode();
        }
        yield break;
    }

    /// <summary>
    /// Handles the exchange-code login result. Success goes on to the connect step, InvalidUser
    /// first tries to link an external account, and any other code is reported to the launcher as a
    /// failed sign-in.
    /// </summary>
    public void StartLoginWithLoginTypeAndTokenCallback(LoginCallbackInfo loginCallbackInfo)
    {  
        if (loginCallbackInfo.ResultCode == Result.Success)
        {  
            StartConnectLoginWithLoginCallbackInfo(loginCallbackInfo);
            return;
        }

        if (loginCallbackInfo.ResultCode == Result.InvalidUser)
        {
            print("Trying Auth link with external account: " + loginCallbackInfo.ContinuanceToken);

            EOSManager.Instance.AuthLinkExternalAccountWithContinuanceToken(loginCallbackInfo.ContinuanceToken, LinkAccountFlags.NoFlags, (linkAccountCallbackInfo) =>
            {
                // The link's own result goes on, so a linked account signs in and a failed link
                // is reported.
                StartConnectLoginWithLoginCallbackInfo(new LoginCallbackInfo { ResultCode = linkAccountCallbackInfo.ResultCode, LocalUserId = linkAccountCallbackInfo.LocalUserId });
            });
            return;
        }

        print("Error logging in. [" + loginCallbackInfo.ResultCode + "]");
        LauncherManager.Instance.OnEpicLoginStateChanged(EpicLoginStates.LogInFailed);
    }


    /// <summary>
    /// On success, marks the login done and stores the refresh token. After an exchange login it
    /// runs a second pass to check that token; after a refresh step it reports success and resets
    /// the step.
    /// </summary>
    private void StartConnectLoginWithLoginCallbackInfo(LoginCallbackInfo loginCallbackInfo)
    { 
        // Failures that reach here are reported as a failed sign-in.
        if (loginCallbackInfo.ResultCode == Result.Success)
        {
            isLoginSuccess = true;
            // Read for the account id carried in the callback, which on the link path is the id
            // the link returned.
            EpicSettings.RefreshToken = (Utf8String)EOSManager.Instance.GetUserAuthTokenForAccountId(loginCallbackInfo.LocalUserId).Value.RefreshToken;    
            if(_step == LoginStep.Refresh)
            {
                LauncherManager.Instance.OnEpicLoginStateChanged(EpicLoginStates.LogInSucceeded);
                _step = LoginStep.None; 
            }
            else if(_step == LoginStep.Exchange)
            {
                LoginEpicData();
            }  
        } 
        else
        {
            LauncherManager.Instance.OnEpicLoginStateChanged(EpicLoginStates.LogInFailed);
        }
    }

    // 判断refreshExpiresAt是否过期
    public bool IsRefreshTokenExpired(string refreshExpiresAt)
    {
        // Text without an offset is read as UTC, and any offset is converted to UTC, using the
        // invariant culture. The result therefore does not depend on the machine's time zone or
        // locale. The exact expiry instant still counts as not expired, because the comparison is
        // strictly earlier-than.
        Debug.Log("开始解析");
        // 解析refreshExpiresAt的值为一个具体的时间
        if (DateTime.TryParse(refreshExpiresAt, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime expiresAtUtc))
        {
            // 获取当前时间
            DateTime currentUtcTime = DateTime.UtcNow;
            Debug.LogFormat("expiresAtUtc:{0}",expiresAtUtc);
            // 比较refreshExpiresAt的时间和当前时间
            if (expiresAtUtc < currentUtcTime)
            {
                Debug.LogFormat("expiresAtUtc:{0},currentUtcTime:{1}",expiresAtUtc,currentUtcTime);
                return true; // 如果refreshExpiresAt的时间早于当前时间，说明已经过期
            }
        }

        Debug.Log("未过期");
        return false; // 未过期或refreshExpiresAt无法解析为有效的日期时，返回false
    }


    /// <summary>
    /// None after a refresh-step success, Exchange while the exchange-code login runs, Refresh
    /// while the stored token is checked.
    /// </summary>
    enum LoginStep
    {
        None,
        Exchange,
        Refresh
    }
}

/// <summary>
/// Holds process-wide Epic values: the refresh token written by EpicService and the command-line
/// arguments captured while this component exists.
/// </summary>
public class EpicSettings: MonoBehaviour
{
    public static string RefreshToken { get; set; }

    public static string[] EpicArgs { get; private set; }

    private void Awake()
    {
        // Captured in Awake and set to null in OnDestroy, so readers see null before this
        // component wakes and after it is destroyed.
        EpicArgs = Environment.GetCommandLineArgs();
    }
    
    private void OnDestroy()
    {
        EpicArgs = null;
    }
    
    public struct EpicLauncherArgs 
    {
        public string authLogin;
        public string authPassword;
        public string authType;
        public string epicApp;
        public string epicEnv;
        public string epicUsername;
        public string epicUserID;
        public string epicLocale;
        public string epicSandboxID;
        public string epicDeploymentID;
    };
    /// <summary>
    /// Checks every argument against the launcher's known prefixes, matched case-sensitively, and
    /// fills the matching field. Unmatched arguments are ignored, and fields with no argument stay
    /// null.
    /// </summary>
    public EpicLauncherArgs GetCommandLineArgsFromEpicLauncher()
    {
        EpicLauncherArgs epicLauncherArgs = new EpicLauncherArgs();

        foreach (var argument in Environment.GetCommandLineArgs())
        {
            if (argument.StartsWith("-AUTH_LOGIN="))
            {
                SetLauncherArgumentString(argument, ref epicLauncherArgs.authLogin);
            }
            else if (argument.StartsWith("-AUTH_PASSWORD="))
            {
                SetLauncherArgumentString(argument, ref epicLauncherArgs.authPassword);
            }
            else if (argument.StartsWith("-AUTH_TYPE="))
            {
                SetLauncherArgumentString(argument, ref epicLauncherArgs.authType);
            }
            else if (argument.StartsWith("-epicapp="))
            {
                SetLauncherArgumentString(argument, ref epicLauncherArgs.epicApp);
            }
            else if (argument.StartsWith("-epicenv="))
            {
                SetLauncherArgumentString(argument, ref epicLauncherArgs.epicEnv);
            }
            else if (argument.StartsWith("-epicusername="))
            {
                SetLauncherArgumentString(argument, ref epicLauncherArgs.epicUsername);
            }
            else if (argument.StartsWith("-epicuserid="))
            {
                SetLauncherArgumentString(argument, ref epicLauncherArgs.epicUserID);
            }
            else if (argument.StartsWith("-epiclocale="))
            {
                SetLauncherArgumentString(argument, ref epicLauncherArgs.epicLocale);
            }
            else if (argument.StartsWith("-epicsandboxid="))
            {
                SetLauncherArgumentString(argument, ref epicLauncherArgs.epicSandboxID);
            }
            else if (argument.StartsWith("-eossandboxid="))
            {
                // Both sandbox spellings fill the same field, so when both are present the later
                // argument wins.
                SetLauncherArgumentString(argument, ref epicLauncherArgs.epicSandboxID);
            }
            else if (argument.StartsWith("-eosdeploymentid="))
            {
                SetLauncherArgumentString(argument, ref epicLauncherArgs.epicDeploymentID);
            }
        }

        return epicLauncherArgs;
    }

    internal static void SetLauncherArgumentString(string argument, ref string argumentString)
    {
        // Takes everything after the first '=', so "-AUTH_TYPE=exchangecode" yields
        // "exchangecode". A value that itself contains '=' is kept whole, and an empty value gives
        // an empty string because Substring starts at the string's length.
        int argumentStartIndex = argument.IndexOf('=') + 1;
        if (argumentStartIndex >= 0 && argumentStartIndex <= argument.Length)
        {
            argumentString = argument.Substring(argumentStartIndex);
        }
    }
}
