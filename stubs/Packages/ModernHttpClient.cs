// Stand-in for modernhttpclient (not served here): the platform's HTTP handler, here .NET's own.
namespace ModernHttpClient
{
    public class NativeMessageHandler : System.Net.Http.HttpClientHandler { }
}
