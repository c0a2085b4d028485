using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitDBImporter;
using RevitDBImporter.Importer;
using RevitDBImporter.RevitDBManager;
using RevitDBImporter.RevitModelManager;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace BIMPlugin.Tests
{
    public class ImporterTests
    {
        /// <summary>
        /// The three layers cover different cases: Kalkputz and Mineralwolle carry explicit layer
        /// functions, while Beton has none and is expected to come out as Structure. A property
        /// whose type names a BuiltInParameter member is expected on that built-in parameter. The
        /// rest are expected as parameters looked up by name, with values kept as the strings
        /// given, such as the comma in 0,24.
        /// </summary>
        public const string WallBuildup = @"{ 'name': 'AW 01', 'type': 'wall',
            'properties': [
                { 'name': 'Soldaro-Telviria UUID', 'value': 'aw-01' },
                { 'name': 'LastUpdated', 'value': '2026-11-30' },
                { 'name': 'Beschreibung', 'value': 'Außenwand', 'type': 'ALL_MODEL_DESCRIPTION' },
                { 'name': 'U-Wert', 'value': '0,24', 'group': 'Bauphysik' } ],
            'layers': [
                { 'name': 'Kalkputz', 'thickness': 15, 'type': 'Finish1', 'properties': [] },
                { 'name': 'Mineralwolle', 'thickness': 160, 'type': 'Insulation', 'properties': [ { 'name': 'Lambda', 'value': '0.035' } ] },
                { 'name': 'Beton', 'thickness': 200, 'properties': [ { 'name': 'Hersteller', 'value': 'Betonwerk', 'type': 'ALL_MODEL_MANUFACTURER' } ] } ] }";

        /// <summary>
        /// A fractional thickness, 12.5, checks that layer widths are not rounded to whole
        /// millimetres.
        /// </summary>
        private const string CeilingBuildup = @"{ 'name': 'DE 01', 'type': 'ceiling',
            'properties': [ { 'name': 'Soldaro-Telviria UUID', 'value': 'de-01' } ],
            'layers': [ { 'name': 'Gipskarton', 'thickness': 12.5, 'type': 'Finish2', 'properties': [] } ] }";

        [Fact]
        public void ImportCommand_MakesTypesWithLayersMaterialsAndParameters()
        {
            ExternalCommandData commandData = TestModel.NewProject();

            TestModel.SaveBuildup("AW 01.json", WallBuildup);
            TestModel.SaveBuildup("DE 01.json", CeilingBuildup);
            string message = "";

            using (TestModel.DismissMessageBoxes())
            {
                Assert.Equal(Result.Succeeded, new ImportBuildupCommand().Execute(commandData, ref message, new ElementSet()));
            }

            WallType wall = TestModel.Type<WallType>(commandData, "AW 01");
            // TestModel.Layers yields name, thickness as in the JSON, and function for each layer
            // in order, so the Beton entry shows the default Structure function for a layer
            // without a type.
            Assert.Equal(new[] { "Kalkputz / 15 / Finish1", "Mineralwolle / 160 / Insulation", "Beton / 200 / Structure" }, TestModel.Layers(wall));
            Assert.Equal("aw-01", wall.LookupParameter("Soldaro-Telviria UUID").AsString());
            // Beschreibung has the type ALL_MODEL_DESCRIPTION, so its value is expected on that
            // built-in parameter rather than under its own name.
            Assert.Equal("Außenwand", wall.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION).AsString());
            Assert.Equal("0,24", wall.LookupParameter("U-Wert").AsString());
            // Lambda comes from a layer's properties, yet it is read from the wall type itself.
            Assert.Equal("0.035", wall.LookupParameter("Lambda").AsString());
            // A layer property with a built-in type goes onto the layer's material, not onto the
            // wall type.
            Assert.Equal("Betonwerk", TestModel.Type<Material>(commandData, "Beton").get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).AsString());

            CeilingType ceiling = TestModel.Type<CeilingType>(commandData, "DE 01");
            Assert.Equal(new[] { "Gipskarton / 12.5 / Finish2" }, TestModel.Layers(ceiling));
            Assert.Equal("de-01", ceiling.LookupParameter("Soldaro-Telviria UUID").AsString());
            Assert.Empty(Directory.GetFiles(TestModel.Downloads));

            // A wall of the ceiling's name, imported again through BIMFile, then updated by it, leaves the ceiling alone.
            string sameNameWall = "{ 'name': 'DE 01', 'type': 'wall', 'properties': [], 'layers': [ { 'name': 'Ziegel', 'thickness': 175, 'properties': [] } ] }";

            using (TestModel.DismissMessageBoxes())
            {
                // An import with 175 mm followed by one with 240 mm must leave 240, so importing
                // over an existing wall type of that name changes its layers; Update with 300 then
                // changes them again.
                new BIMImporterManager(commandData, TestModel.SaveBuildup("DE 01.json", sameNameWall)).GetImporter().Import();
                new BIMFile(TestModel.SaveBuildup("DE 01.json", sameNameWall.Replace("175", "240"))).Import(commandData);
                Assert.Equal(new[] { "Ziegel / 240 / Structure" }, TestModel.Layers(TestModel.Type<WallType>(commandData, "DE 01")));
                new BIMFile(TestModel.SaveBuildup("DE 01.json", sameNameWall.Replace("175", "300"))).Update(commandData, TestModel.Type<WallType>(commandData, "DE 01"));
            }

            Assert.Equal(new[] { "Ziegel / 300 / Structure" }, TestModel.Layers(TestModel.Type<WallType>(commandData, "DE 01")));
            // The ceiling type keeps its layer although it shares the name DE 01, so the wall
            // imports and the update left the type of the other class alone.
            Assert.Equal(new[] { "Gipskarton / 12.5 / Finish2" }, TestModel.Layers(ceiling));
        }

        [Fact]
        public void UpdateCommand_GivesTheSelectedElementsTypeTheServicesBuildup()
        {
            ExternalCommandData commandData = ImportWall();
            string serviceFolder = Path.Combine(TestModel.PerUserFolder, "service");
            Directory.CreateDirectory(serviceFolder);
            // The file is named after the wall's UUID value, aw-01. Its buildup drops Kalkputz and
            // Mineralwolle, thins Beton to 180 mm and has no U-Wert.
            File.WriteAllText(Path.Combine(serviceFolder, "aw-01.json"), @"{ 'name': 'AW 01', 'type': 'wall',
                'properties': [ { 'name': 'Soldaro-Telviria UUID', 'value': 'aw-01' }, { 'name': 'LastUpdated', 'value': '2026-12-10' } ],
                'layers': [ { 'name': 'Holzfaserdämmung', 'thickness': 100, 'type': 'Insulation', 'properties': [] },
                            { 'name': 'Beton', 'thickness': 180, 'type': 'Structure', 'properties': [] } ] }");
            // Binding a listener to port 0 makes the system pick an unused port; the listener is
            // stopped at once so the buildup service can bind that port itself.
            TcpListener freePort = new TcpListener(IPAddress.Loopback, 0);
            freePort.Start();
            int port = ((IPEndPoint)freePort.LocalEndpoint).Port;
            freePort.Stop();
            BuildupService.Program.Start("http://127.0.0.1:" + port + "/", serviceFolder);
            // UpdateBuildupCommand reaches the service through this variable, given here without
            // the trailing slash used when the service was started.
            System.Environment.SetEnvironmentVariable("BUILDUP_SERVICE_URL", "http://127.0.0.1:" + port);
            WallType wall = TestModel.Type<WallType>(commandData, "AW 01");
            // An instance with an area of 20 m² is placed and made the only selection, because the
            // command acts on the selected element's type.
            Element placed = commandData.Application.ActiveUIDocument.Document.PlaceInstance(wall, 20);
            commandData.Application.ActiveUIDocument.Selection.SetElementIds(new List<ElementId> { placed.Id });
            string message = "";

            using (TestModel.DismissMessageBoxes())
            {
                Assert.Equal(Result.Succeeded, new UpdateBuildupCommand().Execute(commandData, ref message, new ElementSet()));
            }

            Assert.Equal(new[] { "Holzfaserdämmung / 100 / Insulation", "Beton / 180 / Structure" }, TestModel.Layers(wall));
            Assert.Equal("2026-12-10", wall.LookupParameter("LastUpdated").AsString());
            // U-Wert stays bound to the type but has no value, because the service buildup no
            // longer lists it.
            Assert.False(wall.LookupParameter("U-Wert").HasValue);
        }

        [Fact]
        public void Import_OfAnInvalidBuildup_RollsBackAndLogs()
        {
            ExternalCommandData commandData = TestModel.NewProject();
            string path = TestModel.SaveBuildup("AW 02.json", "{ 'name': 'AW 02', 'type': 'wall', 'properties': [], 'layers': [ { 'name': 'Luft', 'thickness': 0, 'properties': [] } ] }");

            // A zero thickness fails layer validation. The import is expected to leave neither the
            // wall type nor the Luft material, and to write the buildup's name and the
            // CompoundStructureError member to ErrorLog.txt in the per-user folder.
            new BIMImporterManager(commandData, path).GetImporter().Import();

            Assert.Null(TestModel.Type<WallType>(commandData, "AW 02"));
            Assert.Null(TestModel.Type<Material>(commandData, "Luft"));
            string log = File.ReadAllText(Path.Combine(TestModel.PerUserFolder, "ErrorLog.txt"));
            Assert.Contains("AW 02", log);
            Assert.Contains(nameof(CompoundStructureError.InvalidLayerWidth), log);
        }

        [Fact]
        public void GetImporter_ChoosesByRevitRFAThenType()
        {
            ExternalCommandData commandData = TestModel.NewProject();
            // The family file lies in the user profile folder and is passed in revitRFA as a file
            // URI. The family found afterwards is named after the file without its extension,
            // Fenster.
            string family = Path.Combine(System.Environment.GetEnvironmentVariable("userprofile"), "Fenster.rfa");
            File.WriteAllText(family, "rfa");
            string rfaBuildup = "{ 'name': 'FE 01', 'type': 'wall', 'revitRFA': '" + new System.Uri(family).AbsoluteUri + "', 'properties': [], 'layers': [] }";

            // A type with no importer of its own, here door, yields null rather than an importer.
            Assert.Null(new BIMImporterManager(commandData, TestModel.SaveBuildup("TU 01.json", "{ 'name': 'TU 01', 'type': 'door' }")).GetImporter());
            IBIMImporter importer = new BIMImporterManager(commandData, TestModel.SaveBuildup("FE 01.json", rfaBuildup)).GetImporter();
            // revitRFA takes precedence over the type: a buildup of type wall with an RFA link
            // still gets the family importer.
            Assert.IsType<BIMFamilyImporter>(importer);

            using (TestModel.DismissMessageBoxes())
            {
                importer.Import();
            }

            Assert.NotNull(TestModel.Type<Family>(commandData, "Fenster"));
        }

        [Fact]
        public void ModelElementsManager_KeepsImportedElementsAndGivesTheirAreaInSquareMetres()
        {
            ExternalCommandData commandData = ImportWall();
            Document document = commandData.Application.ActiveUIDocument.Document;
            // The imported type is placed with 12.5 m² and Generic Wall, a type already in a new
            // project, with 3 m². The selection then also holds the imported type's own id.
            Element imported = document.PlaceInstance(TestModel.Type<WallType>(commandData, "AW 01"), 12.5);
            Element other = document.PlaceInstance(TestModel.Type<WallType>(commandData, "Generic Wall"), 3);
            commandData.Application.ActiveUIDocument.Selection.SetElementIds(new List<ElementId> { imported.Id, other.Id, imported.GetTypeId() });

            // Only the instance of an imported type is returned; neither the Generic Wall instance
            // nor the type element itself is.
            IList<Element> selected = ModelElementsManager.GetSelectedElements(commandData);

            Assert.Equal(new[] { imported }, selected);
            Assert.Equal(new[] { imported }, ModelElementsManager.GetAllModelElements(commandData));
            // The area is given in, and expected back in, square metres to six decimal places, so
            // the conversion from internal units must round-trip.
            Assert.Equal(12.5, ModelElementsManager.GetElementArea(selected[0], commandData), 6);
        }

        [Fact]
        public void TypesManager_ListsTheImportedTypesWithTheirLastUpdate()
        {
            ExternalCommandData commandData = ImportWall();

            // Exactly one type came from the plugin, and its LastUpdated is read from the
            // LastUpdated property imported with it.
            Buildup buildup = new TypesManager(commandData.Application.Application, commandData.Application).getAllTypesImportedByPlugin().Single();

            Assert.Equal("AW 01", buildup.Name);
            Assert.Equal("2026-11-30", buildup.LastUpdated);
        }

        [Fact]
        public void Parser_TakesACommaOrADotAsTheDecimalSeparator()
        {
            // Both separators give the same value, so a string like 0,24 from a buildup parses as
            // 0.24.
            Assert.Equal(1.5, Parser.stringToDouble("1,5"));
            Assert.Equal(1.5, Parser.stringToDouble("1.5"));
            Assert.Equal(new List<double> { 0.24, 1200.5 }, Parser.parseStringDimetionsToDouble(new List<string> { "0,24", "1200.5" }));
        }

        [Fact]
        public void ParameterNameToBuiltInParameterParser_KnowsOnlyExactEnumNames()
        {
            Assert.True(ParameterNameToBuiltInParameterParser.BuiltinParameterExists("ALL_MODEL_DESCRIPTION"));
            // Names must match the BuiltInParameter members exactly: a lower-case spelling is not
            // found, and null gives false rather than an exception.
            Assert.False(ParameterNameToBuiltInParameterParser.BuiltinParameterExists("all_model_description"));
            Assert.False(ParameterNameToBuiltInParameterParser.BuiltinParameterExists(null));
            Assert.Equal(BuiltInParameter.HOST_AREA_COMPUTED, ParameterNameToBuiltInParameterParser.Parse("HOST_AREA_COMPUTED"));
        }

        /// <summary>
        /// Opens a new project and imports WallBuildup, saved as AW 01.json, through the importer
        /// the manager chooses, with message boxes dismissed.
        /// </summary>
        private static ExternalCommandData ImportWall()
        {
            ExternalCommandData commandData = TestModel.NewProject();

            using (TestModel.DismissMessageBoxes())
            {
                new BIMImporterManager(commandData, TestModel.SaveBuildup("AW 01.json", WallBuildup)).GetImporter().Import();
            }

            return commandData;
        }
    }
}
