/*
 * Lays out a rows-by-columns grid of points in the XY plane at the base point's Z and outputs them
 * as a single-branch data tree. The Order input only flips the signs of the X and Y steps. The
 * base point is therefore always the first point, and the grid grows left or right and up or down
 * from it. Points are emitted row by row, each row listing its columns.
 */
using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Grasshopper;
using Grasshopper.Kernel.Data;

namespace RenroVo.PointGridPlugin
{
    public class PointGridComponent : GH_Component
    {
        public PointGridComponent()
            : base("点阵列", "PointGrid", "以固定的顺序和行列阵列点", "DRARITRA", "穿云箭")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Base Point", "B", "基准点（起始点）", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Rows", "R", "行数", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Columns", "C", "列数", GH_ParamAccess.item);
            pManager.AddNumberParameter("Row Spacing", "RS", "行间距", GH_ParamAccess.item);
            pManager.AddNumberParameter("Column Spacing", "CS", "列间距", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Order", "O", "顺序：0=从左到右上到下，1=从右到左上到下，2=从左到右下到上，3=从右到左下到上", GH_ParamAccess.item, 0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "Points", "布置的点", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!QuateTia.GH_PluginLicenseManager.IsLicensed())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "插件未激活，请激活插件后使用。");
                return;
            }

            Point3d basePoint = new Point3d();
            int rows = 0;
            int columns = 0;
            double rowSpacing = 0;
            double columnSpacing = 0;
            int order = 0;

            if (!DA.GetData(0, ref basePoint)) return;
            if (!DA.GetData(1, ref rows)) return;
            if (!DA.GetData(2, ref columns)) return;
            if (!DA.GetData(3, ref rowSpacing)) return;
            if (!DA.GetData(4, ref columnSpacing)) return;
            if (!DA.GetData(5, ref order)) return;

            // Zero or negative counts are rejected. Spacings are not checked, so zero spacing
            // stacks points on top of each other and negative spacing reverses a direction.
            if (rows <= 0 || columns <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "行数和列数必须大于0");
                return;
            }

            if (order < 0 || order > 3)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "顺序参数必须在0-3之间");
                return;
            }

            DataTree<Point3d> pointsTree = new DataTree<Point3d>();
            // All points share the single path {0}, so the tree holds one list.
            GH_Path path = new GH_Path(0);

            // 根据顺序调整起始点和遍历方向
            int rowDirection = (order == 0 || order == 1) ? -1 : 1;
            int columnDirection = (order == 1 || order == 3) ? -1 : 1;

            // 创建点网格
            for (int row = 0; row < rows; row++)
            {
                // Columns vary fastest: with 2 rows and 3 columns, the output order is (r0,c0),
                // (r0,c1), (r0,c2), (r1,c0) and so on, indices 0 to 5.
                for (int col = 0; col < columns; col++)
                {
                    // Orders 0 and 1 step in negative Y and orders 2 and 3 in positive Y; orders 1
                    // and 3 step in negative X. E.g. order 1 with both spacings 5 puts row 1,
                    // column 1 at base + (-5, -5).
                    Point3d pt = new Point3d(
                        basePoint.X + col * columnSpacing * columnDirection,
                        basePoint.Y + row * rowSpacing * rowDirection,
                        basePoint.Z);
                    pointsTree.Add(pt, path);
                }
            }

            DA.SetDataTree(0, pointsTree); // 输出设置为数据树
        }
            protected override System.Drawing.Bitmap Icon => DRARITRA_R7.Properties.Resources.draritra_zld;

        
        public override Guid ComponentGuid => new Guid("AA51F1FE-F613-4286-995E-BCBDEEF729FC");
    }
}
