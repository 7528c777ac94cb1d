/*
 * Declares network and remote-service availability checks with settable credentials and proxy; the
 * URL check returns failure detail through an out exception.
 */
using System;
using System.Net;

namespace CalviTor.Patch.Core.Client.IO
{
    public interface INetworkChecker
    {
        ICredentials Credentials { get; set; }
        IWebProxy Proxy { get; set; }

        bool IsNetworkAvailable();
        bool IsNetworkAvailable(long minimumSpeed);
        bool IsRemoteServiceAvailable(string url, out Exception exception);
    }
}
