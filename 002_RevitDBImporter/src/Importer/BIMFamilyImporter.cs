using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitDBImporter.Logger;
using RevitDBImporter.RevitDBManager;
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace RevitDBImporter.Importer
{
    /// <summary>
    /// Importer for a buildup that comes as a Revit family: it downloads the .rfa file that RevitRFA names
    /// and loads it into the project.
    /// </summary>
    public class BIMFamilyImporter : IBIMImporter
    {
        private Buildup buildupToImport;
        private Document revitProject;

        public BIMFamilyImporter(ExternalCommandData commandData, Buildup buildupToImport)
        {
            this.buildupToImport = buildupToImport;
            this.revitProject = commandData.Application.ActiveUIDocument.Document;
        }

        /// <summary>
        /// As in BIMImporter.Import, everything runs in one transaction, and any exception is shown, logged
        /// and rolled back.
        /// </summary>
        public void Import()
        {
            using (Transaction transaction = new Transaction(this.revitProject))
            {
                if (transaction.Start("Load Family") == TransactionStatus.Started)
                {
                    try
                    {
                        this.LoadFamily();

                        if (transaction.Commit() == TransactionStatus.Committed)
                        {
                            MessageBox.Show("Systemvariante " + this.buildupToImport.Name + " wurde erfolgreich importiert!");
                        }
                    }
                    catch (Exception e)
                    {
                        TaskDialog.Show("Import Error", e.Message);
                        ErrorLogger.WriteErrorLogFile(this.buildupToImport.Name, e.Message, e.StackTrace);
                        transaction.RollBack();
                    }
                }
            }
        }

        public void Update(Element elementToUpdate)
        {
            this.Import();
        }

        /// <summary>
        /// Downloads the family (an http(s) or file address) into the temp folder under its own file name.
        /// </summary>
        private void LoadFamily()
        {
            Uri address = new Uri(this.buildupToImport.RevitRFA);
            string pathToFile = Path.Combine(Path.GetTempPath(), Path.GetFileName(address.LocalPath));

            using (WebClient client = new WebClient())
            {
                client.DownloadFile(address, pathToFile);
            }

            Family family;

            if (!this.revitProject.LoadFamily(pathToFile, out family))
            {
                throw new Exception("Familie " + Path.GetFileName(pathToFile) + " konnte nicht geladen werden.");
            }
        }
    }
}
