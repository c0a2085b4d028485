/*
 * Imports "wall" buildups as wall types. When updating from a placed wall, the type comes from
 * Wall.WallType, so an element that is not a Wall fails on the null cast.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitDBImporter.RevitDBManager;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace RevitDBImporter
{
    public class BIMWallImporter : BIMImporter
    {
        public BIMWallImporter(ExternalCommandData commandData, Buildup buildupToImport) : base(commandData, BuiltInCategory.OST_Walls, typeof(WallType), buildupToImport)
        {
        }

        protected override HostObjAttributes getElementType(Element element)
        {
            return (element as Wall).WallType;
        }
    }
}
