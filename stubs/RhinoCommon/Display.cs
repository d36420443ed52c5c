// Stand-in for RhinoCommon's display pipeline of the Rhino host, which no registry serves.
// Nothing is rendered: the pipeline records what a component draws so a host or test can read it.
using System.Collections.Generic;
using System.Drawing;
using Rhino.Geometry;

namespace Rhino.Display
{
    public class DisplayMaterial
    {
        public DisplayMaterial(Color diffuse) { Diffuse = diffuse; }

        public Color Diffuse { get; private set; }
    }

    public class DisplayPipeline
    {
        public DisplayPipeline()
        {
            Points = new List<KeyValuePair<Point3d, Color>>();
            ShadedMeshes = new List<KeyValuePair<Mesh, DisplayMaterial>>();
            Polylines = new List<KeyValuePair<List<Point3d>, Color>>();
        }

        public List<KeyValuePair<Point3d, Color>> Points { get; private set; }
        public List<KeyValuePair<Mesh, DisplayMaterial>> ShadedMeshes { get; private set; }
        public List<KeyValuePair<List<Point3d>, Color>> Polylines { get; private set; }

        public void DrawPoint(Point3d point, Color color) { Points.Add(new KeyValuePair<Point3d, Color>(point, color)); }

        public void DrawMeshShaded(Mesh mesh, DisplayMaterial material) { ShadedMeshes.Add(new KeyValuePair<Mesh, DisplayMaterial>(mesh, material)); }

        public void DrawPolyline(IEnumerable<Point3d> polyline, Color color) { Polylines.Add(new KeyValuePair<List<Point3d>, Color>(new List<Point3d>(polyline), color)); }
    }
}
