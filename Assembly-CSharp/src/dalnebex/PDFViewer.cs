using NaughtyAttributes;
using UnityEngine;
using Vuplex.WebView;

namespace dalnebex
{
    public class PDFViewer : MonoBehaviour
    {
        public Canvas canvas;
        public string path;
        public void Show(string path)
        {
            this.path = path;
            ShowAsync();
        }

        [Button]
        public void Show()
        {
            ShowAsync();
        }

        async void ShowAsync()
        {
            
            string url = "streaming-assets://" + path;
            Debug.Log("[PDFViewer] Loading PDF from: " + url);
            canvas.gameObject.SetActive(true);
            // Searches inactive children as well, since the view may sit under an object that was
            // just activated.
            var mainWebViewPrefab = GetComponentInChildren<CanvasWebViewPrefab>(true);
            await  mainWebViewPrefab.WaitUntilInitialized();
            mainWebViewPrefab.WebView.LoadUrl(url);
           
        }


        [Button]
        public void Hide()
        {
            canvas.gameObject.SetActive(false);
        }
    }
}
