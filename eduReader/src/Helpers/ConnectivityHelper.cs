/*
 * Decides whether the app should work online by running cheap checks before costly ones and
 * stopping at the first failure. The order is an offline-mode setting in the application
 * properties, the device's network flag, two reachability probes with 5000 ms timeouts, then a
 * small HTTP download. The other methods expose single checks on their own.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

using Plugin.Connectivity;

using Xamarin.Forms;
using System.Threading;

namespace eduReader.Helpers
{
	static class ConnectivityHelper
	{
		public static async Task<bool> IsConnected()
		{
			// The as bool? cast turns a missing or non-boolean value into null, which is not equal
			// to true, so only a stored true forces offline mode.
			if (Application.Current.Properties.ContainsKey("OfflineMode") && Application.Current.Properties["OfflineMode"] as bool? == true)
			{
				return false;
			}
			else
			{
				var IsConnected = CrossConnectivity.Current.IsConnected;
				if (!IsConnected)
				{
					return false;
				}

				var TestServerConnection = await CrossConnectivity.Current.IsRemoteReachable("publisher.example", 443, 5000);
				if (!TestServerConnection)
				{
					return false;
				}

				var TestApiConnection = await CrossConnectivity.Current.IsRemoteReachable("publisher.example", 53294, 5000);
				if (!TestApiConnection)
				{
					return false;
				}

				var TestDownload = await ConnectivityHelper.TestDownloadCapability();
				if (!TestDownload)
				{
					return false;
				}

				// Reaching this line means each earlier check returned true, so the result here is
				// true.
				return IsConnected && TestServerConnection && TestApiConnection && TestDownload;
			}
		}

        public static bool IsOnMobileNetwork()
        {
            // Only the plain connected flag is read, so any active connection, not just a mobile
            // one, yields true.
            bool IsOnMobile = CrossConnectivity.Current.IsConnected;

            if (IsOnMobile)
            {
                return true;
            }
            return false;
        }

        public static async Task<bool> TestDownloadCapability()
        {
            try
            {
                var client = new HttpClient();
                // A response larger than this many bytes, a timeout after 5 seconds or any network
                // error throws, and the catch below turns that into false.
                client.MaxResponseContentBufferSize = 1024000;
                client.BaseAddress = new System.Uri("https://www.publisher.example/");
                client.Timeout = new TimeSpan(0, 0, 0, 5);
                var request = new HttpRequestMessage(HttpMethod.Get, "img/140X140.gif");

                var response = await client.SendAsync(request);

                if (response.IsSuccessStatusCode)
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static async Task<bool> CanConnectToWebsite()
        {
            if (!await CrossConnectivity.Current.IsRemoteReachable("publisher.example", 443, 5000))
            {
                return false;
            }

            return true;
        }

        public static async Task<bool> CanConnectToApi()
        {
            if (!await CrossConnectivity.Current.IsRemoteReachable("publisher.example", 53294, 5000))
            {
                return false;
            }

            return true;
        }
    }
}
