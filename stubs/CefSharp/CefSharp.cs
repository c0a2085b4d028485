// Stand-in for CefSharp and CefSharp.Wpf, a browser engine that is not to be had here: the types and members
// the browser part calls. ChromiumWebBrowser renders nothing; Load hands the navigation to the request handler.
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Controls;

namespace CefSharp
{
    public enum CefReturnValue
    {
        Continue
    }

    public enum CefErrorCode
    {
        None = 0
    }

    public enum WindowOpenDisposition
    {
        Unknown
    }

    public enum CefTerminationStatus
    {
        AbnormalTermination
    }

    public enum UrlRequestStatus
    {
        Unknown
    }

    public interface IWebBrowser
    {
        IRequestHandler RequestHandler { get; set; }

        void Load(string url);
    }

    public interface IBrowser
    {
    }

    public interface IFrame
    {
    }

    public interface IRequest
    {
        string Url { get; }
    }

    public interface IResponse
    {
    }

    public interface IResponseFilter
    {
    }

    public interface ISslInfo
    {
    }

    public interface IBrowserProcessHandler
    {
    }

    public interface IAuthCallback : IDisposable
    {
    }

    public interface IRequestCallback : IDisposable
    {
    }

    public interface ISelectClientCertificateCallback : IDisposable
    {
    }

    public class Cookie
    {
    }

    /// <summary>
    /// The handler's interface in the form of a CefSharp whose OnBeforeBrowse has userGesture.
    /// </summary>
    public interface IRequestHandler
    {
        bool GetAuthCredentials(IWebBrowser browserControl, IBrowser browser, IFrame frame, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback);

        IResponseFilter GetResourceResponseFilter(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IResponse response);

        bool OnBeforeBrowse(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect);

        CefReturnValue OnBeforeResourceLoad(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback);

        bool OnCertificateError(IWebBrowser browserControl, IBrowser browser, CefErrorCode errorCode, string requestUrl, ISslInfo sslInfo, IRequestCallback callback);

        bool OnOpenUrlFromTab(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, WindowOpenDisposition targetDisposition, bool userGesture);

        void OnPluginCrashed(IWebBrowser browserControl, IBrowser browser, string pluginPath);

        bool OnProtocolExecution(IWebBrowser browserControl, IBrowser browser, string url);

        bool CanGetCookies(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request);

        bool CanSetCookie(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, Cookie cookie);

        bool OnQuotaRequest(IWebBrowser browserControl, IBrowser browser, string originUrl, long newSize, IRequestCallback callback);

        void OnRenderProcessTerminated(IWebBrowser browserControl, IBrowser browser, CefTerminationStatus status);

        void OnRenderViewReady(IWebBrowser browserControl, IBrowser browser);

        void OnResourceLoadComplete(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IResponse response, UrlRequestStatus status, long receivedContentLength);

        void OnResourceRedirect(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IResponse response, ref string newUrl);

        bool OnResourceResponse(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IResponse response);

        bool OnSelectClientCertificate(IWebBrowser browserControl, IBrowser browser, bool isProxy, string host, int port, X509Certificate2Collection certificates, ISelectClientCertificateCallback callback);
    }

    public class CefSettings
    {
        public IDictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>();
    }

    public static class Cef
    {
        public static bool IsInitialized { get; private set; }

        public static bool Initialize(CefSettings settings, bool performDependencyCheck, IBrowserProcessHandler browserProcessHandler)
        {
            return Cef.IsInitialized = true;
        }
    }

    internal class Request : IRequest
    {
        public Request(string url)
        {
            this.Url = url;
        }

        public string Url { get; }
    }
}

namespace CefSharp.Wpf
{
    /// <summary>
    /// The browser control: initialized once it is loaded into a window.
    /// </summary>
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        public ChromiumWebBrowser()
        {
            this.Loaded += (sender, args) =>
            {
                this.IsBrowserInitialized = true;
                this.IsBrowserInitializedChanged?.Invoke(this, EventArgs.Empty);
            };
        }

        public event EventHandler IsBrowserInitializedChanged;

        public IRequestHandler RequestHandler { get; set; }
        public bool IsBrowserInitialized { get; private set; }

        /// <summary>
        /// Navigates as a browser does: the request handler sees the navigation first.
        /// </summary>
        public void Load(string url)
        {
            this.RequestHandler?.OnBeforeBrowse(this, null, null, new Request(url), false, false);
        }
    }
}
