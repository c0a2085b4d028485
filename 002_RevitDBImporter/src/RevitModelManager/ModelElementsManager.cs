/*
 * Finds model elements whose type carries the identifier parameter with a value, either in the
 * current selection or in the whole document, and reads an element's area. Both searches drop
 * elements with no category or with a category that has no material quantities, then test each
 * remaining element's type with CheckIfElementIsObvivel.
 */
using System.Collections.Generic;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System;
using System.Linq;

namespace RevitDBImporter.RevitModelManager
{
    public static class ModelElementsManager
    {
        /// <summary>
        /// The type parameter that holds the buildup's identifier at the supplier.
        /// </summary>
        public const string IdentifierParameterName = "Soldaro-Telviria UUID";

        /// <summary>
        /// Selected elements with no category are skipped before their type is checked.
        /// </summary>
        public static IList<Element> GetSelectedElements(ExternalCommandData commandData)
        {
            IList<Element> selectedElements = new List<Element>();

            UIApplication uiApp = commandData.Application;
            UIDocument uiDoc = uiApp.ActiveUIDocument;
            Document revitProject = uiDoc.Document;
            ICollection<ElementId> selectedElementsId = uiDoc.Selection.GetElementIds();

            foreach (ElementId elementId in selectedElementsId)
            {
                Element selectedElement = revitProject.GetElement(elementId);

                if (selectedElement.Category != null && selectedElement.Category.HasMaterialQuantities)
                {
                    if (ModelElementsManager.CheckIfElementIsObvivel(selectedElement, commandData))
                        selectedElements.Add(selectedElement);
                }
            }

            return selectedElements;
        }

        /// <summary>
        /// Collects every element that is not a type, so each call scans the whole model.
        /// </summary>
        public static IList<Element> GetAllModelElements(ExternalCommandData commandData)
        {
            UIApplication uiApp = commandData.Application;
            UIDocument uiDoc = uiApp.ActiveUIDocument;

            Document revitProject = uiDoc.Document;
            List<Element> result = new List<Element>();

            FilteredElementCollector collector = new FilteredElementCollector(revitProject).WhereElementIsNotElementType();

            List<Element> elements = collector.ToList<Element>();

            foreach (Element element in elements)
            {
                if (element.Category != null && element.Category.HasMaterialQuantities)
                {
                    if (ModelElementsManager.CheckIfElementIsObvivel(element, commandData))
                        result.Add(element);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns true only when the element's type has the identifier parameter and that
        /// parameter has a value. An element with no type resolves to a null type here; the
        /// exception that follows is caught and becomes false, as does any other exception.
        /// </summary>
        public static bool CheckIfElementIsObvivel(Element element, ExternalCommandData commandData)
        {
            UIApplication uiApp = commandData.Application;
            UIDocument uiDoc = uiApp.ActiveUIDocument;
            Document revitProject = uiDoc.Document;

            ElementType type = revitProject.GetElement(element.GetTypeId()) as ElementType;

            try
            {
                Parameter typeIdentifier = type.LookupParameter(ModelElementsManager.IdentifierParameterName);

                if (typeIdentifier != null && typeIdentifier.HasValue)
                {
                    return true;
                }
                else
                    return false;
            }
            catch (Exception e)
            {
                return false;
            }
            
        }
        /// <summary>
        /// Reads the computed host area in Revit's internal unit, square feet, and converts it to
        /// the parameter's display unit. For example, 107.64 square feet becomes about 10 when the
        /// display unit is square metres. An element without HOST_AREA_COMPUTED yields a null
        /// parameter and throws.
        /// </summary>
        public static double GetElementArea(Element element, ExternalCommandData commandData)
        {
            Parameter areaParameter = element.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED);
            ForgeTypeId areaUnit = areaParameter.GetUnitTypeId();
            double area = areaParameter.AsDouble();
            area = UnitUtils.ConvertFromInternalUnits(area, areaUnit);
            return area;
        }
    }
}
