using System;
using System.Drawing;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;

namespace RenroVo.Tests
{
    public class DocumentComponentTests
    {
        public DocumentComponentTests() => Host.SetLicence(true, true);

        [Fact]
        public void BakeAddsTheGeometryToTheDocumentOnTheNamedLayerMadeOnce()
        {
            var doc = RhinoDoc.ActiveDoc;
            int objectCount = doc.Objects.Count();
            var bake = new BakeGeometryComponent().SolveWith(new Rhino.Geometry.Point(new Point3d(7, 7, 7)), "BakeLayer");
            Assert.Equal("Baking not activated.", Assert.Single(bake.Out(0)));
            Assert.Equal(objectCount, doc.Objects.Count());

            var ids = new[] { bake.SolveWith(null, null, true), bake.SolveWith(null, null, true) }
                .Select(c => Guid.Parse((string)Assert.Single(c.Out(0)))).ToList();

            Assert.Equal(objectCount + 2, doc.Objects.Count());
            foreach (var id in ids)
            {
                var baked = doc.Objects.Find(id);
                Assert.Equal("BakeLayer", doc.Layers[baked.Attributes.LayerIndex].Name);
                Assert.Equal(new Point3d(7, 7, 7), ((Rhino.Geometry.Point)baked.Geometry).Location);
            }
            Assert.Single(Enumerable.Range(0, doc.Layers.Count), i => doc.Layers[i].Name == "BakeLayer");
        }

        // OuterBlock holds a line and an instance of InnerBlock, raised by 3, which holds a point.
        // The outer instance sits at (10, 20, 0).
        private static (InstanceObject Instance, Curve Line) PutBlocksIntoDocument()
        {
            var doc = RhinoDoc.ActiveDoc;
            var point = new Rhino.Geometry.Point(new Point3d(1, 2, 0));
            var line = new Curve(new[] { new Point3d(0, 0, 0), new Point3d(5, 0, 0) });
            var inner = new InstanceDefinition("InnerBlock", new[] { new RhinoObject(point, null) });
            var nested = new InstanceObject(inner) { InstanceXform = Transform.Translation(0, 0, 3) };
            var outer = new InstanceDefinition("OuterBlock", new[] { new RhinoObject(line, null), nested });
            doc.InstanceDefinitions.Add(inner);
            doc.InstanceDefinitions.Add(outer);
            var instance = new InstanceObject(outer) { InstanceXform = Transform.Translation(10, 20, 0) };
            doc.Objects.Add(instance);
            return (instance, line);
        }

        [Fact]
        public void BlockExpandsByNameAndByGuidWhereTheInstancesSitWithNestedNamesBeforeTheirParent()
        {
            var (instance, line) = PutBlocksIntoDocument();
            var block = new BlockSelectorComponent();

            block.SolveWith(null, new[] { "OuterBlock" }, true);
            Assert.Same(line, block.Out(0)[0]);
            Assert.Equal(new[] { "Curve 0,0,0 5,0,0", "Point 1,2,3" }, block.Out(0).Select(g => g.ToString()));
            Assert.Equal(new object[] { "InnerBlock", "OuterBlock" }, block.Out(1));

            block.SolveWith(null, null, false);
            Assert.Equal(new object[] { line }, block.Out(0));
            Assert.Equal(new object[] { "OuterBlock" }, block.Out(1));

            block.SolveWith(new[] { instance.Id.ToString() }, null, false);
            Assert.Equal(new[] { "Curve 10,20,0 15,20,0", "TextDot InnerBlock 10,20,3" }, block.Out(0).Select(g => g.ToString()));
            Assert.Equal(new object[] { "OuterBlock" }, block.Out(1));

            block.SolveWith(null, null, true);
            Assert.Equal(new[] { "Curve 10,20,0 15,20,0", "Point 11,22,3" }, block.Out(0).Select(g => g.ToString()));
            Assert.Equal(new object[] { "InnerBlock", "OuterBlock" }, block.Out(1));
            Assert.Equal("Curve 0,0,0 5,0,0", line.ToString());
            Assert.Empty(block.Errors().Concat(block.Warnings()));
        }

        [Fact]
        public void BlockReportsBadGuidsMissingBlocksAndNoInput()
        {
            var doc = RhinoDoc.ActiveDoc;
            Guid plain = doc.Objects.Add(new Rhino.Geometry.Point(new Point3d(-3, -3, 0)), new ObjectAttributes());
            var block = new BlockSelectorComponent().SolveWith(new[] { "not-a-guid", plain.ToString() }, null);
            Assert.Equal(new[] { "GUID格式无效。" }, block.Errors());
            Assert.Equal(new[] { $"GUID '{plain}' 无法对应到一个存在的块实例。" }, block.Warnings());

            block.SolveWith(new string[0], new[] { "NoSuchBlock" });
            Assert.Equal(new[] { "块名称 'NoSuchBlock' 无法对应到一个存在的块定义。" }, block.Warnings());

            block.Params.Input[1].Data.Clear();
            block.SolveWith();
            Assert.Equal(new[] { "请提供GUIDs或块名称。" }, block.Warnings());
            Assert.Empty(block.Out(0));
        }

        [Fact]
        public void AttributesOfTheMatchingDocumentObject()
        {
            var doc = RhinoDoc.ActiveDoc;
            int layer = doc.Layers.Add(new Layer { Name = "Steel", Color = Color.Blue });
            int material = doc.Materials.Add(new Material { Name = "Iron" });
            var beam = new Curve(new[] { new Point3d(100, 100, 0), new Point3d(103, 104, 0) });
            doc.Objects.Add(new RhinoObject(beam, new ObjectAttributes { LayerIndex = layer, MaterialIndex = material }) { Name = "Beam" });
            var column = new Curve(new[] { new Point3d(200, 100, 0), new Point3d(200, 100, 9) });
            doc.Objects.Add(new RhinoObject(column, new ObjectAttributes { LayerIndex = layer }) { Name = "Column" });

            var attributes = new GetObjectAttributesComponent().SolveWith(beam.DuplicateCurve());
            Assert.Equal(new object[] { "Beam", "Steel", Color.Blue, "Iron" }, Enumerable.Range(0, 4).Select(i => Assert.Single(attributes.Out(i))));

            attributes.SolveWith(column.DuplicateCurve());
            Assert.Equal(new object[] { "Column", "无材质" }, new[] { attributes.Out(0)[0], attributes.Out(3)[0] });

            attributes.SolveWith(new Curve(new[] { new Point3d(100, 100, 0), new Point3d(103, 104.01, 0) }));
            Assert.Equal(new[] { "未找到对应的 Rhino 对象!" }, attributes.Warnings());
            Assert.Empty(attributes.Out(0));
        }
    }
}
