/*
 * Carries one buildup as deserialized from JSON: a name, a type string that selects the importer,
 * layers, properties, a last-updated string and an optional RFA name. Layers and Properties can be
 * filled only through the constructor.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace RevitDBImporter.RevitDBManager
{
    public class Buildup : IDisposable
    {
        private string name;
        private string type;
        private string lastUpdated;
        private IList<Layer> layers;
        private IList<Property> properties;
        private string revitRFA;

        public Buildup(string name, string type, IList<Layer> layers, IList<Property> properties)
        {
            this.Name = name;
            this.BuildupType = type;
            this.Layers = layers;
            this.Properties = properties;
        }

        public string Name { get; set; }
        public string BuildupType { get; set; }

        public IList<Layer> Layers { get; }

        public IList<Property> Properties { get; }
        public string LastUpdated { get; set; }
        public string RevitRFA { get; set; }

        /// <summary>
        /// Does nothing, so the importers' using blocks around a Buildup release no resources.
        /// </summary>
        public void Dispose() { }
    }
}
