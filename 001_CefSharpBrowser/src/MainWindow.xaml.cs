/*
 * Opens a window that hosts the Chromium browser and passes the Revit command data to its request
 * handler through that browser.
 */
using Autodesk.Revit.UI;
using CefSharp;
using CefSharp.Wpf;
using System.Windows;
using System.Windows.Controls;

namespace CefSharpBrowser
{
    public partial class MainWindow : Window
    {
        string _url;

        public MainWindow(string url, ExternalCommandData commandData)
        {
            _url = url;
            InitializeComponent();
            var web_browser = new CefSharpBrowserWithExternalCommandData();
            var settings = new CefSettings();
            settings.CefCommandLineArgs.Add("enable-media-stream", "1");
            // CEF can be initialized only once per process, so these settings take effect only for
            // the first window, and later windows reuse the running runtime.
            if (!Cef.IsInitialized)
            {
                Cef.Initialize(settings, true, null);
            }
            web_browser.RequestHandler = new CustomRequestHandler();
            web_browser.CommandData = commandData;
            // Loading waits until the underlying browser exists.
            web_browser.IsBrowserInitializedChanged += (sender, args) =>
            {
                if (web_browser.IsBrowserInitialized)
                {
                    web_browser.Load(_url);
                }
            };
            browserHolder.Children.Add(web_browser);
        }
    }
}
