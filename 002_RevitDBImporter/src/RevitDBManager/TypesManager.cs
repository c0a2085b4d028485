using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitDBImporter.RevitModelManager;
using System.Collections.Generic;

namespace RevitDBImporter.RevitDBManager
{
    /// <summary>
    /// Lists the types of the active document that the plug-in imported.
    /// </summary>
    public class TypesManager
    {
        private UIApplication uiApp;

        public TypesManager(Autodesk.Revit.ApplicationServices.Application app, UIApplication uiApp)
        {
            this.uiApp = uiApp;
        }

        /// <summary>
        /// One Buildup per element type whose identifier parameter has a value, with the type's name and the
        /// value of its LastUpdated parameter.
        /// </summary>
        public IList<Buildup> getAllTypesImportedByPlugin()
        {
            IList<Buildup> buildups = new List<Buildup>();
            FilteredElementCollector collector = new FilteredElementCollector(this.uiApp.ActiveUIDocument.Document).WhereElementIsElementType();

            foreach (Element type in collector)
            {
                Parameter typeIdentifier = type.LookupParameter(ModelElementsManager.IdentifierParameterName);

                if (typeIdentifier != null && typeIdentifier.HasValue)
                {
                    Parameter lastUpdated = type.LookupParameter("LastUpdated");
                    buildups.Add(new Buildup(type.Name, null, new List<Layer>(), new List<Property>()) { LastUpdated = lastUpdated?.AsString() });
                }
            }

            return buildups;
        }
    }
}
