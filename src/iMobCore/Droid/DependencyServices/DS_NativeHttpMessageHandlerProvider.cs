/*
 * Returns a new Android-native HttpMessageHandler on each call, with GZip and Deflate responses
 * decompressed automatically.
 */
using System.Net;
using System.Net.Http;

using Xamarin.Android.Net;

namespace iMobCore.Droid.DependencyServices
{
    public class DS_NativeHttpMessageHandlerProvider : iMobCore.DependencyServices.IDS_NativeHttpMessageHandlerProvider
    {
        public HttpMessageHandler Get()
        {
            var handler = new AndroidClientHandler
            {
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
            };

            return handler;
        }
    }
}
