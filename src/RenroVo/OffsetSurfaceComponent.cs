/*
 * Offsets a surface by a distance, optionally on both sides, and can close the result into a
 * solid. SolveInstance checks the license and builds one or two offset surfaces as breps. When a
 * solid is requested, it lofts straight side walls between matching edge curves of two breps and
 * joins all pieces at a tolerance of 0.01. If the edge counts differ or joining yields nothing,
 * the separate surfaces are output unchanged.
 */
using Grasshopper.Kernel;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace RenroVo
{
    public class OffsetSurfaceComponent : GH_Component
    {
        public OffsetSurfaceComponent()
            : base("偏移曲面", "OffsetSrf", "偏移曲面并可选择双向偏移和生成实体", "CYJ", "穿云箭")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddSurfaceParameter("Surface", "S", "输入的曲面", GH_ParamAccess.item);
            pManager.AddNumberParameter("Distance", "D", "偏移距离", GH_ParamAccess.item, 1.0);
            pManager.AddBooleanParameter("Both Sides", "B", "是否双向偏移", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Create Solid", "C", "是否生成实体", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("Result", "R", "偏移后的曲面或生成的实体", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!QuateTia.GH_PluginLicenseManager.IsLicensed())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "插件未激活，请激活插件后使用。");
                return;
            }

            Surface surface = null;
            double distance = 1.0;
            bool bothSides = false;
            bool createSolid = false;

            if (!DA.GetData(0, ref surface)) return;
            if (!DA.GetData(1, ref distance)) return;
            if (!DA.GetData(2, ref bothSides)) return;
            if (!DA.GetData(3, ref createSolid)) return;

            List<Brep> resultBreps = new List<Brep>();

            // 单向偏移
            Surface offsetSurface = surface.Offset(distance, 0.01);
            // Offset returns null when it fails; nothing is added then, so the list may end up
            // empty or hold only the opposite side.
            if (offsetSurface != null)
            {
                resultBreps.Add(offsetSurface.ToBrep());
            }

            // 双向偏移
            if (bothSides)
            {
                Surface oppositeSurface = surface.Offset(-distance, 0.01);
                if (oppositeSurface != null)
                {
                    resultBreps.Add(oppositeSurface.ToBrep());
                }
            }

            // 生成实体
            if (createSolid)
            {
                // With both sides, the solid spans from -distance to +distance, twice the distance
                // thick, and the original surface is not part of it. Example: distance 1 gives a
                // wall from -1 to +1 along the normal.
                if (bothSides && resultBreps.Count == 2)
                {
                    Brep brep1 = resultBreps[0];
                    Brep brep2 = resultBreps[1];

                    List<Brep> breps = new List<Brep> { brep1, brep2 };

                    Curve[] edges1 = brep1.DuplicateEdgeCurves();
                    Curve[] edges2 = brep2.DuplicateEdgeCurves();

                    // Side walls pair edges by index, so both edge lists are taken to come out in
                    // corresponding order. If the counts differ, no solid is attempted.
                    if (edges1.Length == edges2.Length)
                    {
                        for (int i = 0; i < edges1.Length; i++)
                        {
                            // Each straight loft between two corresponding edges forms one side
                            // face; only the first brep of the loft result is used.
                            Brep loftBrep = Brep.CreateFromLoft(new List<Curve> { edges1[i], edges2[i] }, Point3d.Unset, Point3d.Unset, LoftType.Straight, false)[0];
                            breps.Add(loftBrep);
                        }

                        // Joining the two faces and all side walls at 0.01 gives the solid where
                        // edges meet. Only the first joined brep replaces the offsets.
                        Brep[] solidBreps = Brep.JoinBreps(breps, 0.01);

                        if (solidBreps.Length > 0)
                        {
                            resultBreps.Clear();
                            resultBreps.Add(solidBreps[0]);
                        }
                    }
                }
                else if (resultBreps.Count == 1)
                {
                    Brep originalBrep = surface.ToBrep();
                    Brep offsetBrep = resultBreps[0];

                    List<Brep> breps = new List<Brep> { originalBrep, offsetBrep };

                    Curve[] edges1 = originalBrep.DuplicateEdgeCurves();
                    Curve[] edges2 = offsetBrep.DuplicateEdgeCurves();

                    if (edges1.Length == edges2.Length)
                    {
                        for (int i = 0; i < edges1.Length; i++)
                        {
                            Brep loftBrep = Brep.CreateFromLoft(new List<Curve> { edges1[i], edges2[i] }, Point3d.Unset, Point3d.Unset, LoftType.Straight, false)[0];
                            breps.Add(loftBrep);
                        }

                        Brep[] solidBreps = Brep.JoinBreps(breps, 0.01);

                        if (solidBreps.Length > 0)
                        {
                            resultBreps.Clear();
                            resultBreps.Add(solidBreps[0]);
                        }
                    }
                }
            }

            DA.SetDataList(0, resultBreps);
        }
        protected override System.Drawing.Bitmap Icon => CYJ_R7.Properties.Resources.cyj_qmpy;

        public override Guid ComponentGuid => new Guid("F9A9D7A1-85B4-4E89-8996-6C8C4B82E19A");
    }
}
