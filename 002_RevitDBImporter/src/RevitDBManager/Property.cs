/*
 * Holds one named value with a Type string and a group. When Type names a BuiltInParameter, the
 * importer writes the value to that built-in parameter; otherwise it writes to a parameter looked
 * up by Name.
 */
using System;

namespace RevitDBImporter.RevitDBManager
{
    public class Property
    {
        private string name;
        private string value;
        private string type;
        private string group;

        public Property(string name, string value, string type, string group)
        {
            this.Name = name;
            this.Value = value;
            this.Type = type;
            this.Group = group;
        }

        public string Name { get; }
        /// <summary>
        /// Settable so the importer can replace a null with an empty string before writing it.
        /// </summary>
        public string Value { get; set; }
        public string Type { get; }
        public string Group { get; }
    }
}
