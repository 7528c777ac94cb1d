/*
 * Checks connectivity in two ways: whether the machine has a usable network interface, and whether
 * a remote URL answers a HEAD request sent with the configured credentials and proxy.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace CalviTor.Patch.Core.Client.IO
{
    public class NetworkChecker : INetworkChecker
    {
        public ICredentials Credentials { get; set; }
        public IWebProxy Proxy { get; set; }

        public bool IsNetworkAvailable()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// minimumSpeed is in bits per second, as NetworkInterface reports it.
        /// </summary>
        public bool IsNetworkAvailable(long minimumSpeed)
        {
            // True if any interface other than loopback is up and at least as fast as the minimum.
            // For example, 10 Mbit/s means 10,000,000.
            return NetworkInterface.GetAllNetworkInterfaces().Any(n =>
                n.OperationalStatus == OperationalStatus.Up &&
                n.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                n.Speed >= minimumSpeed);
        }

        public bool IsRemoteServiceAvailable(string url, out Exception exception)
        {
            try
            {
                var request = WebRequest.CreateHttp(DownloaderHelper.UrlEncode(url));
                request.Method = "HEAD";
                request.Credentials = Credentials;
                // With no Proxy set, the request keeps its default proxy.
                if (Proxy != null)
                {
                    request.Proxy = Proxy;
                }
                // HttpWebRequest throws for 4xx and 5xx status codes, so those return false with
                // the WebException.
                using (request.GetResponse())
                {
                }
                exception = null;
                return true;
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
        }
    }
}
