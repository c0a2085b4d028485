using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

// The tests share the variable userprofile and the message boxes' thread: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BIMPlugin.Tests
{
    /// <summary>
    /// Sets up what Revit and the user would: a new project of the Revit stand-in, and a per-user folder.
    /// </summary>
    internal static class TestModel
    {
        /// <summary>
        /// A new project document, with the variable userprofile pointed at a new empty folder.
        /// </summary>
        public static ExternalCommandData NewProject()
        {
            string userProfile = Path.Combine(Path.GetTempPath(), "bimplugin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(userProfile);
            Environment.SetEnvironmentVariable("userprofile", userProfile);

            UIApplication uiApp = new UIApplication(new Autodesk.Revit.ApplicationServices.Application());
            uiApp.OpenNewProject();
            return new ExternalCommandData(uiApp);
        }

        /// <summary>
        /// The folder that CustomRequestHandler saves buildups to.
        /// </summary>
        public static string Downloads => Path.Combine(Environment.GetEnvironmentVariable("userprofile"), "Documents", "SoldaroTelviria", "Downloads");

        public static string PerUserFolder => Path.GetDirectoryName(Downloads);

        /// <summary>
        /// Closes each message box shortly after it opens, as the user would; dispose it after the calls.
        /// </summary>
        public static Timer DismissMessageBoxes()
        {
            Timer timer = new Timer { Interval = 300 };
            timer.Tick += (sender, args) => Application.OpenForms.Cast<Form>().ToList().ForEach(form => form.Close());
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Writes a buildup JSON file into the downloads folder and gives its path.
        /// </summary>
        public static string SaveBuildup(string fileName, string json)
        {
            Directory.CreateDirectory(Downloads);
            string path = Path.Combine(Downloads, fileName);
            File.WriteAllText(path, json);
            return path;
        }

        public static T Type<T>(ExternalCommandData commandData, string name) where T : Element
        {
            return new FilteredElementCollector(commandData.Application.ActiveUIDocument.Document).OfClass(typeof(T)).Cast<T>().SingleOrDefault(t => t.Name == name);
        }

        /// <summary>
        /// Each layer as material / thickness in mm / function.
        /// </summary>
        public static string[] Layers(HostObjAttributes type)
        {
            return type.GetCompoundStructure().GetLayers().Select(l => type.Document.GetElement(l.MaterialId).Name + " / " + Math.Round(UnitUtils.ConvertFromInternalUnits(l.Width, UnitTypeId.Millimeters), 3) + " / " + l.Function).ToArray();
        }
    }
}
