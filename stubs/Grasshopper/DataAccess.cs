// Plain stand-in for Grasshopper (the host program that loads this plug-in), written for this project.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool GetDataTree<T>(int index, out GH_Structure<T> tree);
        bool SetData(int index, object data);
        bool SetDataList(int index, IEnumerable data);
        bool SetDataTree<T>(int index, DataTree<T> tree);
    }

    /// <summary>
    /// Hands a component the data of its own parameters. A Get returns false and leaves its
    /// target alone when the input holds no data or none of it converts.
    /// </summary>
    internal class GH_DataAccess : IGH_DataAccess
    {
        private readonly GH_Component component;

        public GH_DataAccess(GH_Component component)
        {
            this.component = component;
        }

        private List<T> Items<T>(int index)
        {
            var items = new List<T>();
            foreach (var value in component.Params.Input[index].Data)
            {
                if (TryConvert(value, out T item)) items.Add(item);
            }
            return items;
        }

        private static bool TryConvert<T>(object value, out T item)
        {
            object converted = value;
            if (value is GeometryBase geometry && typeof(T) == typeof(IGH_GeometricGoo)) converted = new GH_GeometricGoo(geometry);
            else if (value is Curve curve && typeof(T) == typeof(GH_Curve)) converted = new GH_Curve(curve);
            else if (value is int number && typeof(T) == typeof(double)) converted = (double)number;
            else if (value is double real && typeof(T) == typeof(int)) converted = (int)System.Math.Round(real);
            if (converted is T result)
            {
                item = result;
                return true;
            }
            item = default(T);
            return false;
        }

        public bool GetData<T>(int index, ref T destination)
        {
            var items = Items<T>(index);
            if (items.Count == 0) return false;
            destination = items[0];
            return true;
        }

        public bool GetDataList<T>(int index, List<T> list)
        {
            var items = Items<T>(index);
            list.AddRange(items);
            return items.Count > 0;
        }

        /// <summary>
        /// Puts every item into a single branch at path {0}, unlike Grasshopper, which hands over
        /// the input's own branches and paths.
        /// </summary>
        public bool GetDataTree<T>(int index, out GH_Structure<T> tree)
        {
            tree = new GH_Structure<T>();
            var items = Items<T>(index);
            if (items.Count == 0) return false;
            tree.AppendRange(items, new GH_Path(0));
            return true;
        }

        public bool SetData(int index, object data)
        {
            var output = component.Params.Output[index].Data;
            output.Clear();
            output.Add(data);
            return true;
        }

        public bool SetDataList(int index, IEnumerable data)
        {
            var output = component.Params.Output[index].Data;
            output.Clear();
            output.AddRange(data.Cast<object>());
            return true;
        }

        /// <summary>
        /// Flattens the tree into one list and drops its paths, unlike Grasshopper, which keeps the
        /// output's tree structure.
        /// </summary>
        public bool SetDataTree<T>(int index, DataTree<T> tree) => SetDataList(index, tree.AllData());
    }
}
