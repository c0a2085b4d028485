// Stand-in for Revit's database API (RevitAPI.dll): Revit, a CAD system, is not to be had here.
// The members the add-in calls keep Revit's names and signatures; behind them lies a small model in memory.
// Members marked "Stand-in only" exist for the host example and the tests to set up a model.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        OST_Materials = -2000700,
        OST_Ceilings = -2000038,
        OST_Roofs = -2000035,
        OST_Floors = -2000032,
        OST_Walls = -2000011
    }

    public enum BuiltInParameter
    {
        HOST_AREA_COMPUTED,
        ALL_MODEL_DESCRIPTION,
        ALL_MODEL_MANUFACTURER
    }

    public enum MaterialFunctionAssignment
    {
        None = 0,
        Structure = 1,
        Substrate = 2,
        Insulation = 3,
        Finish1 = 4,
        Finish2 = 5,
        Membrane = 100,
        StructuralDeck = 200
    }

    public enum CompoundStructureError
    {
        NoLayers,
        InvalidLayerWidth,
        InvalidMaterialId
    }

    public enum TransactionStatus
    {
        Uninitialized,
        Started,
        RolledBack,
        Committed
    }

    public class ElementId
    {
        public static readonly ElementId InvalidElementId = new ElementId(-1);

        public ElementId(int id)
        {
            this.IntegerValue = id;
        }

        public ElementId(BuiltInCategory category) : this((int)category)
        {
        }

        public int IntegerValue { get; }

        public override bool Equals(object obj) => obj is ElementId other && other.IntegerValue == this.IntegerValue;

        public override int GetHashCode() => this.IntegerValue;

        public override string ToString() => this.IntegerValue.ToString();

        public static bool operator ==(ElementId a, ElementId b) => Equals(a, b);

        public static bool operator !=(ElementId a, ElementId b) => !Equals(a, b);
    }

    public class Category
    {
        internal Category(BuiltInCategory category)
        {
            this.Id = new ElementId(category);
            this.HasMaterialQuantities = category != BuiltInCategory.OST_Materials;
        }

        public ElementId Id { get; }
        public bool HasMaterialQuantities { get; }
    }

    public class Categories
    {
        private readonly Dictionary<BuiltInCategory, Category> categories = Enum.GetValues(typeof(BuiltInCategory)).Cast<BuiltInCategory>().ToDictionary(c => c, c => new Category(c));

        public Category get_Item(BuiltInCategory category) => this.categories[category];
    }

    public class Settings
    {
        public Categories Categories { get; } = new Categories();
    }

    public class Element
    {
        /// <summary>
        /// Parameter values by name; a built-in parameter goes by its enum name and exists when its key does.
        /// </summary>
        internal Dictionary<string, object> values = new Dictionary<string, object>();
        internal string name;

        internal Element(Document document, BuiltInCategory? category, string name, params BuiltInParameter[] builtInParameters)
        {
            this.Document = document;
            this.Category = category.HasValue ? document.Settings.Categories.get_Item(category.Value) : null;
            this.name = name;

            foreach (BuiltInParameter parameter in builtInParameters)
            {
                this.values[parameter.ToString()] = null;
            }

            document.Add(this);
        }

        public ElementId Id { get; internal set; }
        public virtual string Name => this.name;
        public Category Category { get; }
        public Document Document { get; }

        /// <summary>
        /// Stand-in only: the parameters that exist on the element and have been set, for listing.
        /// </summary>
        public IEnumerable<Parameter> Parameters => this.values.Keys.Select(this.LookupParameter).Where(p => p != null && p.HasValue);

        public virtual ElementId GetTypeId() => ElementId.InvalidElementId;

        public Parameter get_Parameter(BuiltInParameter parameter) => this.LookupParameter(parameter.ToString());

        /// <summary>
        /// Finds a built-in parameter the element has, or a parameter that ParameterBindings binds to its category.
        /// </summary>
        public Parameter LookupParameter(string name)
        {
            bool builtIn = this.values.ContainsKey(name) && Enum.IsDefined(typeof(BuiltInParameter), name);

            if (!builtIn && !this.Document.ParameterBindings.Binds(this, name))
                return null;

            return new Parameter(this, name, name == nameof(BuiltInParameter.HOST_AREA_COMPUTED) ? UnitTypeId.SquareMeters : null);
        }
    }

    public class Parameter
    {
        private readonly Element element;
        private readonly ForgeTypeId unit;

        /// <summary>
        /// Only computed values carry a unit here, and they are read-only.
        /// </summary>
        internal Parameter(Element element, string name, ForgeTypeId unit)
        {
            this.element = element;
            this.Definition = new InternalDefinition(name);
            this.unit = unit;
        }

        public Definition Definition { get; }
        public bool IsReadOnly => this.unit != null;
        public bool HasValue => this.Value is string text ? text.Length > 0 : this.Value != null;

        private object Value
        {
            get
            {
                object value;
                this.element.values.TryGetValue(this.Definition.Name, out value);
                return value;
            }
        }

        public bool Set(string value)
        {
            if (this.IsReadOnly)
            {
                throw new InvalidOperationException("The parameter is read-only.");
            }

            Dictionary<string, object> values = this.element.values;
            string name = this.Definition.Name;
            object old = this.Value;
            bool existed = values.ContainsKey(name);

            this.element.Document.Change(() =>
            {
                if (existed)
                    values[name] = old;
                else
                    values.Remove(name);
            });
            values[name] = value;
            return true;
        }

        public string AsString() => this.Value as string;

        public double AsDouble() => this.Value is double number ? number : 0;

        public ForgeTypeId GetUnitTypeId() => this.unit;
    }

    public class ElementType : Element
    {
        internal ElementType(Document document, BuiltInCategory category, string name) : base(document, category, name, BuiltInParameter.ALL_MODEL_DESCRIPTION, BuiltInParameter.ALL_MODEL_MANUFACTURER)
        {
        }

        public ElementType Duplicate(string name)
        {
            ElementType copy = (ElementType)this.MemberwiseClone();
            copy.name = name;
            copy.values = new Dictionary<string, object>(this.values);
            this.Document.Add(copy);
            return copy;
        }
    }

    public class HostObjAttributes : ElementType
    {
        // Never changed in place: Get and Set copy it.
        private CompoundStructure structure;

        internal HostObjAttributes(Document document, BuiltInCategory category, string name) : base(document, category, name)
        {
        }

        public CompoundStructure GetCompoundStructure() => this.structure?.Copy();

        public void SetCompoundStructure(CompoundStructure structure)
        {
            CompoundStructure old = this.structure;
            this.Document.Change(() => this.structure = old);
            this.structure = structure.Copy();
        }
    }

    public class WallType : HostObjAttributes
    {
        internal WallType(Document document, string name) : base(document, BuiltInCategory.OST_Walls, name)
        {
        }
    }

    public class FloorType : HostObjAttributes
    {
        internal FloorType(Document document, string name) : base(document, BuiltInCategory.OST_Floors, name)
        {
        }
    }

    public class RoofType : HostObjAttributes
    {
        internal RoofType(Document document, string name) : base(document, BuiltInCategory.OST_Roofs, name)
        {
        }
    }

    public class CeilingType : HostObjAttributes
    {
        internal CeilingType(Document document, string name) : base(document, BuiltInCategory.OST_Ceilings, name)
        {
        }
    }

    /// <summary>
    /// A placed element; its name is its type's, its computed area is kept in square feet.
    /// </summary>
    public class HostObject : Element
    {
        private readonly ElementId typeId;

        internal HostObject(HostObjAttributes type, double area) : base(type.Document, (BuiltInCategory)type.Category.Id.IntegerValue, null, BuiltInParameter.HOST_AREA_COMPUTED)
        {
            this.typeId = type.Id;
            this.values[nameof(BuiltInParameter.HOST_AREA_COMPUTED)] = area;
        }

        public override string Name => this.Document.GetElement(this.typeId).Name;

        public override ElementId GetTypeId() => this.typeId;
    }

    public class Wall : HostObject
    {
        internal Wall(HostObjAttributes type, double area) : base(type, area)
        {
        }

        public WallType WallType => (WallType)this.Document.GetElement(this.GetTypeId());
    }

    public class Floor : HostObject
    {
        internal Floor(HostObjAttributes type, double area) : base(type, area)
        {
        }

        public FloorType FloorType => (FloorType)this.Document.GetElement(this.GetTypeId());
    }

    public class RoofBase : HostObject
    {
        internal RoofBase(HostObjAttributes type, double area) : base(type, area)
        {
        }

        public RoofType RoofType => (RoofType)this.Document.GetElement(this.GetTypeId());
    }

    public class Ceiling : HostObject
    {
        internal Ceiling(HostObjAttributes type, double area) : base(type, area)
        {
        }
    }

    public class Material : Element
    {
        private Material(Document document, string name) : base(document, BuiltInCategory.OST_Materials, name, BuiltInParameter.ALL_MODEL_DESCRIPTION, BuiltInParameter.ALL_MODEL_MANUFACTURER)
        {
        }

        public static ElementId Create(Document document, string name) => new Material(document, name).Id;
    }

    public class Family : Element
    {
        internal Family(Document document, string name) : base(document, null, name)
        {
        }
    }

    public class Document
    {
        internal readonly List<Element> elements = new List<Element>();
        internal Transaction transaction;
        private int nextId = 100000;

        /// <summary>
        /// A new project document holds what a project template gives: one material and one type of each host
        /// class, each with a one-layer structure of 200 mm.
        /// </summary>
        internal Document(ApplicationServices.Application application)
        {
            this.Application = application;
            this.ParameterBindings = new BindingMap(this);

            using (Transaction transaction = new Transaction(this))
            {
                transaction.Start("Project template");
                ElementId materialId = Material.Create(this, "Default");
                double width = UnitUtils.ConvertToInternalUnits(200, UnitTypeId.Millimeters);

                foreach (HostObjAttributes type in new HostObjAttributes[] { new WallType(this, "Generic Wall"), new FloorType(this, "Generic Floor"), new RoofType(this, "Generic Roof"), new CeilingType(this, "Generic Ceiling") })
                {
                    type.SetCompoundStructure(new CompoundStructure(new[] { new CompoundStructureLayer(width, MaterialFunctionAssignment.Structure, materialId) }));
                }

                transaction.Commit();
            }
        }

        public ApplicationServices.Application Application { get; }
        public BindingMap ParameterBindings { get; }
        public Settings Settings { get; } = new Settings();

        public Element GetElement(ElementId id) => this.elements.FirstOrDefault(e => e.Id == id);

        /// <summary>
        /// False for a missing file or a family already loaded; else adds a family named after the file.
        /// </summary>
        public bool LoadFamily(string filename, out Family family)
        {
            string name = Path.GetFileNameWithoutExtension(filename);
            family = null;

            if (!File.Exists(filename) || this.elements.OfType<Family>().Any(f => f.Name == name))
                return false;

            family = new Family(this, name);
            return true;
        }

        /// <summary>
        /// Stand-in only: places an instance of the host type with the given area in square metres.
        /// </summary>
        public HostObject PlaceInstance(HostObjAttributes type, double areaSquareMeters)
        {
            double area = UnitUtils.ConvertToInternalUnits(areaSquareMeters, UnitTypeId.SquareMeters);

            using (Transaction transaction = new Transaction(this))
            {
                transaction.Start("Place instance");
                HostObject instance = type is WallType ? new Wall(type, area) : type is FloorType ? new Floor(type, area) : type is RoofType ? new RoofBase(type, area) : (HostObject)new Ceiling(type, area);
                transaction.Commit();
                return instance;
            }
        }

        internal void Add(Element element)
        {
            this.Change(() => this.elements.Remove(element));
            element.Id = new ElementId(this.nextId++);
            this.elements.Add(element);
        }

        /// <summary>
        /// Every change goes through here: outside a started transaction it throws, as Revit does; inside, it
        /// records how to undo it for RollBack.
        /// </summary>
        internal void Change(Action undo)
        {
            if (this.transaction == null)
                throw new InvalidOperationException("Attempt to modify the model outside of transaction.");

            this.transaction.undo.Add(undo);
        }
    }

    public class Transaction : IDisposable
    {
        internal readonly List<Action> undo = new List<Action>();
        private readonly Document document;
        private TransactionStatus status = TransactionStatus.Uninitialized;

        public Transaction(Document document)
        {
            this.document = document;
        }

        public TransactionStatus Start(string name)
        {
            this.document.transaction = this;
            return this.status = TransactionStatus.Started;
        }

        public TransactionStatus Commit()
        {
            this.document.transaction = null;
            return this.status = TransactionStatus.Committed;
        }

        public TransactionStatus RollBack()
        {
            for (int i = this.undo.Count - 1; i >= 0; i--)
            {
                this.undo[i]();
            }

            this.document.transaction = null;
            return this.status = TransactionStatus.RolledBack;
        }

        public void Dispose()
        {
            if (this.status == TransactionStatus.Started)
                this.RollBack();
        }
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private readonly Document document;
        private Func<Element, bool> filter = e => true;

        public FilteredElementCollector(Document document)
        {
            this.document = document;
        }

        public FilteredElementCollector OfClass(Type type) => this.Where(type.IsInstanceOfType);

        public FilteredElementCollector WhereElementIsElementType() => this.Where(e => e is ElementType);

        public FilteredElementCollector WhereElementIsNotElementType() => this.Where(e => !(e is ElementType));

        public IEnumerator<Element> GetEnumerator() => this.document.elements.Where(this.filter).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

        private FilteredElementCollector Where(Func<Element, bool> condition)
        {
            Func<Element, bool> previous = this.filter;
            this.filter = e => previous(e) && condition(e);
            return this;
        }
    }

    public class CompoundStructureLayer
    {
        public CompoundStructureLayer(double width, MaterialFunctionAssignment function, ElementId materialId)
        {
            this.Width = width;
            this.Function = function;
            this.MaterialId = materialId;
        }

        public double Width { get; set; }
        public MaterialFunctionAssignment Function { get; set; }
        public ElementId MaterialId { get; set; }
    }

    public class CompoundStructure
    {
        private IList<CompoundStructureLayer> layers;

        internal CompoundStructure(IList<CompoundStructureLayer> layers)
        {
            this.SetLayers(layers);
        }

        public IList<CompoundStructureLayer> GetLayers() => this.Copy().layers;

        public void SetLayers(IList<CompoundStructureLayer> layers)
        {
            this.layers = layers.Select(l => new CompoundStructureLayer(l.Width, l.Function, l.MaterialId)).ToList();
        }

        /// <summary>
        /// Reports an empty layer list, a non-membrane layer of width zero or less, and a material that is not
        /// in the document.
        /// </summary>
        public bool IsValid(Document document, out IDictionary<int, CompoundStructureError> errMap, out IDictionary<int, int> twoLayerErrorsMap)
        {
            errMap = new Dictionary<int, CompoundStructureError>();
            twoLayerErrorsMap = new Dictionary<int, int>();

            if (this.layers.Count == 0)
                errMap[-1] = CompoundStructureError.NoLayers;

            for (int i = 0; i < this.layers.Count; i++)
            {
                if (this.layers[i].Function != MaterialFunctionAssignment.Membrane && this.layers[i].Width <= 0)
                    errMap[i] = CompoundStructureError.InvalidLayerWidth;
                else if (!(document.GetElement(this.layers[i].MaterialId) is Material))
                    errMap[i] = CompoundStructureError.InvalidMaterialId;
            }

            return errMap.Count == 0;
        }

        internal CompoundStructure Copy() => new CompoundStructure(this.layers);
    }

    public class ForgeTypeId
    {
        public ForgeTypeId(string typeId)
        {
            this.TypeId = typeId;
        }

        public string TypeId { get; }
    }

    public static class UnitTypeId
    {
        public static ForgeTypeId Millimeters { get; } = new ForgeTypeId("autodesk.unit.unit:millimeters");
        public static ForgeTypeId SquareMeters { get; } = new ForgeTypeId("autodesk.unit.unit:squareMeters");
    }

    public static class SpecTypeId
    {
        public static class String
        {
            public static ForgeTypeId Text { get; } = new ForgeTypeId("autodesk.spec:spec.string");
        }
    }

    /// <summary>
    /// Internal units are feet and square feet.
    /// </summary>
    public static class UnitUtils
    {
        private static readonly Dictionary<string, double> UnitsPerInternalUnit = new Dictionary<string, double>
        {
            { UnitTypeId.Millimeters.TypeId, 304.8 },
            { UnitTypeId.SquareMeters.TypeId, 0.09290304 }
        };

        public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId) => value * UnitsPerInternalUnit[unitTypeId.TypeId];

        public static double ConvertToInternalUnits(double value, ForgeTypeId unitTypeId) => value / UnitsPerInternalUnit[unitTypeId.TypeId];
    }
}
