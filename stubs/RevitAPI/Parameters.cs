// Stand-in for Revit's shared parameter and binding API (RevitAPI.dll): Revit, a CAD system, is not to be had here.
// Shared parameter definitions are kept in memory; bindings decide which elements LookupParameter finds them on.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract class Definition
    {
        internal Definition(string name)
        {
            this.Name = name;
        }

        public string Name { get; }
    }

    public class InternalDefinition : Definition
    {
        internal InternalDefinition(string name) : base(name)
        {
        }
    }

    public class ExternalDefinition : Definition
    {
        internal ExternalDefinition(string name) : base(name)
        {
        }
    }

    public class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ForgeTypeId type)
        {
            this.Name = name;
            this.Type = type;
        }

        public string Name { get; set; }
        public ForgeTypeId Type { get; set; }
    }

    public class DefinitionFile
    {
        public DefinitionGroups Groups { get; } = new DefinitionGroups();
    }

    public class DefinitionGroups
    {
        private readonly List<DefinitionGroup> groups = new List<DefinitionGroup>();

        public DefinitionGroup get_Item(string name) => this.groups.FirstOrDefault(g => g.Name == name);

        public DefinitionGroup Create(string name)
        {
            DefinitionGroup group = new DefinitionGroup(name);
            this.groups.Add(group);
            return group;
        }
    }

    public class DefinitionGroup
    {
        internal DefinitionGroup(string name)
        {
            this.Name = name;
        }

        public string Name { get; }
        public Definitions Definitions { get; } = new Definitions();
    }

    public class Definitions
    {
        private readonly List<Definition> definitions = new List<Definition>();

        public Definition get_Item(string name) => this.definitions.FirstOrDefault(d => d.Name == name);

        public Definition Create(ExternalDefinitionCreationOptions options)
        {
            // This stub ignores options.Type, whereas Revit's Definitions.Create gives the new
            // definition the data type named there.
            Definition definition = new ExternalDefinition(options.Name);
            this.definitions.Add(definition);
            return definition;
        }
    }

    public class CategorySet
    {
        private readonly List<Category> categories = new List<Category>();

        public bool Insert(Category category)
        {
            if (this.Contains(category))
                return false;

            this.categories.Add(category);
            return true;
        }

        internal bool Contains(Category category) => this.categories.Any(c => c.Id == category.Id);
    }

    public abstract class Binding
    {
    }

    public abstract class ElementBinding : Binding
    {
        internal ElementBinding(CategorySet categories)
        {
            this.Categories = categories;
        }

        public CategorySet Categories { get; set; }
    }

    public class TypeBinding : ElementBinding
    {
        internal TypeBinding(CategorySet categories) : base(categories)
        {
        }
    }

    /// <summary>
    /// The document's parameter bindings, by definition name.
    /// </summary>
    public class BindingMap
    {
        private readonly Dictionary<string, Binding> bindings = new Dictionary<string, Binding>();
        private readonly Document document;

        internal BindingMap(Document document)
        {
            this.document = document;
        }

        public Binding get_Item(Definition key)
        {
            Binding binding;
            this.bindings.TryGetValue(key.Name, out binding);
            return binding;
        }

        public bool Insert(Definition key, Binding item) => !this.bindings.ContainsKey(key.Name) && this.ReInsert(key, item);

        public bool ReInsert(Definition key, Binding item)
        {
            Binding old = this.get_Item(key);

            this.document.Change(() =>
            {
                if (old == null)
                    this.bindings.Remove(key.Name);
                else
                    this.bindings[key.Name] = old;
            });
            this.bindings[key.Name] = item;
            return true;
        }

        public DefinitionBindingMapIterator ForwardIterator() => new DefinitionBindingMapIterator(this.bindings.Keys.Select(name => (Definition)new InternalDefinition(name)).ToList());

        /// <summary>
        /// A type binding gives the parameter to the element types of its categories.
        /// </summary>
        internal bool Binds(Element element, string name)
        {
            Binding binding;
            return this.bindings.TryGetValue(name, out binding) && binding is TypeBinding typeBinding && element is ElementType && typeBinding.Categories.Contains(element.Category);
        }
    }

    public class DefinitionBindingMapIterator
    {
        private readonly IList<Definition> keys;
        private int position = -1;

        internal DefinitionBindingMapIterator(IList<Definition> keys)
        {
            this.keys = keys;
        }

        public Definition Key => this.keys[this.position];

        public void Reset()
        {
            this.position = -1;
        }

        public bool MoveNext() => ++this.position < this.keys.Count;
    }

    /// <summary>
    /// Empty in this stub, unlike Revit's ElementSet, which holds a set of elements.
    /// </summary>
    public class ElementSet
    {
    }
}
