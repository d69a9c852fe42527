using System;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry.Intersect;
using Grasshopper.Kernel.Types;
using System.Windows.Forms;
using RenroVo;

namespace RenroVo
{
    /// <summary>
    /// Bakes one geometry item into the active document on a named layer, creating the layer on
    /// demand, but only while the button input is true.
    /// </summary>
    public class BakeGeometryComponent : GH_Component
    {
        // Constructor: Name, NickName, Description, Category, Subcategory
        public BakeGeometryComponent()
            : base("烘焙", "BakeGeom", "将所选构件烘焙到指定图层", "DRARITRA", "穿云箭") { }

        // Register input parameters
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGeometryParameter("输入构件", "G", "输入需要烘焙的构件", GH_ParamAccess.item);
            // The default applies only when the input is unconnected; an empty string supplied
            // upstream is passed through to the layer lookup.
            pManager.AddTextParameter("图层", "L", "烘焙到的图层名称", GH_ParamAccess.item, "Bake"); // 默认图层为 "Bake"
            pManager.AddBooleanParameter("按钮", "B", "确认烘焙按钮", GH_ParamAccess.item, false); // 按钮参数
        }

        // Register output parameters
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Rhino Object ID", "ID", "The Rhino document object ID", GH_ParamAccess.item); // Output object ID
        }

        // Solve instance
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Check plugin license status
            if (!QuateTia.GH_PluginLicenseManager.IsLicensed())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "插件未激活，请激活插件后使用。");
                return;
            }

            IGH_GeometricGoo geometry = null;
            string layerName = "";
            bool isButtonPressed = false;

            // Retrieve input parameters
            if (!DA.GetData(0, ref geometry)) return;
            if (!DA.GetData(1, ref layerName)) return;
            if (!DA.GetData(2, ref isButtonPressed)) return;

            if (!isButtonPressed)
            {
                // The ID output doubles as a status channel, so downstream consumers may receive
                // plain text instead of a GUID.
                DA.SetData(0, "Baking not activated.");
                return;
            }

            // Convert GH geometry to Rhino geometry
            GeometryBase rhinoGeometry = null;
            // GeometryBase is tried first and covers most goo types; the later casts handle
            // values, such as a bare Point3d, that do not convert to GeometryBase directly.
            if (geometry.CastTo(out rhinoGeometry))
            {
                BakeGeometry(rhinoGeometry, layerName, DA);
            }
            else if (geometry.CastTo(out Point3d point))
            {
                BakeGeometry(new Rhino.Geometry.Point(point), layerName, DA);
            }
            else if (geometry.CastTo(out Curve curveGeom))
            {
                BakeGeometry(curveGeom, layerName, DA);
            }
            else if (geometry.CastTo(out TextEntity text))
            {
                BakeGeometry(text, layerName, DA);
            }
            else
            {
                DA.SetData(0, "Invalid geometry.");
            }
        }

        // Bake geometry to Rhino
        private void BakeGeometry(GeometryBase geometry, string layerName, IGH_DataAccess DA)
        {
            // Get or create the layer
            int layerIndex = EnsureLayer(RhinoDoc.ActiveDoc, layerName);
            if (layerIndex < 0)
            {
                DA.SetData(0, "Invalid layer.");
                return;
            }

            // Create ObjectAttributes and set the layer index
            ObjectAttributes attributes = new ObjectAttributes();
            attributes.LayerIndex = layerIndex;

            // Add the object to Rhino document with specified attributes
            var guid = RhinoDoc.ActiveDoc.Objects.Add(geometry, attributes);

            // Objects.Add returns Guid.Empty when the document rejects the geometry, and that
            // empty ID is output without a message.
            DA.SetData(0, guid.ToString());
        }

        // Ensure the specified layer exists and return its index
        private int EnsureLayer(RhinoDoc doc, string layerName)
        {
            // Lookup is by plain name, so a sublayer is matched only if FindName resolves the
            // given string to it.
            Layer layer = doc.Layers.FindName(layerName);

            if (layer == null)
            {
                // If the layer does not exist, create a new one
                layer = new Layer();
                layer.Name = layerName;
                // A failed add yields a negative index, which BakeGeometry reports instead of
                // baking.
                return doc.Layers.Add(layer);
            }

            return layer.Index;
        }

        // Component GUID
        public override Guid ComponentGuid => new Guid("4F7E8077-C3A2-43CF-99D5-0002D1A8B182");

        protected override System.Drawing.Bitmap Icon => DRARITRA_R7.Properties.Resources.draritra_hp;
    }
}
