using Autodesk.Revit.DB;

namespace RevitDBImporter
{
    /// <summary>
    /// Creates a Revit type from a Buildup, or updates the type of a placed element from it.
    /// </summary>
    public interface IBIMImporter
    {
        void Import();

        void Update(Element elementToUpdate);
    }
}
