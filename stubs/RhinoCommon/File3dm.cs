// Stand-in for RhinoCommon (the Rhino host's geometry library), which no registry serves.
// No served package reads real .3dm files, so File3dm.Read takes a plain text form of the model:
//   o <layer full path>   starts a mesh on that layer
//   v x y z               adds a vertex to the current mesh
//   f i j k [l]           adds a face by the current mesh's 1-based vertex numbers
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
    public class Layer
    {
        internal Layer(string fullPath) { FullPath = fullPath; }

        public string FullPath { get; private set; }

        public override string ToString() { return FullPath; }
    }
}

namespace Rhino.FileIO
{
    public class File3dmObject
    {
        internal File3dmObject(Layer layer, GeometryBase geometry) { Layer = layer; Geometry = geometry; }

        internal Layer Layer { get; private set; }

        public GeometryBase Geometry { get; private set; }
    }

    public class File3dmObjectTable
    {
        internal readonly List<File3dmObject> Items = new List<File3dmObject>();

        public File3dmObject[] FindByLayer(Layer layer) { return Items.Where(o => o.Layer == layer).ToArray(); }
    }

    public class File3dm
    {
        File3dm()
        {
            AllLayers = new List<Layer>();
            Objects = new File3dmObjectTable();
        }

        public List<Layer> AllLayers { get; private set; }

        public File3dmObjectTable Objects { get; private set; }

        /// <summary>Null when the file cannot be read.</summary>
        public static File3dm Read(string path)
        {
            if (!File.Exists(path)) return null;
            var model = new File3dm();
            Mesh mesh = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("o "))
                {
                    string name = line.Substring(2).Trim();
                    Layer layer = model.AllLayers.FirstOrDefault(l => l.FullPath == name);
                    if (layer == null)
                    {
                        layer = new Layer(name);
                        model.AllLayers.Add(layer);
                    }
                    mesh = new Mesh();
                    model.Objects.Items.Add(new File3dmObject(layer, mesh));
                    continue;
                }
                string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0 || mesh == null) continue;
                double[] values = parts.Skip(1).Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray();
                if (parts[0] == "v" && values.Length == 3)
                    mesh.Vertices.Add(new Point3d(values[0], values[1], values[2]));
                else if (parts[0] == "f" && (values.Length == 3 || values.Length == 4))
                    mesh.Faces.Add(values.Select(v => (int)v - 1).ToArray());
            }
            return model;
        }
    }
}
