// Stand-in for the Grasshopper host (Rhino's visual programming plug-in), which no registry serves.
// Paths and data trees; branches are kept in path order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;

namespace Grasshopper.Kernel.Data
{
    public class GH_Path : IComparable<GH_Path>
    {
        public GH_Path(params int[] indices) { Indices = (int[])indices.Clone(); }

        public int[] Indices { get; private set; }

        public int Length { get { return Indices.Length; } }

        /// <summary>Index by index; where one path is the start of the other, the shorter first.</summary>
        public int CompareTo(GH_Path other)
        {
            for (int i = 0; i < Math.Min(Length, other.Length); i++)
                if (Indices[i] != other.Indices[i]) return Indices[i].CompareTo(other.Indices[i]);
            return Length.CompareTo(other.Length);
        }

        public override bool Equals(object obj) { return obj is GH_Path && CompareTo((GH_Path)obj) == 0; }

        public override int GetHashCode() { return Indices.Aggregate(17, (h, i) => h * 31 + i); }

        public override string ToString() { return "{" + string.Join(";", Indices) + "}"; }
    }

    public interface IGH_DataTree
    {
        IList<GH_Path> Paths { get; }

        IList get_Branch(GH_Path path);
    }

    public class GH_Structure<T> : IGH_DataTree
    {
        readonly List<GH_Path> paths = new List<GH_Path>();
        readonly List<List<T>> branches = new List<List<T>>();

        public IList<GH_Path> Paths { get { return paths; } }

        public List<List<T>> Branches { get { return branches; } }

        public List<T> get_DataList(GH_Path path)
        {
            int i = paths.IndexOf(path);
            return i < 0 ? null : branches[i];
        }

        public IList get_Branch(GH_Path path) { return get_DataList(path); }

        /// <summary>The branch at path, inserted in path order when it is new.</summary>
        public List<T> EnsurePath(GH_Path path)
        {
            int i = paths.IndexOf(path);
            if (i >= 0) return branches[i];
            i = paths.FindIndex(p => path.CompareTo(p) < 0);
            if (i < 0) i = paths.Count;
            paths.Insert(i, path);
            branches.Insert(i, new List<T>());
            return branches[i];
        }

        public void Append(T data, GH_Path path) { EnsurePath(path).Add(data); }

        public int DataCount { get { return branches.Sum(b => b.Count); } }
    }
}

namespace Grasshopper
{
    /// <summary>The tree that plug-in code builds; it shares the structure's path-ordered storage.</summary>
    public class DataTree<T> : GH_Structure<T>
    {
        public int BranchCount { get { return Branches.Count; } }

        /// <summary>The live list of the branch at this position.</summary>
        public List<T> Branch(int index) { return Branches[index]; }

        public void Add(T data, GH_Path path) { Append(data, path); }

        public void AddRange(IEnumerable<T> data, GH_Path path) { EnsurePath(path).AddRange(data); }
    }
}
