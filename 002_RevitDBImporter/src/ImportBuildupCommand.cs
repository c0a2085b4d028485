using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.IO;

namespace RevitDBImporter
{
    /// <summary>
    /// Imports every buildup that the plug-in's browser saved to its downloads folder.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ImportBuildupCommand : IExternalCommand
    {
        /// <summary>
        /// BIMImporterManager reads and deletes each file; a buildup whose type has no importer is not
        /// imported.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            string downloadsPath = Path.Combine(Environment.ExpandEnvironmentVariables("%userprofile%"), "Documents") + "/SoldaroTelviria/Downloads/";
            Directory.CreateDirectory(downloadsPath);

            foreach (string pathToFile in Directory.GetFiles(downloadsPath, "*.json"))
            {
                IBIMImporter importer = new BIMImporterManager(commandData, pathToFile).GetImporter();

                if (importer != null)
                {
                    importer.Import();
                }
            }

            return Result.Succeeded;
        }
    }
}
