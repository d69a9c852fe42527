/*
 * Finds the Rhino document object whose geometry has nearly the same bounding box as the input,
 * then outputs that object's name, layer name, display color and material name. The match compares
 * only bounding box corners within the model's absolute tolerance. The first object in document
 * order that passes is taken, so a different object with the same extents can be returned instead
 * of the intended one.
 */
using System;
using Grasshopper.Kernel;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System.Drawing;

namespace RenroVo
{
    public class GetObjectAttributesComponent : GH_Component
    {
        public GetObjectAttributesComponent()
            : base("获取对象属性", "属性获取", "提取 Rhino 对象的属性。", "DRARITRA", "穿云箭") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("几何体", "G", "查找对应 Rhino 对象的几何体", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("名称", "N", "对象名称", GH_ParamAccess.item);
            pManager.AddTextParameter("图层", "L", "图层名称", GH_ParamAccess.item);
            pManager.AddColourParameter("颜色", "C", "显示颜色", GH_ParamAccess.item);
            pManager.AddTextParameter("材质", "M", "材质名称", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!QuateTia.GH_PluginLicenseManager.IsLicensed())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "插件未激活，请激活插件后使用。");
                return;
            }

            GeometryBase inputGeom = null;

            if (!DA.GetData(0, ref inputGeom))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "未输入几何体!");
                return;
            }

            RhinoDoc doc = RhinoDoc.ActiveDoc;
            RhinoObject matchingObject = null;

            // 遍历所有对象，找到几何体与输入几何体匹配的对象
            BoundingBox inputBoundingBox = inputGeom.GetBoundingBox(accurate: true);
            // Each corner may differ by up to this distance; with a tolerance of 0.01, Min points
            // 0.005 apart still match if the Max points are also within 0.01.
            double tolerance = doc.ModelAbsoluteTolerance; // 模型绝对公差

            foreach (var obj in doc.Objects)
            {
                var objBoundingBox = obj.Geometry.GetBoundingBox(accurate: true);

                // 判断对象的包围盒是否近似相同
                bool areBoundingBoxesSimilar = IsAlmostEqual(inputBoundingBox, objBoundingBox, tolerance);

                if (areBoundingBoxesSimilar)
                {
                    matchingObject = obj;
                    // Stops at the first match, so later objects with the same box are never
                    // considered.
                    break;
                }
            }

            if (matchingObject == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "未找到对应的 Rhino 对象!");
                return;
            }

            // 提取对象的属性
            var objAttributes = matchingObject.Attributes;
            // DrawColor gives the color the object is displayed with, so a color taken from the
            // layer yields the layer's color rather than the attribute's own value.
            var drawColor = objAttributes.DrawColor(doc);
            // A negative material index means no material is assigned, and a fixed text is output
            // instead of a name.
            string materialName = objAttributes.MaterialIndex >= 0 ? doc.Materials[objAttributes.MaterialIndex].Name : "无材质";

            // 输出结果
            DA.SetData(0, matchingObject.Name);
            DA.SetData(1, doc.Layers[matchingObject.Attributes.LayerIndex].Name);
            DA.SetData(2, drawColor);
            DA.SetData(3, materialName);
        }

        /// <summary>
        /// Both the Min corners and the Max corners must lie within tolerance of each other,
        /// measured as straight-line distance between points rather than per axis.
        /// </summary>
        public bool IsAlmostEqual(BoundingBox box1, BoundingBox box2, double tolerance)
        {
            // 比较每个包围盒的最小和最大点是否在误差范围内相近
            return box1.Min.DistanceTo(box2.Min) <= tolerance && box1.Max.DistanceTo(box2.Max) <= tolerance;
        }

        protected override System.Drawing.Bitmap Icon => DRARITRA_R7.Properties.Resources.draritra_gjsx;

        public override Guid ComponentGuid => new Guid("0A6FC215-4EBA-4F49-B989-A5C235054884");
    }
}
