/*
 * Imports buildups as roof types. When updating from a placed roof, the type comes from
 * RoofBase.RoofType, so an element that is not a roof fails on the null cast.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitDBImporter.RevitDBManager;

namespace RevitDBImporter
{
    public class BIMRoofImporter : BIMImporter
    {
        public BIMRoofImporter(ExternalCommandData commandData, Buildup buildupToImport) : base(commandData, BuiltInCategory.OST_Roofs, typeof(RoofType), buildupToImport)
        {

        }

        protected override HostObjAttributes getElementType(Element element)
        {
            return (element as RoofBase).RoofType;
        }
    }
}
