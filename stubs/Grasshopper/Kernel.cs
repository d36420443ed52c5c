// Stand-in for the Grasshopper host (Rhino's visual programming plug-in), which no registry serves.
// The kernel a plug-in builds on: assembly info, components with their parameters, data access
// with Grasshopper's conversions, wires between parameters, runtime messages and the preview call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess { item, list, tree }

    public enum GH_RuntimeMessageLevel { Blank, Remark, Warning, Error }

    public abstract class GH_AssemblyInfo
    {
        public virtual string Name { get { return null; } }
        public virtual Bitmap Icon { get { return null; } }
        public virtual string Description { get { return null; } }
        public virtual Guid Id { get { return Guid.Empty; } }
        public virtual string AuthorName { get { return null; } }
        public virtual string AuthorContact { get { return null; } }
    }

    public static class GH_Convert
    {
        public static GeometryBase ToGeometryBase(object data) { return (GeometryBase)ToType(data, typeof(GeometryBase)); }

        /// <summary>
        /// Goo unwraps, numbers convert between int and double (rounded), anything goes to text,
        /// and objects of the asked type (geometry included) pass as they are.
        /// </summary>
        internal static object ToType(object value, Type target)
        {
            if (value == null || target == typeof(object) || target.IsInstanceOfType(value)) return value;
            if (typeof(IGH_Goo).IsAssignableFrom(target))
            {
                var goo = (IGH_Goo)Activator.CreateInstance(target);
                goo.CastFrom(value);
                return goo;
            }
            if (value is IGH_Goo) return ToType(((IGH_Goo)value).ScriptVariable(), target);
            if (target == typeof(string)) return Convert.ToString(value, CultureInfo.InvariantCulture);
            if (target == typeof(int) && value is double) return (int)Math.Round((double)value, MidpointRounding.AwayFromZero);
            if (target == typeof(double) && value is int) return (double)(int)value;
            // Text does not become a number here and throws, unlike Grasshopper, which parses
            // numeric text into numbers.
            throw new InvalidCastException(string.Format("Data conversion failed from {0} to {1}", value.GetType().Name, target.Name));
        }
    }

    public interface IGH_Param
    {
        string Name { get; }
        string NickName { get; }
        string Description { get; }
        GH_ParamAccess Access { get; }
        bool Optional { get; set; }
        IList<IGH_Param> Sources { get; }

        /// <summary>The plain values this parameter holds, converted to its kind.</summary>
        GH_Structure<object> VolatileData { get; }

        void AddVolatileData(GH_Path path, int index, object data);

        /// <summary>A wire: this input takes the source's data when its component collects.</summary>
        void AddSource(IGH_Param source);

        void ClearData();
    }

    class GH_Param : IGH_Param
    {
        internal Type Kind;
        internal bool HasDefault;
        internal object Default;

        public GH_Param(string name, string nickname, string description, GH_ParamAccess access, Type kind)
        {
            Name = name; NickName = nickname; Description = description; Access = access; Kind = kind;
            Sources = new List<IGH_Param>();
            VolatileData = new GH_Structure<object>();
        }

        public string Name { get; private set; }
        public string NickName { get; private set; }
        public string Description { get; private set; }
        public GH_ParamAccess Access { get; private set; }
        public bool Optional { get; set; }
        public IList<IGH_Param> Sources { get; private set; }
        public GH_Structure<object> VolatileData { get; private set; }

        public void AddVolatileData(GH_Path path, int index, object data)
        {
            List<object> branch = VolatileData.EnsurePath(path);
            branch.Insert(Math.Min(Math.Max(index, 0), branch.Count), GH_Convert.ToType(data, Kind));
        }

        public void AddSource(IGH_Param source) { Sources.Add(source); }

        public void ClearData() { VolatileData = new GH_Structure<object>(); }

        internal void Collect()
        {
            if (Sources.Count > 0)
            {
                ClearData();
                foreach (IGH_Param source in Sources)
                    foreach (GH_Path path in source.VolatileData.Paths)
                        foreach (object item in source.VolatileData.get_DataList(path))
                            VolatileData.Append(GH_Convert.ToType(item, Kind), path);
            }
            else if (VolatileData.DataCount == 0 && HasDefault)
                VolatileData.Append(Default, new GH_Path(0));
        }
    }

    public class GH_ComponentParamServer
    {
        internal GH_ComponentParamServer()
        {
            Input = new List<IGH_Param>();
            Output = new List<IGH_Param>();
        }

        public List<IGH_Param> Input { get; private set; }
        public List<IGH_Param> Output { get; private set; }
    }

    public interface IGH_PreviewArgs
    {
        DisplayPipeline Display { get; }
    }

    public class GH_PreviewArgs : IGH_PreviewArgs
    {
        public GH_PreviewArgs(DisplayPipeline display) { Display = display; }

        public DisplayPipeline Display { get; private set; }
    }

    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetData<T>(string name, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool GetDataList<T>(string name, List<T> list);
        bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo;
        bool GetDataTree<T>(string name, out GH_Structure<T> tree) where T : IGH_Goo;
        bool SetData(int index, object data);
        bool SetDataList(int index, IEnumerable data);
        bool SetDataList(string name, IEnumerable data);
        bool SetDataTree(int index, IGH_DataTree tree);
    }

    class GH_DataAccess : IGH_DataAccess
    {
        readonly GH_ComponentParamServer server;

        internal GH_DataAccess(GH_ComponentParamServer server) { this.server = server; }

        static int Find(List<IGH_Param> list, string name)
        {
            int i = list.FindIndex(p => p.Name == name);
            if (i < 0) i = list.FindIndex(p => p.NickName == name);
            if (i < 0) throw new ArgumentException("No parameter named " + name);
            return i;
        }

        /// <summary>
        /// The first non-null item of any branch is taken and the component solves only once,
        /// unlike Grasshopper, which calls SolveInstance once per iteration and hands each call its
        /// own item.
        /// </summary>
        public bool GetData<T>(int index, ref T destination)
        {
            foreach (object item in server.Input[index].VolatileData.Branches.SelectMany(b => b))
            {
                if (item == null) continue;
                destination = (T)GH_Convert.ToType(item, typeof(T));
                return true;
            }
            return false;
        }

        public bool GetData<T>(string name, ref T destination) { return GetData(Find(server.Input, name), ref destination); }

        /// <summary>
        /// All branches are flattened into one list here, unlike Grasshopper, which gives the list
        /// of one branch per solve iteration.
        /// </summary>
        public bool GetDataList<T>(int index, List<T> list)
        {
            int count = list.Count;
            foreach (object item in server.Input[index].VolatileData.Branches.SelectMany(b => b))
                if (item != null) list.Add((T)GH_Convert.ToType(item, typeof(T)));
            return list.Count > count;
        }

        public bool GetDataList<T>(string name, List<T> list) { return GetDataList(Find(server.Input, name), list); }

        public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
        {
            tree = new GH_Structure<T>();
            GH_Structure<object> data = server.Input[index].VolatileData;
            foreach (GH_Path path in data.Paths)
            {
                List<T> branch = tree.EnsurePath(path);
                foreach (object item in data.get_DataList(path))
                    branch.Add((T)GH_Convert.ToType(item, typeof(T)));
            }
            return true;
        }

        public bool GetDataTree<T>(string name, out GH_Structure<T> tree) where T : IGH_Goo { return GetDataTree(Find(server.Input, name), out tree); }

        public bool SetData(int index, object data)
        {
            // Every value goes to branch {0} here, whereas Grasshopper takes the output path from
            // the data matching of the inputs.
            server.Output[index].AddVolatileData(new GH_Path(0), int.MaxValue, data);
            return true;
        }

        public bool SetDataList(int index, IEnumerable data)
        {
            server.Output[index].VolatileData.EnsurePath(new GH_Path(0));
            if (data != null)
                foreach (object item in data) server.Output[index].AddVolatileData(new GH_Path(0), int.MaxValue, item);
            return true;
        }

        public bool SetDataList(string name, IEnumerable data) { return SetDataList(Find(server.Output, name), data); }

        public bool SetDataTree(int index, IGH_DataTree tree)
        {
            foreach (GH_Path path in tree.Paths)
            {
                server.Output[index].VolatileData.EnsurePath(path);
                foreach (object item in tree.get_Branch(path)) server.Output[index].AddVolatileData(path, int.MaxValue, item);
            }
            return true;
        }
    }

    public abstract class GH_Component
    {
        readonly List<KeyValuePair<GH_RuntimeMessageLevel, string>> messages = new List<KeyValuePair<GH_RuntimeMessageLevel, string>>();

        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name; NickName = nickname; Description = description; Category = category; SubCategory = subCategory;
            Params = new GH_ComponentParamServer();
            RegisterInputParams(new GH_InputParamManager(Params.Input));
            RegisterOutputParams(new GH_OutputParamManager(Params.Output));
        }

        public string Name { get; private set; }
        public string NickName { get; private set; }
        public string Description { get; private set; }
        public string Category { get; private set; }
        public string SubCategory { get; private set; }
        public GH_ComponentParamServer Params { get; private set; }

        public abstract Guid ComponentGuid { get; }

        protected virtual Bitmap Icon { get { return null; } }

        public Bitmap Icon_24x24 { get { return Icon; } }

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);

        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);

        protected abstract void SolveInstance(IGH_DataAccess DA);

        protected virtual void BeforeSolveInstance() { }

        /// <summary>The host calls this after a solve to draw the component's preview.</summary>
        public virtual void DrawViewportWires(IGH_PreviewArgs args) { }

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
        {
            messages.Add(new KeyValuePair<GH_RuntimeMessageLevel, string>(level, text));
        }

        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level)
        {
            return messages.Where(m => m.Key == level).Select(m => m.Value).ToList();
        }

        /// <summary>
        /// Clears outputs and messages, collects the inputs, skips the solve with a warning when a
        /// required input is empty, then solves once; an exception becomes an Error message.
        /// </summary>
        public void ComputeData()
        {
            messages.Clear();
            Params.Output.ForEach(p => p.ClearData());
            try
            {
                foreach (GH_Param input in Params.Input) input.Collect();
                foreach (IGH_Param input in Params.Input)
                    if (!input.Optional && input.VolatileData.DataCount == 0)
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input parameter " + input.Name + " failed to collect data");
                if (messages.Count > 0) return;
                BeforeSolveInstance();
                SolveInstance(new GH_DataAccess(Params));
            }
            catch (Exception e)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
                Params.Output.ForEach(p => p.ClearData());
            }
        }

        public abstract class GH_ParamManager
        {
            readonly List<IGH_Param> list;

            internal GH_ParamManager(List<IGH_Param> list) { this.list = list; }

            public IGH_Param this[int index] { get { return list[index]; } }

            int Add(string name, string nickname, string description, GH_ParamAccess access, Type kind)
            {
                list.Add(new GH_Param(name, nickname, description, access, kind));
                return list.Count - 1;
            }

            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, description, access, typeof(bool)); }
            public int AddBrepParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, description, access, typeof(Brep)); }
            public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, description, access, typeof(Curve)); }
            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, description, access, typeof(object)); }
            public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, description, access, typeof(GeometryBase)); }
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, description, access, typeof(int)); }
            public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, description, access, typeof(Mesh)); }
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, description, access, typeof(double)); }
            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, description, access, typeof(Plane)); }
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, description, access, typeof(Point3d)); }
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, description, access, typeof(string)); }
            public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, nickname, description, access, typeof(Vector3d)); }

            /// <summary>The default is the parameter's data while nothing else is given.</summary>
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access, Point3d @default)
            {
                int index = AddPointParameter(name, nickname, description, access);
                var param = (GH_Param)list[index];
                param.HasDefault = true;
                param.Default = @default;
                return index;
            }
        }

        public class GH_InputParamManager : GH_ParamManager
        {
            internal GH_InputParamManager(List<IGH_Param> list) : base(list) { }
        }

        public class GH_OutputParamManager : GH_ParamManager
        {
            internal GH_OutputParamManager(List<IGH_Param> list) : base(list) { }
        }
    }
}
