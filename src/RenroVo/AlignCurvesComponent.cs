/*
 * Makes closed curves run the same way round relative to a chosen plane. Each curve that reads
 * clockwise as seen from the plane is replaced by a reversed copy. Every other curve, including
 * counterclockwise ones and any whose orientation the call does not report as clockwise, is passed
 * through unchanged. The output keeps the input order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace RenroVo
{
    public class AlignCurvesComponent : GH_Component
    {
        public AlignCurvesComponent()
          : base("曲线方向统一", "Align", "根据选择的工作平面统一曲线方向", "CYJ", "穿云箭")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("曲线输入", "C", "选取输入曲面", GH_ParamAccess.list);
            // Defaulting to WorldXY means GetData still succeeds when nothing is connected, so the
            // plane is effectively optional.
            pManager.AddPlaneParameter("工作平面", "P", "选取工作平面", GH_ParamAccess.item, Plane.WorldXY); // 设置默认值为WorldXY平面
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Aligned Curves", "AC", "Aligned curves", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
                        // Without a licence the component stops before reading its inputs and
                        // leaves the output empty.
                        if (!QuateTia.GH_PluginLicenseManager.IsLicensed())
            {
                               AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "插件未激活，请激活插件后使用。"); return; 
                                
                }
            
            List<Curve> curves = new List<Curve>();
            Plane workPlane = Plane.WorldXY;

            if (!DA.GetDataList(0, curves)) return;
            if (!DA.GetData(1, ref workPlane)) return;

            List<Curve> alignedCurves = AlignCurves(curves, workPlane);
            DA.SetDataList(0, alignedCurves);
        }

        private List<Curve> AlignCurves(List<Curve> curves, Plane workPlane)
        {
            List<Curve> alignedCurves = new List<Curve>();
            
            foreach (var curve in curves)
            {
                // The orientation is judged as seen from the work plane, so flipping the plane's
                // normal makes the same curve read the other way.
                if (curve.ClosedCurveOrientation(workPlane) == CurveOrientation.Clockwise)
                {
                    // The curve is reversed on a duplicate so that the incoming curve's direction
                    // is not changed upstream.
                    Curve reversed = curve.DuplicateCurve();
                    reversed.Reverse();
                    alignedCurves.Add(reversed);
                }
                else
                {
                    alignedCurves.Add(curve);
                }
            }

            return alignedCurves;
        }
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return CYJ_R7.Properties.Resources.cyj_qxty;
            }
        }
        /// <summary>
        /// Saved definitions refer to the component by this GUID.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("B0A3E6DA-5E5B-40C1-9C92-4A5C7306E8A7"); }
        }
    }
}
