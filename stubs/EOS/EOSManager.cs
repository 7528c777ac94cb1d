// Stand-in for the PlayEveryWare EOS plugin (PlayEveryWare.EpicOnlineServices): a sign-in that never reaches a network.
// It succeeds only when the Epic launcher's exchange code (-AUTH_PASSWORD=) was given; the tokens it hands back are derived from that code.
using System;
using System.Security.Cryptography;
using System.Text;
using Epic.OnlineServices;
using Epic.OnlineServices.Auth;
using UnityEngine;

namespace PlayEveryWare.EpicOnlineServices
{
    public class EOSManager : MonoBehaviour
    {
        public static EOSManager Instance { get; private set; }

        // Stays null unless the host sets it: the stand-in reads no EOS config file.
        public string eosConfigText;

        private EpicAccountId _localUserId;
        private Token _token;

        public struct EpicLauncherArgs
        {
            public string authPassword;
        }

        private void Awake()
        {
            Instance = this;
        }

        public EpicLauncherArgs GetCommandLineArgsFromEpicLauncher()
        {
            var args = new EpicLauncherArgs();
            foreach (var argument in Environment.GetCommandLineArgs())
            {
                // Only -AUTH_PASSWORD= is read; the plugin's version also fills the other Epic
                // launcher fields, such as the login and its type.
                if (argument.StartsWith("-AUTH_PASSWORD="))
                {
                    args.authPassword = argument.Substring("-AUTH_PASSWORD=".Length);
                }
            }
            Debug.Log("EOSManager: exchange code on the command line: " + !string.IsNullOrEmpty(args.authPassword));
            return args;
        }

        /// <summary>
        /// loginType and id are ignored and no service is called: any non-empty token signs in,
        /// where the plugin sends the credentials to Epic's auth service.
        /// </summary>
        public void StartLoginWithLoginTypeAndToken(LoginCredentialType loginType, string id, string token, OnLoginCallback onLogin)
        {
            Debug.Log("EOSManager.StartLoginWithLoginTypeAndToken " + loginType + (string.IsNullOrEmpty(token) ? " without a token" : " with a token"));
            if (string.IsNullOrEmpty(token))
            {
                _localUserId = null;
                onLogin(new LoginCallbackInfo { ResultCode = Result.InvalidParameters });
                return;
            }
            _localUserId = new EpicAccountId(Derive("account", token).Substring(0, 32));
            _token = new Token
            {
                RefreshToken = Derive("refresh", token),
                RefreshExpiresAt = DateTime.UtcNow.AddHours(8).ToString("yyyy-MM-ddTHH:mm:ss.fffZ")
            };
            onLogin(new LoginCallbackInfo { ResultCode = Result.Success, LocalUserId = _localUserId });
        }

        public EpicAccountId GetLocalUserId()
        {
            return _localUserId;
        }

        public Token? GetUserAuthTokenForAccountId(EpicAccountId accountId)
        {
            return accountId != null && accountId == _localUserId ? _token : (Token?)null;
        }

        public void AuthLinkExternalAccountWithContinuanceToken(ContinuanceToken token, LinkAccountFlags linkAccountFlags, OnLinkAccountCallback onLink)
        {
            Debug.Log("EOSManager.AuthLinkExternalAccountWithContinuanceToken " + linkAccountFlags + ": no account service here, nothing linked");
            onLink(new LinkAccountCallbackInfo { ResultCode = Result.InvalidUser });
        }

        private static string Derive(string purpose, string exchangeCode)
        {
            using (var sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(purpose + ":" + exchangeCode));
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }
    }

    public interface IEOSManagerPlatformSpecifics
    {
    }

    public class EOSPlatformSpecificsWindows : IEOSManagerPlatformSpecifics
    {
    }

    public static class EOSManagerPlatformSpecifics
    {
        public static IEOSManagerPlatformSpecifics Instance { get; private set; }

        public static void SetEOSManagerPlatformSpecificsInterface(IEOSManagerPlatformSpecifics platformSpecifics)
        {
            Debug.Log("EOSManagerPlatformSpecifics set to " + platformSpecifics.GetType().Name);
            Instance = platformSpecifics;
        }
    }
}
