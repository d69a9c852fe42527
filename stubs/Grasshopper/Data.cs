// Plain stand-in for Grasshopper (the host program that loads this plug-in), written for this project.
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Data
{
    public class GH_Path
    {
        public GH_Path(params int[] indices)
        {
            Indices = indices;
        }

        private int[] Indices { get; }

        public override bool Equals(object obj) => obj is GH_Path other && Indices.SequenceEqual(other.Indices);

        public override int GetHashCode() => Indices.Aggregate(17, (hash, i) => hash * 31 + i);
    }

    /// <summary>
    /// Branches of items, each under a path; paths and items keep the order they were added in.
    /// </summary>
    public class GH_Structure<T>
    {
        private readonly Dictionary<GH_Path, List<T>> branches = new Dictionary<GH_Path, List<T>>();

        public List<GH_Path> Paths { get; } = new List<GH_Path>();

        public bool IsEmpty => branches.Values.All(branch => branch.Count == 0);

        public List<T> get_Branch(GH_Path path) => branches.TryGetValue(path, out var branch) ? branch : null;

        public void AppendRange(IEnumerable<T> items, GH_Path path)
        {
            if (!branches.ContainsKey(path))
            {
                branches[path] = new List<T>();
                Paths.Add(path);
            }
            branches[path].AddRange(items);
        }

        public List<T> AllData() => Paths.SelectMany(path => branches[path]).ToList();
    }
}

namespace Grasshopper
{
    public class DataTree<T> : GH_Structure<T>
    {
        public void Add(T data, GH_Path path) => AppendRange(new[] { data }, path);
    }
}

namespace Grasshopper.Kernel.Types
{
    public interface IGH_GeometricGoo
    {
        bool CastTo<Q>(out Q target);
    }

    /// <summary>
    /// Wraps a geometry handed to a component that asks for IGH_GeometricGoo.
    /// </summary>
    public class GH_GeometricGoo : IGH_GeometricGoo
    {
        public GH_GeometricGoo(GeometryBase value)
        {
            Value = value;
        }

        public GeometryBase Value { get; }

        public bool CastTo<Q>(out Q target)
        {
            if (Value is Q result)
            {
                target = result;
                return true;
            }
            target = default(Q);
            return false;
        }
    }

    public class GH_Curve
    {
        public GH_Curve(Curve value)
        {
            Value = value;
        }

        public Curve Value { get; }
    }
}
