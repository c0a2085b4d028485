namespace RevitDBImporter.Importer
{
    /// <summary>
    /// Held by BIMImporterManager; no member of it is used yet.
    /// </summary>
    public class MyWebRequest
    {
    }
}
