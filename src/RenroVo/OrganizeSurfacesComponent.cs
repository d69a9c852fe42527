/*
 * Stacks copies of breps upward along Y from zero in input order, leaving a chosen gap between
 * each box's top and the next box's bottom. It then shifts every copy so that their box centres
 * share one X. OrganizeSurfaces works in two passes: the first stacks duplicates by Y, and the
 * second finds the largest centre X and moves each brep to it while recomputing the same Y
 * stacking. A single brep is returned as it came in, unmoved.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace RenroVo
{
    public class OrganizeSurfacesComponent : GH_Component
    {
        public OrganizeSurfacesComponent()
          : base("曲面排布", "Organize", "把所选曲竖向对齐，竖向等布", "CYJ", "穿云箭")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Surfaces", "S", "Surfaces to organize", GH_ParamAccess.list);
            // With the default of 0 the boxes touch; a negative value makes them overlap by that
            // amount.
            pManager.AddNumberParameter("Y Spacing", "Y", "Vertical spacing between surfaces", GH_ParamAccess.item, 0.0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("Organized Surfaces", "OS", "Organized surfaces", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
                     
                       if (!QuateTia.GH_PluginLicenseManager.IsLicensed())
            {
                               AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "插件未激活，请激活插件后使用。"); return; 
                                
                }
            
            List<Brep> surfaces = new List<Brep>();
            double ySpacing = 0.0;

            if (!DA.GetDataList(0, surfaces)) return;
            if (!DA.GetData(1, ref ySpacing)) return;

            // With exactly one brep there is nothing to stack against, so the input is passed
            // straight through.
            if (surfaces.Count == 1)
            {
                DA.SetDataList(0, surfaces);
            }
            else
            {
                List<Brep> organizedSurfaces = OrganizeSurfaces(surfaces, ySpacing);
                DA.SetDataList(0, organizedSurfaces);
            }
        }

        private List<Brep> OrganizeSurfaces(List<Brep> surfaces, double ySpacing)
        {
            List<Brep> organizedSurfaces = new List<Brep>();

            // 先为每个曲面应用y轴向间距并更新其边界框
            double yOffset = 0.0;
            foreach (var surface in surfaces)
            {
                BoundingBox bbox = surface.GetBoundingBox(true);
                double surfaceHeight = bbox.Max.Y - bbox.Min.Y;

                // Subtracting Min.Y puts the box's bottom on the running offset. For example,
                // heights of 2 and 3 with a spacing of 1 place the first box from 0 to 2 and the
                // second from 3 to 6.
                double y = yOffset - bbox.Min.Y;
                Transform moveVertical = Transform.Translation(0, y, 0);
                // The brep is duplicated before moving so that the input breps stay where they
                // are.
                Brep verticallyMovedSurface = surface.DuplicateBrep();
                verticallyMovedSurface.Transform(moveVertical);
                organizedSurfaces.Add(verticallyMovedSurface);

                yOffset += surfaceHeight + ySpacing; // 应用y向间距
            }

            // 等中心X坐标计算
            double maxCenterX = 0.0;
            // Because the running maximum starts at 0, the shared X is the largest box centre X or
            // 0, whichever is greater.
            foreach (var surface in organizedSurfaces)
            {
                BoundingBox bbox = surface.GetBoundingBox(true);
                double centerX = (bbox.Max.X + bbox.Min.X) / 2.0;
                if (centerX > maxCenterX)
                {
                    maxCenterX = centerX;
                }
            }

            yOffset = 0.0;
            for (int i = 0; i < organizedSurfaces.Count; i++)
            {
                var surface = organizedSurfaces[i];
                BoundingBox bbox = surface.GetBoundingBox(true);
                double centerX = (bbox.Max.X + bbox.Min.X) / 2.0;

                // moveX brings the centre to the shared X. moveY repeats the first pass's stacking
                // from a restarted offset, so after that pass it is normally zero.
                double moveX = maxCenterX - centerX;
                double moveY = yOffset - bbox.Min.Y;
                Transform moveSurface = Transform.Translation(moveX, moveY, 0);
                surface.Transform(moveSurface);
                organizedSurfaces[i] = surface;

                // The offset uses the box taken before this move; a shift in X does not change the
                // height.
                yOffset += bbox.Max.Y - bbox.Min.Y + ySpacing;
            }

            return organizedSurfaces;
        }

        /// <summary>
        /// Returns a copy of the edge with the greatest length. Ties keep the first edge found, and
        /// the result is null when there are no edges or every edge has zero length.
        /// </summary>
        private Curve GetLongestEdge(Brep surface)
        {
            Curve longestEdge = null;
            double maxLength = 0.0;

            foreach (BrepEdge edge in surface.Edges)
            {
                double length = edge.GetLength();
                if (length > maxLength)
                {
                    maxLength = length;
                    longestEdge = edge.DuplicateCurve();
                }
            }

            return longestEdge;
        }
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return CYJ_R7.Properties.Resources.cyj_pb;
            }
        }
        public override Guid ComponentGuid
        {
            // Saved definitions refer to the component by this GUID.
            get { return new Guid("AA51F1FA-F613-4086-995E-BCBDEEF729FC"); }
        }
    }
}
