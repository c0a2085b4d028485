// Host example: plays Revit's part for the add-ins and nothing more. It reads the .addin manifests named on its
// command line, opens a new project document of the Revit API stand-in and reads lines from standard input:
// a command's Text runs that command, "place <type name> <area in m²>" places an instance of a type and
// selects it, "list" prints the model. End of input ends it.
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace RevitHost
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // A command's Text gives its assembly's path (relative to its manifest) and its class name.
            Dictionary<string, string[]> commands = new Dictionary<string, string[]>();

            foreach (string manifest in args)
            {
                foreach (XElement addIn in XDocument.Load(manifest).Root.Elements("AddIn").Where(a => (string)a.Attribute("Type") == "Command"))
                {
                    string assembly = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(manifest)), (string)addIn.Element("Assembly"));
                    commands[(string)addIn.Element("Text")] = new[] { assembly, (string)addIn.Element("FullClassName") };
                }
            }

            UIApplication uiApp = new UIApplication(new Autodesk.Revit.ApplicationServices.Application());
            UIDocument uiDoc = uiApp.OpenNewProject();
            Console.WriteLine("Commands: " + string.Join(", ", commands.Keys.Concat(new[] { "place <type name> <area in m²>", "list" })));
            string line;

            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                string[] command;
                int lastSpace = line.LastIndexOf(' ');

                if (commands.TryGetValue(line, out command))
                {
                    IExternalCommand externalCommand = (IExternalCommand)Assembly.LoadFrom(command[0]).CreateInstance(command[1]);
                    string message = "";
                    Result result = externalCommand.Execute(new ExternalCommandData(uiApp), ref message, new ElementSet());
                    Console.WriteLine(line + ": " + result + " " + message);
                }
                else if (line.StartsWith("place ") && lastSpace > 6)
                {
                    string typeName = line.Substring(6, lastSpace - 6);
                    HostObjAttributes type = new FilteredElementCollector(uiDoc.Document).OfClass(typeof(HostObjAttributes)).FirstOrDefault(t => t.Name == typeName) as HostObjAttributes;

                    if (type == null)
                    {
                        Console.WriteLine("No type named " + typeName);
                        continue;
                    }

                    Element instance = uiDoc.Document.PlaceInstance(type, double.Parse(line.Substring(lastSpace + 1), CultureInfo.InvariantCulture));
                    uiDoc.Selection.SetElementIds(new List<ElementId> { instance.Id });
                    Console.WriteLine("Placed and selected " + instance.GetType().Name + " " + instance.Id);
                }
                else if (line == "list")
                {
                    List(uiDoc.Document);
                }
            }
        }

        /// <summary>
        /// Prints each host type with its layers and parameter values, the materials, the families and the placed
        /// elements.
        /// </summary>
        private static void List(Document document)
        {
            foreach (Type kind in new[] { typeof(HostObjAttributes), typeof(Material), typeof(Family), typeof(HostObject) })
            {
                foreach (Element element in new FilteredElementCollector(document).OfClass(kind))
                {
                    Console.WriteLine(element.GetType().Name + " " + element.Id + ": " + element.Name);
                    CompoundStructure structure = (element as HostObjAttributes)?.GetCompoundStructure();

                    foreach (CompoundStructureLayer layer in structure?.GetLayers() ?? new CompoundStructureLayer[0])
                    {
                        double thickness = UnitUtils.ConvertFromInternalUnits(layer.Width, UnitTypeId.Millimeters);
                        Console.WriteLine("    layer: " + document.GetElement(layer.MaterialId)?.Name + " / " + thickness.ToString("0.##", CultureInfo.InvariantCulture) + " mm / " + layer.Function);
                    }

                    foreach (Parameter parameter in element.Parameters)
                    {
                        // Only computed values, here the area, are read-only.
                        string value = parameter.IsReadOnly ? UnitUtils.ConvertFromInternalUnits(parameter.AsDouble(), parameter.GetUnitTypeId()).ToString("0.##", CultureInfo.InvariantCulture) + " m²" : parameter.AsString();
                        Console.WriteLine("    " + parameter.Definition.Name + " = " + value);
                    }
                }
            }
        }
    }
}
