// Plain stand-in for Rhino's RhinoCommon (the CAD host), written for this project: the document and its tables.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino
{
    public class RhinoDoc
    {
        private static RhinoDoc active;

        private RhinoDoc()
        {
            Layers.Add(new Layer { Name = "Default" });
        }

        public static RhinoDoc ActiveDoc => active ?? (active = new RhinoDoc());

        public double ModelAbsoluteTolerance { get; } = 0.001;
        public ObjectTable Objects { get; } = new ObjectTable();
        public LayerTable Layers { get; } = new LayerTable();
        public MaterialTable Materials { get; } = new MaterialTable();
        public InstanceDefinitionTable InstanceDefinitions { get; } = new InstanceDefinitionTable();
    }
}

namespace Rhino.DocObjects
{
    public class ObjectTable : IEnumerable<RhinoObject>
    {
        private readonly List<RhinoObject> objects = new List<RhinoObject>();

        // The document keeps its own copy of the geometry; null geometry is rejected with Guid.Empty.
        public Guid Add(GeometryBase geometry, ObjectAttributes attributes) =>
            geometry == null ? Guid.Empty : Add(new RhinoObject(geometry.Duplicate(), attributes));

        public Guid Add(RhinoObject obj)
        {
            objects.Add(obj);
            return obj.Id;
        }

        public RhinoObject Find(Guid id) => objects.FirstOrDefault(o => o.Id == id);

        public IEnumerator<RhinoObject> GetEnumerator() => objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class RhinoObject
    {
        public RhinoObject(GeometryBase geometry, ObjectAttributes attributes)
        {
            Geometry = geometry;
            Attributes = attributes ?? new ObjectAttributes();
        }

        public Guid Id { get; } = Guid.NewGuid();
        public GeometryBase Geometry { get; }
        public ObjectAttributes Attributes { get; }
        public string Name { get; set; }
    }

    public class InstanceObject : RhinoObject
    {
        public InstanceObject(InstanceDefinition definition) : base(new Rhino.Geometry.Point(Point3d.Origin), null)
        {
            InstanceDefinition = definition;
        }

        public InstanceDefinition InstanceDefinition { get; }

        // Places the definition's geometry; the identity unless set.
        public Transform InstanceXform { get; set; } = Transform.Translation(0, 0, 0);
        public Point3d InsertionPoint => InstanceXform.Apply(Point3d.Origin);
    }

    public class InstanceDefinition
    {
        private readonly RhinoObject[] objects;

        public InstanceDefinition(string name, IEnumerable<RhinoObject> objects)
        {
            Name = name;
            this.objects = objects.ToArray();
        }

        public string Name { get; }
        public RhinoObject[] GetObjects() => (RhinoObject[])objects.Clone();
    }

    public class InstanceDefinitionTable
    {
        private readonly List<InstanceDefinition> definitions = new List<InstanceDefinition>();

        public InstanceDefinition Find(string name) => definitions.FirstOrDefault(d => d.Name == name);

        public int Add(InstanceDefinition definition)
        {
            definitions.Add(definition);
            return definitions.Count - 1;
        }
    }

    public class ObjectAttributes
    {
        public int LayerIndex { get; set; }
        public int MaterialIndex { get; set; } = -1;

        public Color DrawColor(RhinoDoc document) => document.Layers[LayerIndex].Color;
    }

    public class Layer
    {
        public string Name { get; set; }
        public int Index { get; set; }
        public Color Color { get; set; } = Color.Black;
    }

    public class LayerTable
    {
        private readonly List<Layer> layers = new List<Layer>();

        public Layer this[int index] => layers[index];
        public int Count => layers.Count;

        public Layer FindName(string name) => layers.FirstOrDefault(l => l.Name == name);

        public int Add(Layer layer)
        {
            layer.Index = layers.Count;
            layers.Add(layer);
            return layer.Index;
        }
    }

    public class Material
    {
        public string Name { get; set; }
    }

    public class MaterialTable
    {
        private readonly List<Material> materials = new List<Material>();

        public Material this[int index] => materials[index];

        public int Add(Material material)
        {
            materials.Add(material);
            return materials.Count - 1;
        }
    }
}
