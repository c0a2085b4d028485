/*
 * Intercepts browser navigations and turns some links into actions instead of page loads. Links to
 * .json files are downloaded in the background into a Downloads folder under the user's Documents.
 * Links ending in calc.txt sum element areas by name from the open Revit model and send them to
 * the server, and other .txt links send the buildup types the plugin imported. Each of these links
 * is cancelled in the browser once its work is done, and every other navigation goes ahead. The
 * project id for the server calls comes as Base64 text in the path segment before the file name,
 * and most of the other handler callbacks keep the default behaviour or allow the action.
 */
using CefSharp;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RevitDBImporter.RevitModelManager;
using RevitDBManager = RevitDBImporter.RevitDBManager;
using RevitApplication = Autodesk.Revit.ApplicationServices.Application;

namespace CefSharpBrowser
{
    class CustomRequestHandler : IRequestHandler
    {
        /// <summary>
        /// Holds the path of the most recent .json download and is overwritten by each one; the
        /// completion handler takes its path from the event's user state instead.
        /// </summary>
        private String fileToBeSavedPath;
        /// <summary>
        /// Returning false cancels the authentication request, so no credentials are supplied; the
        /// callback is not kept and is disposed at once.
        /// </summary>
        public virtual bool GetAuthCredentials(IWebBrowser browserControl, IBrowser browser, IFrame frame, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback)
        {
            callback.Dispose();
            return false;
        }

        /// <summary>
        /// No response filter is set, so response bodies reach the page unchanged.
        /// </summary>
        public virtual IResponseFilter GetResourceResponseFilter(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IResponse response)
        {
            return null;
        }
        /// <summary>
        /// The browser calls this for each navigation, and it passes the call to the five-argument
        /// overload below without userGesture, so clicked and scripted navigations are handled
        /// alike.
        /// </summary>
        public virtual bool OnBeforeBrowse(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect)
        {
            try
            {
                // Only a WebException is caught here; a segment that is not valid Base64, or text
                // that is not an integer, throws a FormatException past this handler.
                return this.OnBeforeBrowse(browserControl, browser, frame, request, isRedirect);
            }
            catch (WebException e)
            {
                // The server is not reached or answers with an error: the user is told, and the link is not opened.
                System.Windows.MessageBox.Show("Die Daten konnten nicht an den Server gesendet werden: " + e.Message);
                // Returning true cancels the navigation, and any requests sent before the failure
                // stay sent.
                return true;
            }
        }
        /// <summary>
        /// Continue lets every resource load proceed at once, so the callback for a deferred
        /// decision is not needed and is disposed.
        /// </summary>
        public virtual CefReturnValue OnBeforeResourceLoad(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback)
        {
            callback.Dispose();
            return CefReturnValue.Continue;
        }
        /// <summary>
        /// Returning false cancels the request instead of deciding later through the callback, so a
        /// page with a certificate error does not load.
        /// </summary>
        public virtual bool OnCertificateError(IWebBrowser browserControl, IBrowser browser, CefErrorCode errorCode, string requestUrl, ISslInfo sslInfo, IRequestCallback callback)
        {
            callback.Dispose();
            return false;
        }
        /// <summary>
        /// False keeps the default handling for links that open toward a new tab or window.
        /// </summary>
        public virtual bool OnOpenUrlFromTab(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, WindowOpenDisposition targetDisposition, bool userGesture)
        {
            return false;
        }

        public virtual void OnPluginCrashed(IWebBrowser browserControl, IBrowser browser, string pluginPath)
        {
        }

        /// <summary>
        /// False means links with external protocols are not handed to the operating system.
        /// </summary>
        public virtual bool OnProtocolExecution(IWebBrowser browserControl, IBrowser browser, string url)
        {
            return false;
        }

        /// <summary>
        /// Cookies can be read for every request.
        /// </summary>
        public virtual bool CanGetCookies(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request)
        {
            return true;
        }

        /// <summary>
        /// Accepts every cookie, and the CefSharp.Cookie overload at the end of the class does the
        /// same.
        /// </summary>
        public virtual bool CanSetCookie(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, System.Net.Cookie cookie)
        {
            return true;
        }
        /// <summary>
        /// False refuses any request for more storage quota, and the callback is not kept.
        /// </summary>
        public virtual bool OnQuotaRequest(IWebBrowser browserControl, IBrowser browser, string originUrl, long newSize, IRequestCallback callback)
        {
            callback.Dispose();
            return false;
        }

        public virtual void OnRenderProcessTerminated(IWebBrowser browserControl, IBrowser browser, CefTerminationStatus status)
        {
        }

        public virtual void OnRenderViewReady(IWebBrowser browserControl, IBrowser browser)
        {
        }

        public virtual void OnResourceLoadComplete(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IResponse response, UrlRequestStatus status, long receivedContentLength)
        {
        }

        public virtual void OnResourceRedirect(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IResponse response, ref string newUrl)
        {
        }

        /// <summary>
        /// False lets each response pass through with no redirect or retry.
        /// </summary>
        public virtual bool OnResourceResponse(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IResponse response)
        {
            return false;
        }

        /// <summary>
        /// False leaves the default certificate selection, so this handler picks no client
        /// certificate.
        /// </summary>
        public virtual bool OnSelectClientCertificate(IWebBrowser browserControl, IBrowser browser, bool isProxy, string host, int port, X509Certificate2Collection certificates, ISelectClientCertificateCallback callback)
        {
            callback.Dispose();
            return false;
        }

        /// <summary>
        /// Decides by the last path segment of the requested URL: true cancels the navigation after
        /// the work is done, and false lets the page load. The order of the checks matters, because
        /// calc.txt also ends with .txt and must be tested before the general .txt case.
        /// </summary>
        public bool OnBeforeBrowse(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, bool isRedirect)
        {
            // Expects the browser to be the subclass built in MainWindow, whose CommandData gives
            // access to the open Revit document.
            CefSharpBrowserWithExternalCommandData wb = (browserControl as CefSharpBrowserWithExternalCommandData);
            var commandData = wb.CommandData;
            // Segments splits the path, so for example /p/ID/calc.txt gives the segments /, p/,
            // ID/ and calc.txt.
            Uri selectedUri = new Uri(request.Url);
            if(selectedUri.Segments[selectedUri.Segments.Length -1].EndsWith(".json"))
            {
                // CreateDirectory does nothing when the folder already exists.
                fileToBeSavedPath = Path.Combine(Environment.ExpandEnvironmentVariables("%userprofile%"), "Documents") + "/SoldaroTelviria/Downloads/";
                Directory.CreateDirectory(fileToBeSavedPath);
                // The file keeps the name from the URL, so a later download with the same name
                // replaces it.
                fileToBeSavedPath = fileToBeSavedPath + selectedUri.Segments[selectedUri.Segments.Length - 1];
                WebClient client = new WebClient();
                client.DownloadDataCompleted += client_DownloadDataCompleted;
                // The path is passed as user state so the completion handler writes each result to
                // its own file, while this method cancels the navigation below without waiting.
                client.DownloadDataAsync(selectedUri, fileToBeSavedPath);
                return true;
            }
            else if (selectedUri.Segments[selectedUri.Segments.Length - 1].EndsWith("calc.txt"))
            {
                // Every segment except the last ends with a slash, so the last character is
                // dropped before the Base64 text is decoded.
                string receivedEncryptedId = selectedUri.Segments[selectedUri.Segments.Length - 2];
                receivedEncryptedId = receivedEncryptedId.Remove(receivedEncryptedId.Length - 1);
                byte[] encodedByteArray = Convert.FromBase64String(receivedEncryptedId);
                string id = Encoding.UTF8.GetString(encodedByteArray);
                int serverProjectId = Int32.Parse(id);
                // Integer division drops the remainder, so decoded text 8280 gives 20 and 8300
                // also gives 20.
                serverProjectId = serverProjectId / 414;
                RevitDBManager.TypesManager typesManager = new RevitDBManager.TypesManager(commandData.Application.Application, commandData.Application.ActiveUIDocument.Application);
                var allModelElements = ModelElementsManager.GetAllModelElements(commandData);
                Dictionary<string, double> dict = new Dictionary<string, double>();
                // Only elements that pass CheckIfElementIsObvivel are counted, and the areas of
                // elements with the same name are added together. For example, two elements named
                // Wall with areas 3.5 and 2.25 become one entry, Wall = 5.75.
                foreach (var element in allModelElements)
                {
                    if (ModelElementsManager.CheckIfElementIsObvivel(element, commandData))
                    {
                        double elementArea = ModelElementsManager.GetElementArea(element, commandData);
                        if (dict.ContainsKey(element.Name))
                        {
                            dict[element.Name] += elementArea;
                        }
                        else
                        {
                            dict.Add(element.Name, elementArea);
                        }
                    }
                }
                // The delete request is answered before any add request is sent, and each call
                // blocks until the server responds.
                String url = "https://bim-plugin.example/deleteCalculations/" + serverProjectId + "/revit";
                WebRequest webRequest = WebRequest.Create(url);
                WebResponse webResponse = webRequest.GetResponse();
                webResponse.Close();
                foreach (var element in dict)
                {
                    string elementName = element.Key;
                    double elementArea = element.Value;
                    // Invariant culture with two decimals always uses a dot, so 5.75 is sent as
                    // 5.75 even where the system culture uses a comma.
                    string elementAreaString = elementArea.ToString("0.00", CultureInfo.InvariantCulture);
                    url = @"https://bim-plugin.example/addCalculation/";
                    url = url + serverProjectId + @"/";
                    // Escaping keeps names with spaces or slashes inside a single path segment.
                    url = url + Uri.EscapeDataString(elementName) + @"/";
                    url = url + elementAreaString + @"/";
                    url += @"revit";
                    webRequest = WebRequest.Create(url);
                    webResponse = webRequest.GetResponse();
                    webResponse.Close();
                }
                // A final request with ready as the name and 0 as the area follows all the adds,
                // and it is sent even when no element matched.
                url = @"https://bim-plugin.example/addCalculation/";
                url = url + serverProjectId + @"/";
                url += @"ready/";
                url += @"0/";
                url += @"revit";
                webRequest = WebRequest.Create(url);
                webResponse = webRequest.GetResponse();
                webResponse.Close();
                return true;
            }
            else if(selectedUri.Segments[selectedUri.Segments.Length - 1].EndsWith(".txt"))
            {
                string receivedEncryptedId = selectedUri.Segments[selectedUri.Segments.Length - 2];
                receivedEncryptedId = receivedEncryptedId.Remove(receivedEncryptedId.Length - 1);
                byte[] encodedByteArray = Convert.FromBase64String(receivedEncryptedId);
                string id = Encoding.UTF8.GetString(encodedByteArray);
                int serverProjectId = Int32.Parse(id);
                // For example, decoded text 9356 gives (9356 - 250) / 4553 = 2, and any remainder
                // is dropped.
                serverProjectId = (serverProjectId - 250) / 4553;
                RevitDBManager.TypesManager typesManager = new RevitDBManager.TypesManager(commandData.Application.Application, commandData.Application.ActiveUIDocument.Application);
                IEnumerable<RevitDBManager.Buildup> buildups = typesManager.getAllTypesImportedByPlugin();
                string url = @"https://bim-plugin.example/setProjectBuildup/";
                // Sends one request per buildup, carrying its escaped name and its LastUpdated
                // value as text; no request is sent when the list is empty.
                foreach (var buildup in buildups)
                {
                    url = @"https://bim-plugin.example/setProjectBuildup/";
                    url = url + serverProjectId + @"/";
                    url = url + Uri.EscapeDataString(buildup.Name) + @"/";
                    url += buildup.LastUpdated;
                    WebRequest webRequest = WebRequest.Create(url);
                    WebResponse webResponse = webRequest.GetResponse();
                    webResponse.Close();
                }
                // A closing ready request follows the buildup requests, with a fixed value where
                // the last-updated value would be.
                url = @"https://bim-plugin.example/setProjectBuildup/";
                url = url + serverProjectId + @"/";
                url += @"ready/";
                url += @"2018-06-25";
                WebRequest readyRequest = WebRequest.Create(url);
                WebResponse readyResponse = readyRequest.GetResponse();
                readyResponse.Close();
                return true;
            }
            else
            {
                // Any other URL loads normally.
                return false;
            }
        }

        /// <summary>
        /// Runs when a background .json download ends, whether it succeeded or not.
        /// </summary>
        private void client_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            (sender as WebClient).Dispose();

            // The client is disposed before this check so it is released on both paths. On error
            // nothing is written, because Result cannot be read when Error is set.
            if (e.Error != null)
            {
                System.Windows.MessageBox.Show("Die Systemvariante konnte nicht heruntergeladen werden: " + e.Error.Message);
                return;
            }

            // Each download carries its own path, so a second one started meanwhile does not change it.
            System.IO.File.WriteAllBytes((string)e.UserState, e.Result);
            // This message appears only after WriteAllBytes returns; that call overwrites any
            // existing file with the same name.
            System.Windows.MessageBox.Show("Systemvariante erfolgreich gespeichert! " + "\n \n" + "Laden Sie die Systemvariante mit einem Klick auf das " + "\n" + "Upload-Icon in der Buttonleiste des Soldaro Telviria BIM-Plugins " + "\n" + "im CAD-System in ihr Project.");
        }

        /// <summary>
        /// Gives the same answer as the System.Net.Cookie overload, so every cookie is accepted.
        /// </summary>
        public bool CanSetCookie(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, CefSharp.Cookie cookie)
        {
            return true;
        }
    }
}
