// Stand-in for Revit's application and user interface API (RevitAPI.dll, RevitAPIUI.dll): Revit, a CAD system,
// is not to be had here. Members marked "Stand-in only" exist for the host example and the tests.
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        private readonly Dictionary<string, DefinitionFile> definitionFiles = new Dictionary<string, DefinitionFile>();

        public string SharedParametersFilename { get; set; }
        public Creation.Application Create { get; } = new Creation.Application();

        /// <summary>
        /// Null unless the shared parameter file exists; its definitions are kept in memory.
        /// </summary>
        public DefinitionFile OpenSharedParameterFile()
        {
            if (!File.Exists(this.SharedParametersFilename))
                return null;

            string path = Path.GetFullPath(this.SharedParametersFilename);

            if (!this.definitionFiles.ContainsKey(path))
                this.definitionFiles[path] = new DefinitionFile();

            return this.definitionFiles[path];
        }
    }
}

namespace Autodesk.Revit.Creation
{
    public class Application
    {
        public CategorySet NewCategorySet() => new CategorySet();

        public TypeBinding NewTypeBinding(CategorySet categorySet) => new TypeBinding(categorySet);
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode
    {
        Manual = 1
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode)
        {
            this.Mode = mode;
        }

        public TransactionMode Mode { get; }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        private ICollection<ElementId> elementIds = new List<ElementId>();

        public ICollection<ElementId> GetElementIds() => new List<ElementId>(this.elementIds);

        public void SetElementIds(ICollection<ElementId> elementIds)
        {
            this.elementIds = new List<ElementId>(elementIds);
        }
    }
}

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Failed = -1,
        Succeeded = 0,
        Cancelled = 1
    }

    public enum TaskDialogResult
    {
        Ok = 1
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public class ExternalCommandData
    {
        /// <summary>
        /// Stand-in only: the host hands a command its application.
        /// </summary>
        public ExternalCommandData(UIApplication application)
        {
            this.Application = application;
        }

        public UIApplication Application { get; }
    }

    public class UIApplication
    {
        public UIApplication(ApplicationServices.Application application)
        {
            this.Application = application;
        }

        public ApplicationServices.Application Application { get; }
        public UIDocument ActiveUIDocument { get; private set; }

        /// <summary>
        /// Stand-in only: opens a new project document of the template and makes it the active one.
        /// </summary>
        public UIDocument OpenNewProject() => this.ActiveUIDocument = new UIDocument(this, new Document(this.Application));
    }

    public class UIDocument
    {
        internal UIDocument(UIApplication application, Document document)
        {
            this.Application = application;
            this.Document = document;
        }

        public UIApplication Application { get; }
        public Document Document { get; }
        public Selection.Selection Selection { get; } = new Selection.Selection();
    }

    public static class TaskDialog
    {
        /// <summary>
        /// Writes the dialog to standard output instead of showing it.
        /// </summary>
        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            Console.WriteLine(title + ": " + mainInstruction);
            return TaskDialogResult.Ok;
        }
    }
}
