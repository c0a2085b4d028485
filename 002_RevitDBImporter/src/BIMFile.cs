/*
 * Wraps one buildup file on disk. The constructor reads and deserializes the JSON at once. Import
 * and Update hand the parsed Buildup to BIMImporterManager, which picks the importer from the
 * buildup's RevitRFA and BuildupType. Import deletes the file once the importer returns, while
 * Update leaves it in place.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using RevitDBImporter.RevitDBManager;
using System.IO;

namespace RevitDBImporter
{
    public class BIMFile
    {
        private string filePath;
        private string content = string.Empty;
        private Buildup buildupToImport;

        private IBIMImporter importer;

        /// <summary>
        /// A missing path throws FileNotFoundException from GetFileContents, so no BIMFile exists
        /// without a readable file.
        /// </summary>
        public BIMFile(string path)
        {
            this.filePath = path;
            this.content = this.GetFileContents();
            this.buildupToImport = JsonConvert.DeserializeObject<Buildup>(this.content);
        }

        public void Import(ExternalCommandData commandData)
        {
            this.importer = new BIMImporterManager(commandData, this.buildupToImport).GetImporter();
            this.importer.Import();
            // Reached only when Import returns without throwing. The base BIMImporter.Import
            // catches errors inside its transaction, so a rolled-back import still deletes the
            // file.
            this.DeleteBIMFile();
        }

        public void Update(ExternalCommandData commandData, HostObjAttributes typeAsHostObjAttributes)
        {
            this.importer = new BIMImporterManager(commandData, this.buildupToImport).GetImporter();
            this.importer.Update(typeAsHostObjAttributes);
        }

        public string GetFileContents()
        {
            var result = "";

            if (File.Exists(this.filePath))
            {
                result = File.ReadAllText(this.filePath);
            }
            else
            {
                throw new FileNotFoundException("File not found", this.filePath);
            }

            return result;
        }

        private void DeleteBIMFile()
        {
            File.Delete(this.filePath);
        }
    }
}
