/*
 * Sweeps a rectangular cross-section along a curve to build a rectangular tube, optionally capping
 * its ends. After a sign-in check and input validation, the curve is copied and oriented so it
 * starts at the end nearer the given plane's origin. A rectangle of the given width and height is
 * centred on a plane perpendicular to the curve at that start. The sweep result is capped and
 * output as one brep.
 */
using Grasshopper.Kernel;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Windows.Forms;

namespace RenroVo
{
    public class RectangularTubeComponent : GH_Component
    {
        public RectangularTubeComponent()
          : base("曲线生成矩形管", "RectTube", "通过曲线生成矩形管", "CYJ", "穿云箭")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("曲线", "C", "生成矩形管的曲线", GH_ParamAccess.item);
            pManager.AddNumberParameter("宽度", "W", "矩形管的宽度", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("高度", "H", "矩形管的高度", GH_ParamAccess.item, 1);
            pManager.AddPlaneParameter("平面", "P", "起点或终点的工作平面", GH_ParamAccess.item, Plane.WorldXY);
            pManager.AddBooleanParameter("封盖端面", "Cap", "是否封盖矩形管的端面", GH_ParamAccess.item, true);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("矩形管", "T", "生成的矩形管", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // This component checks user sign-in, not the license check used by the other
            // components.
            if (false == UserManager.IsAuthenticated)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "用户未登录，请先在【CYJ】→【系统】→【用户登录】电池中点击右键选择登录。");
                return;
            }

            // 初始化变量
            Curve curve = null;
            double width = 1.0;
            double height = 1.0;
            Plane frame = Plane.WorldXY;
            bool cap = true;

            // 获取输入参数
            if (!DA.GetData(0, ref curve)) return;
            if (!DA.GetData(1, ref width)) return;
            if (!DA.GetData(2, ref height)) return;
            if (!DA.GetData(3, ref frame)) return;
            if (!DA.GetData(4, ref cap)) return;

            if (curve == null)
                return;

            // 检查参数有效性
            if (width <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "宽度必须大于零。");
                return;
            }

            if (height <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "高度必须大于零。");
                return;
            }

            // 复制并处理曲线
            Curve path = curve.DuplicateCurve();
            // The plane is used only for its origin, to choose which end starts. Example: with the
            // origin at (0,0,0) and a curve from (10,0,0) to (1,0,0), the end is nearer, so the
            // copy is reversed and the tube starts at (1,0,0). On a tie the direction is kept.
            if (frame.Origin.DistanceTo(path.PointAtEnd) < frame.Origin.DistanceTo(path.PointAtStart))
            {
                path.Reverse();
            }

            // 获取起点的垂直平面
            if (!path.PerpendicularFrameAt(path.Domain.Min, out Plane perpFrame))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "无法计算曲线起点的垂直平面。");
                return;
            }
            // The frame origin is set to the start point so the section is centred exactly on the
            // path.
            perpFrame.Origin = path.PointAtStart;

            // 创建矩形截面
            Rectangle3d rectangle = new Rectangle3d(
                perpFrame,
                new Interval(-width / 2, width / 2),
                new Interval(-height / 2, height / 2)
            );

            // The intervals centre the rectangle on the frame origin, with width along the frame's
            // X axis and height along its Y axis. Width 4 gives X from -2 to 2.
            Curve section = rectangle.ToNurbsCurve();

            // 创建矩形管
            var tube = Brep.CreateFromSweep(path, section, true, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);

            // The sweep uses the active document's absolute tolerance and may return no brep. Only
            // the first returned brep is used after this point.
            if (tube == null || tube.Length == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "无法生成矩形管。");
                return;
            }

            // 封盖端面
            if (cap)
            {
                // Both open ends are capped and joined to the first sweep result, which is the
                // only brep output, so the tube is closed.
                var capped = tube[0].CapPlanarHoles(RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                // CapPlanarHoles returns null on failure, and the uncapped tube is still output.
                if (capped != null)
                {
                    tube[0] = capped;
                }
            }

            // 输出矩形管
            DA.SetData(0, tube[0]);
        }

        public override Guid ComponentGuid => new Guid("4A52D5D6-9A2A-4E52-939E-4A8D689C4E97");

        protected override System.Drawing.Bitmap Icon => CYJ_R7.Properties.Resources.cyj_jxg;
    }
}
