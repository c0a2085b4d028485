using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace RevitDBImporter.RevitDBManager
{
    /// <summary>
    /// Reads a type's compound structure and puts a buildup's layers into it.
    /// </summary>
    public class CompoundStructureManager
    {
        private Document revitProject;

        public CompoundStructureManager(Document revitProject)
        {
            this.revitProject = revitProject;
        }

        public CompoundStructure GetCompoundStructure(HostObjAttributes elementType)
        {
            return elementType.GetCompoundStructure();
        }

        /// <summary>
        /// One structure layer per buildup layer: its thickness in millimetres, the material named after it,
        /// and its Type read as a MaterialFunctionAssignment (Structure when it names none).
        /// </summary>
        public void SetLayers(CompoundStructure compoundStructure, IList<Layer> layers)
        {
            IList<CompoundStructureLayer> structureLayers = new List<CompoundStructureLayer>();

            foreach (Layer layer in layers)
            {
                MaterialFunctionAssignment function;

                if (!Enum.TryParse(layer.Type, out function))
                {
                    function = MaterialFunctionAssignment.Structure;
                }

                double width = UnitUtils.ConvertToInternalUnits(layer.Thickness, UnitTypeId.Millimeters);
                ElementId materialId = MaterialsManager.FindOrCreate(this.revitProject, layer).Id;

                structureLayers.Add(new CompoundStructureLayer(width, function, materialId));
            }

            compoundStructure.SetLayers(structureLayers);
        }
    }
}
