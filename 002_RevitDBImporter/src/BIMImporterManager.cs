/*
 * Gets a Buildup from one of three sources and picks the importer for it. The buildup comes from a
 * JSON file, which is read and then deleted, from an object that is already parsed, or from a web
 * service queried with the identifier stored on a selected element's type. GetImporter returns a
 * family importer when the buildup names an RFA file, otherwise a host importer chosen by
 * BuildupType, and null in every other case.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using RevitDBImporter.Importer;
using RevitDBImporter.RevitDBManager;
using RevitDBImporter.RevitModelManager;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace RevitDBImporter
{
    public class BIMImporterManager
    {
        private Buildup buildup;
        private MyWebRequest webRequest;
        private TypesManager typesManager;

        private ExternalCommandData commandData;

        /// <summary>
        /// The file is deleted only after it has been read and parsed; if parsing throws, the file
        /// stays on disk.
        /// </summary>
        public BIMImporterManager(ExternalCommandData commandData, string pathToFile)
        {
            StreamReader readBIMFile = new StreamReader(pathToFile);
            string jsonContent = readBIMFile.ReadToEnd();
            readBIMFile.Close();

            this.buildup = this.JSONBuildupStringToBuildup(jsonContent);

            File.Delete(pathToFile);
            this.commandData = commandData;
        }

        /// <summary>
        /// For a buildup that has already been read, as BIMFile holds it.
        /// </summary>
        public BIMImporterManager(ExternalCommandData commandData, Buildup buildup)
        {
            this.commandData = commandData;
            this.buildup = buildup;
        }

        /// <summary>
        /// Reads the identifier parameter from the element's type and fetches the matching buildup
        /// from the service. When the type is not a HostObjAttributes, buildup stays null and
        /// GetImporter returns null. A type without the identifier parameter makes AsString throw
        /// on the null lookup result.
        /// </summary>
        public BIMImporterManager(ExternalCommandData commandData, ElementId elementId)
        {
            this.commandData = commandData;

            Element revitElement = commandData.Application.ActiveUIDocument.Document.GetElement(elementId);

            UIApplication uiApp = commandData.Application;
            Document revitProject = uiApp.ActiveUIDocument.Document;
            Autodesk.Revit.ApplicationServices.Application app = revitProject.Application;

            if(revitProject.GetElement(revitElement.GetTypeId()) is HostObjAttributes)
            {
                HostObjAttributes typeAsHostObjAttributes = revitProject.GetElement(revitElement.GetTypeId()) as HostObjAttributes;

                // The service's address may be set in BUILDUP_SERVICE_URL.
                string guid = typeAsHostObjAttributes.LookupParameter(ModelElementsManager.IdentifierParameterName).AsString();
                string serviceUrl = Environment.GetEnvironmentVariable("BUILDUP_SERVICE_URL") ?? "https://beltariatestspace.azurewebsites.net";
                string url = $"{serviceUrl}/api/v1/getWallType?guid={guid}";

                if (url != null)
                {
                    string buildupJsonString = this.GetBuildupJsonStringFromURL(url);
                    this.buildup = this.JSONBuildupStringToBuildup(buildupJsonString);
                }
                else
                {
                    return;
                }
            }
        }

        public IBIMImporter GetImporter()
        {
            if (this.buildup != null)
            {
                // Any non-empty RevitRFA takes precedence over BuildupType. Otherwise the
                // case-sensitive values "wall", "roof", "floor" and "ceiling" select an importer,
                // and "floor" maps to the slab importer.
                if (this.buildup.RevitRFA != null && this.buildup.RevitRFA != string.Empty && this.buildup.RevitRFA != "")
                {
                    return new BIMFamilyImporter(this.commandData, this.buildup);
                }
                else if(this.buildup.BuildupType == "wall")
                {
                    return new BIMWallImporter(this.commandData, this.buildup);
                }
                else if (this.buildup.BuildupType == "roof") 
                {
                    return new BIMRoofImporter(this.commandData, this.buildup);
                }
                else if (this.buildup.BuildupType == "floor")
                {
                    return new BIMSlabImporter(this.commandData, this.buildup);
                }
                else if (this.buildup.BuildupType == "ceiling")
                {
                    return new BIMCeilingImporter(this.commandData, this.buildup);
                }
            }

            return null;
        }

        private Buildup JSONBuildupStringToBuildup(string jsonBuildupString)
        {
            // Layers and Properties have no setters, so Newtonsoft fills them through Buildup's
            // constructor, matching its parameters to JSON property names.
            return JsonConvert.DeserializeObject<Buildup>(jsonBuildupString);
        }

        /// <summary>
        /// Sends a blocking GET and returns the whole body as a string. GetResponse throws
        /// WebException for an error status, and that exception reaches the caller.
        /// </summary>
        private string GetBuildupJsonStringFromURL(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";

            // Applies to every connection in the process, not only this request.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            WebResponse response = request.GetResponse();
            Stream responseStream = response.GetResponseStream();

            string resultFromServer = "";

            // The whole response is decoded as UTF-8, so umlauts in names and values stay as they are.
            using (StreamReader reader = new StreamReader(responseStream, Encoding.UTF8))
            {
                resultFromServer = reader.ReadToEnd();
            }

            Console.Write(resultFromServer);

            return resultFromServer;
        }

        /// <summary>
        /// Performs the same existence check as BIMFile.GetFileContents and throws
        /// FileNotFoundException for a missing path.
        /// </summary>
        public string GetFileContents(string pathToFile)
        {
            var result = "";

            if (File.Exists(pathToFile))
            {
                result = File.ReadAllText(pathToFile);
            }
            else
            {
                throw new FileNotFoundException("Datei nicht gefunden", pathToFile);
            }

            return result;
        }
    }
}
