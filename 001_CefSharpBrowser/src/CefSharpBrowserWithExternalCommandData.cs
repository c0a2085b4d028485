/*
 * A Chromium WPF browser that also holds the Revit command data, which its request handler reads.
 */
using Autodesk.Revit.UI;
using CefSharp.Wpf;

namespace CefSharpBrowser
{
    class CefSharpBrowserWithExternalCommandData : ChromiumWebBrowser
    {
        private ExternalCommandData commandData;

        public ExternalCommandData CommandData { get => commandData; set => commandData = value; }
    }
}
