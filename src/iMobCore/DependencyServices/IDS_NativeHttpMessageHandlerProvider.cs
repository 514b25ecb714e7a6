/*
 * Declares one call that returns a platform-supplied HttpMessageHandler.
 */
using System.Net.Http;

namespace iMobCore.DependencyServices
{
    public interface IDS_NativeHttpMessageHandlerProvider
    {
        HttpMessageHandler Get();
    }
}
