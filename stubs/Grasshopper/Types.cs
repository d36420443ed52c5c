// Stand-in for the Grasshopper host (Rhino's visual programming plug-in), which no registry serves.
// Goo: the wrappers in which Grasshopper hands values to plug-in code.
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    public interface IGH_Goo
    {
        bool CastFrom(object source);

        object ScriptVariable();
    }

    public abstract class GH_Goo<T> : IGH_Goo
    {
        protected GH_Goo() { }

        protected GH_Goo(T value) { Value = value; }

        public T Value { get; set; }

        public bool CastFrom(object source)
        {
            Value = (T)GH_Convert.ToType(source, typeof(T));
            return true;
        }

        public object ScriptVariable() { return Value; }
    }

    public class GH_Point : GH_Goo<Point3d>
    {
        public GH_Point() { }

        public GH_Point(Point3d point) : base(point) { }
    }

    public class GH_Vector : GH_Goo<Vector3d>
    {
        public GH_Vector() { }

        public GH_Vector(Vector3d vector) : base(vector) { }
    }

    public class GH_Curve : GH_Goo<Curve>
    {
        public GH_Curve() { }

        public GH_Curve(Curve curve) : base(curve) { }
    }
}
