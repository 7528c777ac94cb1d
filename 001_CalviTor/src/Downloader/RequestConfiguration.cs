/*
 * Collects the settings of one outgoing web request as plain settable properties, and the
 * constructor fills in defaults. Properties the constructor leaves alone keep their language
 * defaults: reference ones such as Accept, CachePolicy, CookieContainer, Credentials, Proxy and
 * IfModifiedSince are null, and PreAuthenticate, SendChunked and UseDefaultCredentials are false.
 */
using System;
using System.Net;
using System.Net.Cache;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;

namespace Downloader
{
    public class RequestConfiguration
    {
        /// <summary>
        /// Every instance starts from the same defaults, and each property stays settable
        /// afterwards, so an instance shared between holders and changed in place changes for all
        /// of them.
        /// </summary>
        public RequestConfiguration()
        {
            // Headers and ClientCertificates start as empty collections rather than null, so
            // entries can be added without creating the collection first.
            Headers = new WebHeaderCollection();
            AllowAutoRedirect = true;
            AuthenticationLevel = AuthenticationLevel.MutualAuthRequested;
            AutomaticDecompression = DecompressionMethods.None;
            ClientCertificates = new X509CertificateCollection();
            ImpersonationLevel = TokenImpersonationLevel.Delegation;
            KeepAlive = false;
            MaximumAutomaticRedirections = 50;
            Pipelined = true;
            ProtocolVersion = HttpVersion.Version11;
            // Read as milliseconds, as HttpWebRequest.Timeout is, 30000 means 30 seconds.
            Timeout = 30000;
            UserAgent = "Downloader/" + Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
        }

        public string Accept { get; set; }
        public bool AllowAutoRedirect { get; set; }
        public AuthenticationLevel AuthenticationLevel { get; set; }
        public DecompressionMethods AutomaticDecompression { get; set; }
        public RequestCachePolicy CachePolicy { get; set; }
        public string ConnectionGroupName { get; set; }
        public X509CertificateCollection ClientCertificates { get; set; }
        public string ContentType { get; set; }
        public CookieContainer CookieContainer { get; set; }
        public ICredentials Credentials { get; set; }
        public string Expect { get; set; }
        public WebHeaderCollection Headers { get; set; }
        public DateTime? IfModifiedSince { get; set; }
        public TokenImpersonationLevel ImpersonationLevel { get; set; }
        public bool KeepAlive { get; set; }
        public int MaximumAutomaticRedirections { get; set; }
        public string MediaType { get; set; }
        public bool Pipelined { get; set; }
        public bool PreAuthenticate { get; set; }
        public Version ProtocolVersion { get; set; }
        public IWebProxy Proxy { get; set; }
        public string Referer { get; set; }
        public bool SendChunked { get; set; }
        public int Timeout { get; set; }
        public string TransferEncoding { get; set; }
        public bool UseDefaultCredentials { get; set; }
        public string UserAgent { get; set; }
    }
}
