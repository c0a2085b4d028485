/*
 * Imports buildups as ceiling types. It sets up the shared BIMImporter with the ceilings category
 * and the CeilingType class, and it replaces the base search for a template type to duplicate.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitDBImporter.Logger;
using RevitDBImporter.RevitDBManager;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace RevitDBImporter
{
    public class BIMCeilingImporter : BIMImporter
    {
        public BIMCeilingImporter(ExternalCommandData commandData, Buildup buildupToImport) : base(commandData, BuiltInCategory.OST_Ceilings, typeof(CeilingType), buildupToImport)
        {
        }

        /// <summary>
        /// Returns the first CeilingType, matched by exact class, that has a compound structure.
        /// CreateNewElementTypeObjectFromExistingOne duplicates it as the template. Unlike the base
        /// version, it does not check the category, and it returns null when no type qualifies.
        /// </summary>
        protected override HostObjAttributes getExistingElementTypeObject(Document revitProject)
        {
            FilteredElementCollector collector = new FilteredElementCollector(revitProject);

            collector.OfClass(this.ElementType);

            List<Element> elements = collector.ToList<Element>();
            HostObjAttributes exitingElementType = null;

            foreach (Element el in elements)
            {
                if (el.GetType() == this.ElementType && (el as HostObjAttributes).GetCompoundStructure() != null)
                {
                    exitingElementType = el as HostObjAttributes;
                    break;
                }
            }

            return exitingElementType;
        }
    }
}
