// Stand-in for the Vuplex 3D WebView package (commercial, not served). No browser: the web view
// resolves streaming-assets:// to the streaming assets folder and keeps the page it was asked to
// load.
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

namespace Vuplex.WebView
{
    public interface IWebView
    {
        string Url { get; }
        void LoadUrl(string url);
    }

    public class CanvasWebViewPrefab : MonoBehaviour
    {
        private sealed class WebViewStandIn : IWebView
        {
            public string Url { get; private set; }

            public void LoadUrl(string url)
            {
                const string scheme = "streaming-assets://";
                Url = url.StartsWith(scheme)
                    ? "file://" + Path.Combine(Application.streamingAssetsPath, url.Substring(scheme.Length))
                    : url;
            }
        }

        public IWebView WebView { get; } = new WebViewStandIn();

        public Task WaitUntilInitialized() => Task.CompletedTask;
    }
}
