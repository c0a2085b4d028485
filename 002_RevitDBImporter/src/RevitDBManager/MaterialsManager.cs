using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace RevitDBImporter.RevitDBManager
{
    /// <summary>
    /// Finds or creates the materials that buildup layers name, and writes their properties.
    /// </summary>
    public static class MaterialsManager
    {
        /// <summary>
        /// An existing material is returned as it is; a new one gets the layer's properties.
        /// </summary>
        public static Material FindOrCreate(Document revitProject, Layer layer)
        {
            return MaterialsManager.Find(revitProject, layer.Name) ?? MaterialsManager.UpdateOrCreate(revitProject, layer.Name, layer.Properties);
        }

        /// <summary>
        /// Properties are written as BIMImporter writes them onto a type: to the BuiltInParameter that Type
        /// names, else by Name. Properties with no matching parameter are skipped.
        /// </summary>
        public static Material UpdateOrCreate(Document revitProject, string name, IList<Property> properties)
        {
            Material material = MaterialsManager.Find(revitProject, name) ?? revitProject.GetElement(Material.Create(revitProject, name)) as Material;

            foreach (Property prop in properties)
            {
                Parameter parameter;

                if (ParameterNameToBuiltInParameterParser.BuiltinParameterExists(prop.Type))
                    parameter = material.get_Parameter(ParameterNameToBuiltInParameterParser.Parse(prop.Type));
                else
                    parameter = material.LookupParameter(prop.Name);

                if (parameter != null)
                {
                    parameter.Set(prop.Value ?? "");
                }
            }

            return material;
        }

        private static Material Find(Document revitProject, string name)
        {
            return new FilteredElementCollector(revitProject).OfClass(typeof(Material)).FirstOrDefault(m => m.Name == name) as Material;
        }
    }
}
