using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.IO;

namespace RevitDBImporter.RevitDBManager
{
    /// <summary>
    /// Makes the text shared parameters that a buildup's properties need and binds them to a category as
    /// type parameters.
    /// </summary>
    public class SharedParameterManager
    {
        private const string DefaultGroupName = "Soldaro-Telviria";

        private Autodesk.Revit.ApplicationServices.Application app;
        private Document revitProject;
        private HostObjAttributes elementType;

        public SharedParameterManager(Autodesk.Revit.ApplicationServices.Application app, UIApplication uiApp, HostObjAttributes elementType)
        {
            this.app = app;
            this.revitProject = uiApp.ActiveUIDocument.Document;
            this.elementType = elementType;
        }

        /// <summary>
        /// Properties that go to a BuiltInParameter, or that the type already has, are skipped.
        /// </summary>
        public void CreateNewSharedParameters(IList<Property> properties, BuiltInCategory category)
        {
            foreach (Property prop in properties)
            {
                if (ParameterNameToBuiltInParameterParser.BuiltinParameterExists(prop.Type) || this.elementType.LookupParameter(prop.Name) != null)
                    continue;

                DefinitionGroups groups = this.OpenSharedParameterFile().Groups;
                string groupName = prop.Group ?? DefaultGroupName;
                DefinitionGroup group = groups.get_Item(groupName) ?? groups.Create(groupName);
                Definition definition = group.Definitions.get_Item(prop.Name) ?? group.Definitions.Create(new ExternalDefinitionCreationOptions(prop.Name, SpecTypeId.String.Text));
                Category revitCategory = this.revitProject.Settings.Categories.get_Item(category);
                ElementBinding binding = this.revitProject.ParameterBindings.get_Item(definition) as ElementBinding;

                if (binding == null)
                {
                    CategorySet categories = this.app.Create.NewCategorySet();
                    categories.Insert(revitCategory);
                    this.revitProject.ParameterBindings.Insert(definition, this.app.Create.NewTypeBinding(categories));
                }
                else
                {
                    // Bound to another category before: the binding gains this one.
                    binding.Categories.Insert(revitCategory);
                    this.revitProject.ParameterBindings.ReInsert(definition, binding);
                }
            }
        }

        public void CreateNewSharedParameters(IList<Layer> layers, BuiltInCategory category)
        {
            foreach (Layer layer in layers)
            {
                this.CreateNewSharedParameters(layer.Properties, category);
            }
        }

        /// <summary>
        /// When the application has no shared parameter file, an empty one is made in the plug-in's per-user
        /// folder.
        /// </summary>
        private DefinitionFile OpenSharedParameterFile()
        {
            if (string.IsNullOrEmpty(this.app.SharedParametersFilename))
            {
                string folder = Path.Combine(Environment.ExpandEnvironmentVariables("%userprofile%"), "Documents") + "/SoldaroTelviria/";
                Directory.CreateDirectory(folder);
                File.AppendAllText(folder + "SharedParameters.txt", "");
                this.app.SharedParametersFilename = folder + "SharedParameters.txt";
            }

            return this.app.OpenSharedParameterFile();
        }
    }
}
