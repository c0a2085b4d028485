/*
 * Shared base for the importers that turn a Buildup into a Revit host type; subclasses pass only
 * their category and type class and may override how a type is found. Import works inside one
 * transaction: it gets or duplicates a type named after the buildup, finds or creates a material
 * per layer, builds and validates a compound structure, then writes shared and built-in
 * parameters. Any exception there is shown, logged and rolled back. Update follows the same order
 * on a given type, but updates materials instead of creating them and decides between commit and
 * rollback through ImportHasError.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitDBImporter.Logger;
using RevitDBImporter.RevitDBManager;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;

namespace RevitDBImporter
{
    public abstract class BIMImporter : IBIMImporter
    {
        /// <summary>
        /// The class of types this importer handles, such as WallType for walls. Collectors filter
        /// on it, and template matching compares it exactly.
        /// </summary>
        private Type elementType = null;
        /// <summary>
        /// Restricts template types in getExistingElementTypeObject and is passed on when new
        /// shared parameters are created.
        /// </summary>
        private BuiltInCategory elementCategory;
        private Buildup buildupToImport;

        /// <summary>
        /// A new manager replaces this one on every CreateNewCompoundStructure call.
        /// </summary>
        private CompoundStructureManager compoundStructureManager;

        /// <summary>
        /// Taken from the active UI document in the constructor, so the importer keeps working on
        /// the document that was active when it was created.
        /// </summary>
        private Document revitProject;
        private Autodesk.Revit.ApplicationServices.Application app;
        private UIApplication uiApp;

        /// <summary>
        /// Maps a placed model element to its type. Only Update uses it. By default the type comes through
        /// the element's type id.
        /// </summary>
        protected virtual HostObjAttributes getElementType(Element element)
        {
            return this.revitProject.GetElement(element.GetTypeId()) as HostObjAttributes;
        }

        private bool importHasError = false;

        public BIMImporter(ExternalCommandData commandData, BuiltInCategory elementCategory, Type elementTypeToBeImported, Buildup buildupToImport)
        {
            this.elementType = elementTypeToBeImported;
            this.elementCategory = elementCategory;
            this.buildupToImport = buildupToImport;

            this.uiApp = commandData.Application;
            this.app = this.uiApp.Application;
            this.revitProject = this.uiApp.ActiveUIDocument.Document;
        }

        /// <summary>
        /// Every step between Start and Commit is inside the try, so a failure in duplication,
        /// materials, structure validation or parameters rolls back all of them together. If Start
        /// does not return Started, nothing happens and no message appears.
        /// </summary>
        public virtual void Import()
        {
            // Buildup.Dispose is empty, so leaving this block releases nothing.
            using (Buildup buildupToImport = this.buildupToImport)
            {
                using (Transaction transaction = new Transaction(this.revitProject))
                {
                    if (transaction.Start("Create New Buildup") == TransactionStatus.Started)
                    {
                        HostObjAttributes newElementType = null;

                        try
                        {
                            // Must come first, because the type returned here receives the
                            // structure and parameters below. If a type with the buildup's name
                            // already exists, it is reused instead of duplicated.
                            newElementType = this.CreateNewElementTypeObjectFromExistingOne();
                            // Materials for every layer are made available before the compound
                            // structure for those layers is built.
                            this.CreateMaterials(this.revitProject, buildupToImport.Layers);
                            CompoundStructure compoundStructure = this.CreateNewCompoundStructure(newElementType);

                            // An invalid structure throws inside CreateNewCompoundStructure and
                            // lands in the catch, so only a validated structure reaches this
                            // point.
                            if (compoundStructure != null)
                                newElementType.SetCompoundStructure(compoundStructure);

                            this.ImportDynamicParameters(newElementType, this.elementCategory);

                            // The success message appears only on a Committed status; any other
                            // commit result ends silently.
                            if (transaction.Commit() == TransactionStatus.Committed)
                            {
                                MessageBox.Show("Systemvariante " + buildupToImport.Name + " wurde erfolgreich importiert!");
                            }
                        }
                        catch (Exception e)
                        {
                            TaskDialog.Show("Import Error", e.Message);
                            // The log entry is keyed by the buildup's name and records the message
                            // and the stack trace.
                            ErrorLogger.WriteErrorLogFile(this.buildupToImport.Name, e.Message, e.StackTrace);
                            transaction.RollBack();
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike Import, this method has no try/catch, so exceptions from materials, structure
        /// validation or parameters propagate to the caller. The transaction commits only while
        /// ImportHasError is false; otherwise every change, including the updated materials, is
        /// rolled back.
        /// </summary>
        public virtual void Update(Element elementToUpdate)
        {
            using (Buildup buildupToImport = this.buildupToImport)
            {
                using (Transaction transaction = new Transaction(this.revitProject))
                {
                    if (transaction.Start("Update Buildup") == TransactionStatus.Started)
                    {
                        // Materials are updated before the type is resolved, so their new
                        // properties are in place when the layers are set on it.
                        this.UpdateMaterials(this.revitProject, buildupToImport.Layers);

                        // A type (as BIMFile hands it) is updated itself. Otherwise the element must be an
                        // instance of the subclass's class (Wall, Floor, RoofBase); anything else fails in
                        // the cast there.
                        HostObjAttributes newElementType = elementToUpdate as HostObjAttributes ?? this.getElementType(elementToUpdate);
                        // Clears the type's values for all project-bound parameters, so values the
                        // new buildup leaves out do not survive. ImportDynamicParameters clears
                        // them again after it adds any new shared parameters.
                        this.UnsetParameters(newElementType);

                        CompoundStructure compoundStructure = this.CreateNewCompoundStructure(newElementType);

                        if (compoundStructure != null)
                            newElementType.SetCompoundStructure(compoundStructure);

                        this.ImportDynamicParameters(newElementType, this.elementCategory);

                        if (this.ImportHasError)
                        {
                            transaction.RollBack();
                            MessageBox.Show("Buildup " + buildupToImport.Name + "update failed!");
                            
                        }
                        else
                        {
                            if (transaction.Commit() == TransactionStatus.Committed)
                            {
                                MessageBox.Show("Buildup " + buildupToImport.Name + " successfully updated!");
                            }
                        } 
                      
                    }
                }
            }
        }

        public string getNameOfTheElementToBeImported()
        {
            return this.buildupToImport.Name;
        }

        /// <summary>
        /// Matches the name exactly and case-sensitively against every type of this importer's
        /// class, whatever its category.
        /// </summary>
        protected virtual bool typeExists(string name)
        {
            FilteredElementCollector collector = new FilteredElementCollector(revitProject);

            collector.OfClass(this.ElementType);

            List<Element> elements = collector.ToList<Element>();

            foreach (Element el in elements)
            {
                if (el.Name == name)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Finds a template to duplicate: the first type whose class is exactly ElementType, which
        /// has a compound structure and belongs to this importer's category. Returns null when none
        /// qualifies.
        /// </summary>
        protected virtual HostObjAttributes getExistingElementTypeObject(Document revitProject)
        {
            FilteredElementCollector collector = new FilteredElementCollector(revitProject);

            collector.OfClass(this.ElementType);

            List<Element> elements = collector.ToList<Element>();
            HostObjAttributes exitingElementType = null;
            // The built-in category enum is wrapped in an ElementId so it can be compared with
            // each type's Category.Id.
            ElementId elementCategory = new ElementId(this.elementCategory);

            foreach (Element el in elements)
            {
                if (el.GetType() == this.ElementType && (el as HostObjAttributes).GetCompoundStructure() != null && el.Category.Id == elementCategory)
                {
                    exitingElementType = el as HostObjAttributes;

                    if (exitingElementType != null)
                    {
                        break;
                    }
                }
            }

            return exitingElementType;
        }

        /// <summary>
        /// Searches only types of this importer's class, as typeExists does, so a same-named type of
        /// another category is left alone.
        /// </summary>
        protected virtual HostObjAttributes getExistingElementTypeByName(string name)
        {
            FilteredElementCollector collector = new FilteredElementCollector(revitProject);

            collector.OfClass(this.ElementType);

            List<Element> elements = collector.ToList<Element>();

            foreach (Element el in elements)
            {
                if (el.Name == name)
                    return el as HostObjAttributes;
            }

            return null;
        }

        /// <summary>
        /// Keeps one type per buildup name. The first import duplicates a template under that name,
        /// and later imports with the same name return the existing type, whose structure and
        /// parameters are then overwritten. A null template makes Duplicate throw, and Import's
        /// catch reports that.
        /// </summary>
        protected virtual HostObjAttributes CreateNewElementTypeObjectFromExistingOne()
        {
            if (!this.typeExists(this.buildupToImport.Name))
            {
                HostObjAttributes existingElementType = this.getExistingElementTypeObject(this.revitProject);

                return existingElementType.Duplicate(this.buildupToImport.Name) as HostObjAttributes;
            }
            else
            {
                return this.getExistingElementTypeByName(this.buildupToImport.Name);
            }
        }

        /// <summary>
        /// Calls MaterialsManager.FindOrCreate once per layer, in list order.
        /// </summary>
        protected virtual void CreateMaterials(Document doc, IList<Layer> layers)
        {
            foreach (Layer layer in layers)
            {
                MaterialsManager.FindOrCreate(doc, layer);
            }
        }

        /// <summary>
        /// The update path calls UpdateOrCreate with each layer's name and properties, where Import
        /// calls FindOrCreate.
        /// </summary>
        protected virtual void UpdateMaterials(Document doc, IList<Layer> layers)
        {
            foreach (Layer layer in layers)
            {
                MaterialsManager.UpdateOrCreate(doc, layer.Name, layer.Properties);
            }
        }

        /// <summary>
        /// Starts from the type's current structure, taken from the structure manager, replaces its
        /// layers with the buildup's layers and checks the result with CompoundStructure.IsValid.
        /// On failure it throws one Exception whose message lists each CompoundStructureError on
        /// its own line, so callers never receive an invalid structure.
        /// </summary>
        protected virtual CompoundStructure CreateNewCompoundStructure(HostObjAttributes newElementType)
        {
            this.compoundStructureManager = new CompoundStructureManager(this.revitProject);

            CompoundStructure compoundStructure = this.compoundStructureManager.GetCompoundStructure(newElementType);

            this.compoundStructureManager.SetLayers(compoundStructure, this.buildupToImport.Layers);

            // These empty dictionaries are replaced by the out arguments of IsValid.
            IDictionary<int, CompoundStructureError> ccError = new Dictionary<int, CompoundStructureError>();
            IDictionary<int, int> ccInt = new Dictionary<int, int>();

            if (compoundStructure.IsValid(this.revitProject, out ccError, out ccInt))
            {
                return compoundStructure;
            }
            else
            {
                string errors = "";

                foreach (var er in ccError)
                {
                    errors += er.Value.ToString() + "\n";
                }

                throw new Exception(errors);
            }
        }

        /// <summary>
        /// Creates shared parameters for the buildup's own properties and its per-layer properties,
        /// clears all bound values on the type, then sets each property. A property whose Type
        /// names a BuiltInParameter member writes to that built-in parameter; any other property is
        /// looked up by its Name. Layer properties write to the same type, so a later property that
        /// hits the same parameter overwrites an earlier one. Properties with no matching parameter
        /// are skipped.
        /// </summary>
        protected virtual void ImportDynamicParameters(HostObjAttributes elementType, BuiltInCategory category)
        {
            SharedParameterManager spm = new SharedParameterManager(this.app, this.uiApp, elementType);

            spm.CreateNewSharedParameters(this.buildupToImport.Properties, category);
            spm.CreateNewSharedParameters(this.buildupToImport.Layers, category);

            // Runs after the shared parameters exist, so newly bound parameters are reset too.
            this.UnsetParameters(elementType);

            Parameter parameter;

            foreach (Property prop in this.buildupToImport.Properties)
            {
                if (ParameterNameToBuiltInParameterParser.BuiltinParameterExists(prop.Type))
                {
                    BuiltInParameter builtInParameter = ParameterNameToBuiltInParameterParser.Parse(prop.Type);
                    parameter = elementType.get_Parameter(builtInParameter);
                }
                else
                {
                    parameter = elementType.LookupParameter(prop.Name);
                }

                // A null Value is stored back on the Property as an empty string, so this step
                // changes the buildup object.
                if (prop.Value == null)
                {
                    prop.Value = "";
                }

                if (parameter != null)
                {
                    parameter.Set(prop.Value);
                }
            }

            parameter = null;

            foreach (Layer layer in this.buildupToImport.Layers)
            {
                foreach (Property prop in layer.Properties)
                {
                    if (ParameterNameToBuiltInParameterParser.BuiltinParameterExists(prop.Type))
                    {
                        BuiltInParameter builtInParameter = ParameterNameToBuiltInParameterParser.Parse(prop.Type);
                        parameter = elementType.get_Parameter(builtInParameter);
                    }
                    else
                    {
                        parameter = elementType.LookupParameter(prop.Name);

                    }

                    if (prop.Value == null)
                    {
                        prop.Value = "";
                    }

                    if (parameter != null)
                    {
                        parameter.Set(prop.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Walks every parameter definition bound in the project. When the type has a parameter of
        /// the same name that is writable, it sets that parameter to an empty string. Each binding
        /// key is cast to InternalDefinition before its name is read.
        /// </summary>
        protected virtual void UnsetParameters(HostObjAttributes typeAsHostObjAttributes)
        {
            var bindingMap = this.revitProject.ParameterBindings;
            DefinitionBindingMapIterator iterator = bindingMap.ForwardIterator();
            iterator.Reset();

            while (iterator.MoveNext())
            {
                InternalDefinition pdef = iterator.Key as InternalDefinition;
                Parameter parameter = typeAsHostObjAttributes.LookupParameter(pdef.Name);

                if (parameter != null && !parameter.IsReadOnly)
                    parameter.Set("");
            }
        }

        /// <summary>
        /// Update reads this to choose between rollback and commit.
        /// </summary>
        protected bool ImportHasError { get; set; }
        /// <summary>
        /// Read-only access for subclasses to the values fixed in the constructor.
        /// </summary>
        protected Type ElementType => this.elementType;
        protected Document RevitProject => this.revitProject;
        protected Autodesk.Revit.ApplicationServices.Application App => this.app;
        protected UIApplication UIApp => this.uiApp;
    }
}
