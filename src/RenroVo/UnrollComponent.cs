/*
 * Flattens one brep with RhinoCommon's Unroller, optionally carrying one curve along so that it
 * lands in the matching place on the flattened result. It outputs the flat pieces and any unrolled
 * curves. Nothing is set when the unroll returns null.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Drawing;

namespace RenroVo
{
    public class UnrollComponent : GH_Component
    {
        public UnrollComponent()
          : base("摊平曲面", "Unroll", "摊平曲面或者多重曲面，附着于预展开面上须跟随展开的曲线,使用方法见穿云箭GH“docs.plugin-site.example”", "CYJ", "穿云箭")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Surface", "S", "输入预展开的曲面", GH_ParamAccess.item);
            pManager.AddCurveParameter("Curve", "C", "附着于预展开面上须跟随展开的曲线", GH_ParamAccess.item);
            // Marking the curve input optional lets GetData return false without an error when
            // nothing is connected, which leaves hasCurve false.
            Params.Input[1].Optional = true; // 使曲线为可选项
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("UnRolled Surface", "Us", "展开后的曲面", GH_ParamAccess.list);
            pManager.AddCurveParameter("UnRolled Curve", "Uc", "摊平的结果匹配的曲线，若输入单独不能映射出结果，输出为空。", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
                        // Without a licence the component stops before reading its inputs and
                        // leaves both outputs empty.
                        if (!QuateTia.GH_PluginLicenseManager.IsLicensed())
            {
                               AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "插件未激活，请激活插件后使用。"); return; 
                                
                }
            
            Brep surface = null;
            Curve curve = null;

            if (!DA.GetData(0, ref surface)) return;
            bool hasCurve = DA.GetData(1, ref curve);

            Unroller unroller = new Unroller(surface);
            // Following geometry has to be added before PerformUnroll for it to be carried onto
            // the flattened result.
            if (hasCurve) unroller.AddFollowingGeometry(curve);

            // PerformUnroll returns the flat breps and fills the out arrays with the followed
            // curves, points and dots. Only a curve is added here, so only the curve array is
            // output.
            Brep[] unrolledSurfaces = unroller.PerformUnroll(out Curve[] unrolledCurves, out Point3d[] unrolledPoints, out TextDot[] unrolledDots);

            if (unrolledSurfaces != null)
            {
                DA.SetDataList(0, unrolledSurfaces);
                // Curves are output only together with surfaces, and only when the unroller
                // produced a curve array.
                if (unrolledCurves != null)
                {
                    DA.SetDataList(1, unrolledCurves);
                }
            }
        }

        public override Guid ComponentGuid
        {
            // Saved definitions refer to the component by this GUID.
            get { return new Guid("9EE99A2D-388F-4602-AD42-9770FCA4C4E5"); }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return CYJ_R7.Properties.Resources.cyj_tp;
            }
        }
    }
}
