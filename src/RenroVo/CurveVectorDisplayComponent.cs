/*
 * Draws red tangent arrows along every curve of a data tree and has no outputs. SolveInstance
 * samples each curve into the points and vectors fields, which are parallel lists read by
 * DrawViewportWires, and then asks for a redraw. DrawViewportWires draws one arrow for each index,
 * from the point along its vector. The fields persist between solutions, so each solve clears them
 * first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Grasshopper.Kernel.Parameters;
using QuateTia;


namespace RenroVo
{
    public class CurveVectorDisplayComponent : GH_Component
    {
        /// <summary>
        /// The points and vectors lists are always filled together, so index i of each belongs to
        /// the same arrow.
        /// </summary>
        private List<Point3d> points;
        private List<Vector3d> vectors;
        /// <summary>
        /// Overwritten by input S on every solve; because the tangents are unitized, this value is
        /// the length of each arrow.
        /// </summary>
        private double arrowSize = 1.0; // 箭头大小

        public CurveVectorDisplayComponent()
          : base("显示曲线方向", "CurveVecDisp", "在曲线上显示方向箭头", "CYJ", "穿云箭")
        {
            points = new List<Point3d>();
            vectors = new List<Vector3d>();
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Tree access brings in every branch in one call, and all branches are drawn alike.
            pManager.AddCurveParameter("Curves", "C", "输入的曲线", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("Density", "D", "箭头密度", GH_ParamAccess.item, 10);
            pManager.AddNumberParameter("Arrow Size", "S", "箭头大小", GH_ParamAccess.item, 1.0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // No output parameters
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
                        if (!QuateTia.GH_PluginLicenseManager.IsLicensed())
            {
                               AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "插件未激活，请激活插件后使用。"); return; 
                                
                }
            
            int density = 10; // 默认密度为10
            // When nothing is connected or the tree is empty, the lists are cleared and the
            // preview expired so arrows from an earlier solve disappear.
            bool hasInput = DA.GetDataTree(0, out GH_Structure<GH_Curve> curves) && !curves.IsEmpty;

            if (!hasInput)
            {
                points.Clear();
                vectors.Clear();
                ExpirePreview(true);
                return;
            }

            points.Clear();
            vectors.Clear();

            // These reads happen after clearing, so if either fails the preview ends up empty
            // rather than stale.
            if (!DA.GetData(1, ref density)) return;
            if (!DA.GetData(2, ref arrowSize)) return;

            foreach (var path in curves.Paths)
            {
                var curvesBranch = curves.get_Branch(path);
                foreach (GH_Curve ghCurve in curvesBranch)
                {
                    if (ghCurve == null || ghCurve.Value == null)
                        continue;

                    Curve curve = ghCurve.Value;

                    // The domain is split into density equal steps of normalized parameter, not of
                    // arc length. For example, a density of 10 on domain [0, 5] samples t = 0,
                    // 0.5, …, 5. Both ends of each step are added, so every interior sample is
                    // drawn twice and a curve gets 2 × density arrows. A density of zero or less
                    // draws nothing.
                    for (int i = 0; i < density; i++)
                    {
                        double t1 = curve.Domain.ParameterAt(i / (double)density);
                        double t2 = curve.Domain.ParameterAt((i + 1) / (double)density);

                        Point3d point1 = curve.PointAt(t1);
                        Point3d point2 = curve.PointAt(t2);

                        Vector3d tangent1 = curve.TangentAt(t1);
                        Vector3d tangent2 = curve.TangentAt(t2);

                        // Unitizing makes the arrow length depend on arrowSize alone, not on how
                        // fast the curve is parameterized.
                        tangent1.Unitize();
                        tangent2.Unitize();

                        points.Add(point1);
                        vectors.Add(tangent1 * arrowSize);

                        points.Add(point2);
                        vectors.Add(tangent2 * arrowSize);
                    }
                }
            }

            // Expiring the preview makes the viewport redraw with the freshly filled lists.
            ExpirePreview(true);
        }

        /// <summary>
        /// Draws from the cached fields rather than from the inputs, so the arrows shown are those
        /// of the last solve.
        /// </summary>
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            base.DrawViewportWires(args);

            for (int i = 0; i < points.Count; i++)
            {
                var point = points[i];
                var vector = vectors[i];

                args.Display.DrawArrow(new Line(point, point + vector), Color.Red);
            }
        }
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return CYJ_R7.Properties.Resources.cyj_qxfx;
            }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("A1A94D54-BFAB-4D1E-AE54-2C0B0D14A2C4"); }
        }
    }
}
