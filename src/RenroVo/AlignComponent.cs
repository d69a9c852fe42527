/*
 * Moves copies of a list of geometry so that they line up with a target point or spread evenly
 * across their combined bounding box, with an integer type 0–7 choosing the rule. SolveInstance
 * checks the plugin licence and reads the inputs. It then builds one bounding box around every
 * item, duplicates each item and passes the copy, its index and the list count to AlignGeometry.
 * AlignGeometry sends Rhino point objects to AlignPoint and all other geometry to
 * AlignGenericGeometry. Both of those build a translation along X or Y only, so Z never changes,
 * and a type outside 0–7 leaves the vector zero, so the item comes out unmoved.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Grasshopper;
using Grasshopper.Kernel.Parameters;
using QuateTia;

namespace RenroVo
{
    public class AlignComponent : GH_Component
    {
        /// <summary>
        /// Sets the display name, nickname and description, and places the component under category
        /// "CYJ" and the given subcategory.
        /// </summary>
        public AlignComponent()
            : base("对齐", "align", "对齐几何体（线、曲面、实体、网格等的对齐操作）", "CYJ", "穿云箭")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // List access delivers the whole list in one SolveInstance call, which the combined
            // box and the index-based spacing both need.
            pManager.AddGeometryParameter("几何体", "G", "需要对齐的几何体", GH_ParamAccess.list);
            pManager.AddPointParameter("目标点", "P", "对齐的目标点", GH_ParamAccess.item);
            // Any integer is accepted; a value outside 0–7 matches no case in the switch
            // statements, so the items pass through unmoved.
            pManager.AddIntegerParameter("对齐类型", "T", "选择对齐类型: 0=左对齐 1=右对齐, 2=上对齐, 3=下对齐, 4=水平居中, 5=垂直居中, 6=水平等分, 7=垂直等分", GH_ParamAccess.item);
            // Defaults to 0, and any value not greater than zero makes types 6 and 7 compute the
            // spacing from the combined box instead.
            pManager.AddNumberParameter("等分/等距距离", "D", "自定义等分或等距的距离 (如果为空则计算)", GH_ParamAccess.item, 0.0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // A generic output carries both point objects and any other GeometryBase without
            // conversion.
            pManager.AddGenericParameter("对齐后的几何体", "G", "对齐后的几何体", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
                        // Without a licence the component reports an error and returns before
                        // reading any input, so the output stays empty.
                        if (!QuateTia.GH_PluginLicenseManager.IsLicensed())
            {
                               AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "插件未激活，请激活插件后使用。"); return; 
                                
                }
            
            List<GeometryBase> geometries = new List<GeometryBase>();
            List<GeometryBase> alignGeometry = new List<GeometryBase>();
            Point3d targetPoint = new Point3d();
            int alignmentType = 0;
            double customDistance = 0.0; // 用于自定义等分或等距的距离

            if (!DA.GetDataList(0, alignGeometry)) return;
            if (!DA.GetData(1, ref targetPoint)) return;
            if (!DA.GetData(2, ref alignmentType)) return;
            // The return value is ignored because the default of 0 already means "compute the
            // spacing".
            DA.GetData(3, ref customDistance); // 获取自定义距离

            // The combined box spans every input. Types 4 to 7 for points, and 6 and 7 for other
            // geometry, use it.
            BoundingBox totalBBox = BoundingBox.Empty;
            foreach (var geom in alignGeometry)
            {
                // Union grows the initially empty box to take in each item's accurate box in turn.
                totalBBox.Union(geom.GetBoundingBox(true));
            }

            // The index decides where types 6 and 7 place each item, so input order sets the
            // left-to-right or bottom-to-top order of the result.
            for (int i = 0; i < alignGeometry.Count; i++)
            {
                // A copy is moved, so the upstream geometry stays where it is.
                GeometryBase geometry = alignGeometry[i].Duplicate();
                GeometryBase alignedGeometry = AlignGeometry(geometry, targetPoint, alignmentType, totalBBox, i, alignGeometry.Count, customDistance);
                if (alignedGeometry != null)
                    geometries.Add(alignedGeometry);
            }

            DA.SetDataList(0, geometries);
        }

        /// <summary>
        /// A Rhino.Geometry.Point is aligned by its Location; every other type is aligned by its
        /// own bounding box.
        /// </summary>
        private GeometryBase AlignGeometry(GeometryBase geometry, Point3d targetPoint, int alignmentType, BoundingBox totalBBox, int index, int totalCount, double customDistance)
        {
            if (geometry is Rhino.Geometry.Point point)
            {
                return AlignPoint(point, targetPoint, alignmentType, totalBBox, index, totalCount, customDistance);
            }
            else
            {
                return AlignGenericGeometry(geometry, targetPoint, alignmentType, totalBBox, index, totalCount, customDistance);
            }
        }

        /// <summary>
        /// Types 0–3 set the point's X or Y equal to the target's. Types 4 and 5 move every point
        /// by the same amount, which is the offset from the combined box centre to the target, so
        /// the spacing between points is kept. For example, with a box spanning X from 0 to 10 and
        /// a target X of 20, every point moves 20 − (0 + 5) = 15.
        /// </summary>
        private GeometryBase AlignPoint(Rhino.Geometry.Point point, Point3d targetPoint, int alignmentType, BoundingBox totalBBox, int index, int totalCount, double customDistance)
        {
            Vector3d alignmentVector = Vector3d.Zero;

            switch (alignmentType)
            {
                case 0: // 左对齐
                    alignmentVector = new Vector3d(targetPoint.X - point.Location.X, 0, 0);
                    break;
                case 1: // 右对齐
                    alignmentVector = new Vector3d(targetPoint.X - point.Location.X, 0, 0);
                    break;
                case 2: // 上对齐
                    alignmentVector = new Vector3d(0, targetPoint.Y - point.Location.Y, 0);
                    break;
                case 3: // 下对齐
                    alignmentVector = new Vector3d(0, targetPoint.Y - point.Location.Y, 0);
                    break;
                case 4: // 水平居中
                    alignmentVector = new Vector3d(targetPoint.X - (totalBBox.Min.X + totalBBox.Diagonal.X / 2), 0, 0);
                    break;
                case 5: // 垂直居中
                    alignmentVector = new Vector3d(0, targetPoint.Y - (totalBBox.Min.Y + totalBBox.Diagonal.Y / 2), 0);
                    break;
                case 6: // 水平等分
                    double width = totalBBox.Max.X - totalBBox.Min.X;
                    // A positive D wins; otherwise the width is divided into count − 1 gaps so the
                    // first point sits at Min.X and the last at Max.X. For example, a width of 12
                    // with 4 points gives 4, placing points at Min.X + 0, 4, 8 and 12. With one
                    // point the spacing is 0, which avoids dividing by zero.
                    double spaceX = customDistance > 0 ? customDistance : (totalCount > 1 ? width / (totalCount - 1) : 0.0);
                    // The vector takes the point from its own X to Min.X + index × spacing.
                    alignmentVector = new Vector3d(index * spaceX + totalBBox.Min.X - point.Location.X, 0, 0);
                    break;
                case 7: // 垂直等分
                    double height = totalBBox.Max.Y - totalBBox.Min.Y;
                    // This is the Y counterpart of type 6, measured from the combined box's Min.Y.
                    double spaceY = customDistance > 0 ? customDistance : (totalCount > 1 ? height / (totalCount - 1) : 0.0);
                    alignmentVector = new Vector3d(0, index * spaceY + totalBBox.Min.Y - point.Location.Y, 0);
                    break;
            }

            // The translation is applied in place to the duplicate made in SolveInstance, and that
            // duplicate is returned.
            point.Transform(Transform.Translation(alignmentVector));
            return point;
        }

        /// <summary>
        /// Types 0 and 1 put the item's own box's left or right edge on the target X, and types 2
        /// and 3 put its top (Max.Y) or bottom (Min.Y) edge on the target Y. Types 4 and 5 centre
        /// each item on the target separately, unlike points, which move as a group.
        /// </summary>
        private GeometryBase AlignGenericGeometry(GeometryBase geometry, Point3d targetPoint, int alignmentType, BoundingBox totalBBox, int index, int totalCount, double customDistance)
        {
            // The box and centre are taken once, before any move, and every vector below is
            // measured from them.
            BoundingBox bbox = geometry.GetBoundingBox(true);
            Vector3d alignmentVector = Vector3d.Zero;
            Point3d center = bbox.Center;

            switch (alignmentType)
            {
                case 0: // 左对齐
                    alignmentVector = new Vector3d(targetPoint.X - bbox.Min.X, 0, 0);
                    break;
                case 1: // 右对齐
                    alignmentVector = new Vector3d(targetPoint.X - bbox.Max.X, 0, 0);
                    break;
                case 2: // 上对齐
                    alignmentVector = new Vector3d(0, targetPoint.Y - bbox.Max.Y, 0);
                    break;
                case 3: // 下对齐
                    alignmentVector = new Vector3d(0, targetPoint.Y - bbox.Min.Y, 0);
                    break;
                case 4: // 水平居中
                    alignmentVector = new Vector3d(targetPoint.X - center.X, 0, 0);
                    break;
                case 5: // 垂直居中
                    alignmentVector = new Vector3d(0, targetPoint.Y - center.Y, 0);
                    break;
                case 6: // 水平等分
                    double width = totalBBox.Max.X - totalBBox.Min.X;
                    double spaceX = customDistance > 0 ? customDistance : (totalCount > 1 ? width / (totalCount - 1) : 0.0);
                    // Only X changes: the item's box centre lands on Min.X + index × spacing. For
                    // example, with Min.X = 0, a width of 30 and 4 items, the centres go to 0, 10,
                    // 20 and 30.
                    Point3d newCenterX = new Point3d(totalBBox.Min.X + index * spaceX, center.Y, center.Z);
                    alignmentVector = newCenterX - center;
                    break;
                case 7: // 垂直等分
                    double height = totalBBox.Max.Y - totalBBox.Min.Y;
                    double spaceY = customDistance > 0 ? customDistance : (totalCount > 1 ? height / (totalCount - 1) : 0.0);
                    // This is the Y counterpart of type 6, keeping the centre's X and Z.
                    Point3d newCenterY = new Point3d(center.X, totalBBox.Min.Y + index * spaceY, center.Z);
                    alignmentVector = newCenterY - center;
                    break;
            }

            // The duplicate is moved in place and returned, so the input geometry is left where it
            // was.
            geometry.Transform(Transform.Translation(alignmentVector));
            return geometry;
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // The toolbar icon comes from the project's embedded resources.
                return CYJ_R7.Properties.Resources.cyj_gdq;
            }
        }
        /// <summary>
        /// Grasshopper identifies the component by this GUID in saved definitions, so changing it
        /// breaks existing files that use it.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("1E230736-3F4E-4A7E-85A3-90367523A10D"); }
        }
    }
}
