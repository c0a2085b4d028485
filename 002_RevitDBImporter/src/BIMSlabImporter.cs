/*
 * Imports "floor" buildups as floor types. When updating from a placed floor, the type comes from
 * Floor.FloorType, so an element that is not a floor fails on the null cast.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitDBImporter.RevitDBManager;

namespace RevitDBImporter
{
    public class BIMSlabImporter : BIMImporter
    {
        public BIMSlabImporter(ExternalCommandData commandData, Buildup buildupToImport) : base(commandData, BuiltInCategory.OST_Floors, typeof(FloorType), buildupToImport)
        {
        }

        protected override HostObjAttributes getElementType(Element element)
        {
            return (element as Floor).FloorType;
        }
    }
}
