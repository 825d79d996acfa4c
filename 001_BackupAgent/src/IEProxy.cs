/*
 * Finds the proxy for a URL from the current user's Internet Explorer settings through WinHTTP.
 * Automatic detection or a configuration script is tried first through WinHttpGetProxyForUrl, and
 * the manually set proxy string is the fallback. Diagnostic output goes to the console. The
 * strings returned with the IE configuration are released with GlobalFree before returning.
 */
using System;
using System.Runtime.InteropServices;

namespace BackupAgent
{
    class IEProxy
    {
        /// <summary>
        /// Returns the proxy list for DestinationUrl, or null when neither an automatic result nor
        /// a manual proxy exists.
        /// </summary>
        public static String GetProxyForUrl(string DestinationUrl)
        {
            //Declare object for Struct
            Win32Api.WINHTTP_CURRENT_USER_IE_PROXY_CONFIG proxyConfig =
            new Win32Api.WINHTTP_CURRENT_USER_IE_PROXY_CONFIG();
            //Declare object for Struct
            Win32Api.WINHTTP_AUTOPROXY_OPTIONS autoProxyOptions = new Win32Api.WINHTTP_AUTOPROXY_OPTIONS();
            Win32Api.WINHTTP_PROXY_INFO proxyInfo =
            new Win32Api.WINHTTP_PROXY_INFO();

            String proxyURL = null;
            Boolean autoProxy = false;

            // Step 1: Get IE proxy config
            bool retVal = Win32Api.WinHttpGetIEProxyConfigForCurrentUser(ref proxyConfig);

            if(retVal)
            {
                Console.WriteLine("Good");
            }
            else
            {
                Console.WriteLine("Error: {0}", Win32Api.GetLastError());
            }
            
            //check if the IE explicitly defined Proxy or automatic script URL defined
            if (retVal)
            {
                Boolean autoDetect = proxyConfig.fAutoDetect;
                // Zero pointers become null strings here, which the null check on autoConfigUrl
                // below relies on.
                String autoConfigUrl = Marshal.PtrToStringUni(proxyConfig.lpszAutoConfigUrl);
                String proxy = Marshal.PtrToStringUni(proxyConfig.lpszProxy);
                String proxyByPass = Marshal.PtrToStringUni(proxyConfig.lpszProxyBypass);

                Console.WriteLine("autoDetect: {0}", autoDetect);
                Console.WriteLine("autoConfigUrl: {0}", autoConfigUrl);
                Console.WriteLine("proxy: {0}", proxy);
                Console.WriteLine("proxyByPass: {0}", proxyByPass);

                if (autoDetect)
                {
                    autoProxyOptions.dwFlags = Win32Api.WINHTTP_AUTOPROXY_AUTO_DETECT;
                    autoProxyOptions.dwAutoDetectFlags =
                    Win32Api.WINHTTP_AUTO_DETECT_TYPE_DHCP | Win32Api.WINHTTP_AUTO_DETECT_TYPE_DNS_A;
                    autoProxy = true;
                }

                // A configuration script replaces the auto-detect flag rather than adding to it,
                // so the script takes precedence when both are set.
                if (autoConfigUrl != null)
                {
                    autoProxyOptions.dwFlags = Win32Api.WINHTTP_AUTOPROXY_CONFIG_URL;
                    autoProxyOptions.lpszAutoConfigUrl = autoConfigUrl;
                    Console.WriteLine("HERE: {0}", autoConfigUrl);
                    autoProxy = true;
                }
            }
            else
            {
                //set to default autodetect
                autoProxyOptions.dwFlags = Win32Api.WINHTTP_AUTOPROXY_AUTO_DETECT;
                // If the IE settings cannot be read at all, automatic detection through DHCP and
                // DNS is still tried.
                autoProxyOptions.dwAutoDetectFlags =
                    Win32Api.WINHTTP_AUTO_DETECT_TYPE_DHCP | Win32Api.WINHTTP_AUTO_DETECT_TYPE_DNS_A;
                autoProxy = true;
            }

            if (autoProxy)
            {
                //init connection
                IntPtr hSession = Win32Api.WinHttpOpen("Backup Agent", Win32Api.WINHTTP_ACCESS_TYPE_NO_PROXY, IntPtr.Zero, IntPtr.Zero, 0);
                // The session is opened without a proxy of its own, serves only to resolve the
                // proxy for DestinationUrl, and is closed whether or not resolution succeeds.
                if (Win32Api.WinHttpGetProxyForUrl(hSession, DestinationUrl, ref autoProxyOptions, ref proxyInfo))
                {
                    proxyURL = proxyInfo.lpszProxy;
                }
                else
                {
                    Console.WriteLine("AutoProxy Error: {0}", Win32Api.GetLastError());
                }
                Win32Api.WinHttpCloseHandle(hSession);
            }

            // Falls back to the manually set proxy; lpszProxy has to be read here, before it is
            // freed below.
            if (proxyURL == null)
            {
                proxyURL = Marshal.PtrToStringUni(proxyConfig.lpszProxy);
            }

            // Free memory
            if (proxyConfig.lpszAutoConfigUrl != IntPtr.Zero)
            {
                // WinHTTP allocates these configuration strings for the caller, who must release
                // them with GlobalFree; each pointer is zeroed after it is freed.
                Win32Api.GlobalFree(proxyConfig.lpszAutoConfigUrl);
                proxyConfig.lpszAutoConfigUrl = IntPtr.Zero;
            }

            if (proxyConfig.lpszProxy != IntPtr.Zero)
            {
                Win32Api.GlobalFree(proxyConfig.lpszProxy);
                proxyConfig.lpszProxy = IntPtr.Zero;
            }

            if (proxyConfig.lpszProxyBypass != IntPtr.Zero)
            {
                Win32Api.GlobalFree(proxyConfig.lpszProxyBypass);
                proxyConfig.lpszProxyBypass = IntPtr.Zero;
            }
            return proxyURL;
        }
    }
}
