/*
 * Turns a raster image into a field of placed copies of template shapes, one per sampled grid
 * point, with each sample's brightness choosing the template. SolveInstance checks the license and
 * inputs. GenerateShapesFromImage then loads the file, optionally resizes it, scales its exposure
 * through AdjustExposure, inverts it through InvertImageColors unless the invert flag is set,
 * flips it and samples it every spacing pixels. Each kept sample maps its brightness through Map
 * to a template index and moves a copy of that template to the sample's pixel coordinates on the
 * XY plane.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace RenroVo
{
    public class PerforatedPanelComponent : GH_Component
    {
        public PerforatedPanelComponent()
            : base("图像排孔", "PPanel", "把图片以特定孔排布在工作面", "CYJ", "穿云箭")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("图片路径", "IP", "选择图片路径", GH_ParamAccess.item);
            pManager.AddGeometryParameter("模具图案", "D", "预先绘制的模具图案", GH_ParamAccess.list);
            pManager.AddIntegerParameter("孔间距", "S", "开孔间距", GH_ParamAccess.item, 10);
            pManager.AddBooleanParameter("是否反色", "I", "是否反色处理图像", GH_ParamAccess.item, false);
            pManager.AddIntegerParameter("图像宽度", "W", "指定图像宽度(mm)", GH_ParamAccess.item, -1);
            pManager.AddIntegerParameter("图像高度", "H", "指定图像高度(mm)", GH_ParamAccess.item, -1);
            pManager.AddNumberParameter("曝光度", "E", "调整图像曝光度（-1.0到1.0）", GH_ParamAccess.item, 0.0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Shapes", "S", "Generated shapes", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!QuateTia.GH_PluginLicenseManager.IsLicensed())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "插件未激活，请激活插件后使用。");
                return;
            }

            string imagePath = string.Empty;
            List<GeometryBase> moldPatterns = new List<GeometryBase>();
            int spacing = 10;
            bool invertColors = false;
            int width = -1;
            int height = -1;
            double exposure = 0.0;

            if (!DA.GetData(0, ref imagePath)) return;
            if (!DA.GetDataList(1, moldPatterns)) return;
            if (!DA.GetData(2, ref spacing)) return;
            if (!DA.GetData(3, ref invertColors)) return;
            if (!DA.GetData(4, ref width)) return;
            if (!DA.GetData(5, ref height)) return;
            if (!DA.GetData(6, ref exposure)) return;

            // A spacing of zero or less would stop the sampling loops from advancing.
            if (spacing <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "孔间距必须大于零。");
                return;
            }

            List<GeometryBase> shapes = GenerateShapesFromImage(imagePath, moldPatterns, spacing, invertColors, width, height, exposure);

            DA.SetDataList(0, shapes);
        }

        /// <summary>
        /// Works in place and returns the same bitmap. Every pixel is rewritten fully opaque,
        /// because FromArgb with three values sets alpha to 255.
        /// </summary>
        private Bitmap InvertImageColors(Bitmap img)
        {
            for (int y = 0; y < img.Height; y++)
            {
                for (int x = 0; x < img.Width; x++)
                {
                    Color originalColor = img.GetPixel(x, y);
                    Color invertedColor = Color.FromArgb(255 - originalColor.R, 255 - originalColor.G, 255 - originalColor.B);
                    img.SetPixel(x, y, invertedColor);
                }
            }
            return img;
        }

        private List<GeometryBase> GenerateShapesFromImage(string imagePath, List<GeometryBase> moldPatterns, int spacing, bool invertColors, int width, int height, double exposure)
        {
            Bitmap bmp = new Bitmap(imagePath);

            // Resizing happens only when both sizes are positive; the default -1 keeps the image's
            // own pixel size. Pixels map one-to-one to model units, so the image size sets the
            // panel size.
            if (width > 0 && height > 0)
            {
                if ((double)bmp.Width / bmp.Height != (double)width / height)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"图片已变形，未等比缩放。原始尺寸: {bmp.Width}x{bmp.Height}，调整后尺寸: {width}x{height}。");
                }

                // The using block disposes the loaded bitmap once the resized copy exists, leaving
                // bmp on the new one. The exposure step below uses the same pattern.
                using (Bitmap loaded = bmp) bmp = new Bitmap(loaded, new Size(width, height));
            }

            using (Bitmap unadjusted = bmp) bmp = AdjustExposure(unadjusted, exposure);

            // Inversion is applied when the flag is false. By default, dark areas of the source
            // therefore give high brightness values and so higher template indices.
            if (!invertColors)
            {
                bmp = InvertImageColors(bmp);
            }

            // Rotating 180 degrees and then flipping horizontally amounts to a vertical flip.
            // Pixel row 0 becomes the image's bottom row, so the picture reads upright in Y-up
            // model space.
            bmp.RotateFlip(RotateFlipType.Rotate180FlipX);

            int imageWidth = bmp.Width;
            int imageHeight = bmp.Height;

            List<GeometryBase> shapes = new List<GeometryBase>();

            for (int y = 0; y < imageHeight; y += spacing)
            {
                for (int x = 0; x < imageWidth; x += spacing)
                {
                    int pixelX = Math.Min(x, imageWidth - 1);
                    int pixelY = Math.Min(y, imageHeight - 1);
                    Color pixelColor = bmp.GetPixel(pixelX, pixelY);
                    // Brightness uses the standard luma weights: pure white gives 255 and pure
                    // black gives 0.
                    int brightness = (int)(pixelColor.R * 0.299 + pixelColor.G * 0.587 + pixelColor.B * 0.114);

                    // Linear mapping from 0–255 onto template indices. Example with three
                    // templates: brightness 128 gives 128 / 255 × 2 ≈ 1.004, which rounds to index
                    // 1.
                    int patternIndex = (int)Math.Round(Map(brightness, 0, 255, 0, moldPatterns.Count - 1));

                    // Both branches skip samples that were roughly near white in the
                    // exposure-adjusted image. With inversion applied they read below 15; without
                    // it they read above 240.
                    if (invertColors)
                    {
                        if (brightness > 240) continue;
                    }
                    else
                    {
                        if (brightness < 15) continue;
                    }

                    GeometryBase movedShape = moldPatterns[patternIndex].Duplicate();

                    BoundingBox bbox = movedShape.GetBoundingBox(true);
                    Point3d bboxCenter = bbox.Center;
                    // Moves the copy so its bounding-box centre lands at (x, y, 0), using the
                    // sample's pixel coordinates directly as model coordinates.
                    Vector3d moveVector = new Vector3d(x - bboxCenter.X, y - bboxCenter.Y, -bboxCenter.Z);

                    Transform moveTransform = Transform.Translation(moveVector);
                    movedShape.Transform(moveTransform);

                    shapes.Add(movedShape);
                }
            }

            // Only the final bitmap is still undisposed here, because each earlier one was
            // released by the using blocks above.
            bmp.Dispose();
            return shapes;
        }

        private Bitmap AdjustExposure(Bitmap img, double exposure)
        {
            // Exposure is in stops: the factor is 2 raised to the value, so 1.0 doubles each
            // colour channel, -1.0 halves it and 0 leaves it unchanged. The matrix scales red,
            // green and blue and keeps alpha.
            float exposureFactor = (float)Math.Pow(2, exposure);

            System.Drawing.Imaging.ImageAttributes attributes = new System.Drawing.Imaging.ImageAttributes();
            System.Drawing.Imaging.ColorMatrix colorMatrix = new System.Drawing.Imaging.ColorMatrix(new float[][]
            {
                new float[] {exposureFactor, 0, 0, 0, 0},
                new float[] {0, exposureFactor, 0, 0, 0},
                new float[] {0, 0, exposureFactor, 0, 0},
                new float[] {0, 0, 0, 1, 0},
                new float[] {0, 0, 0, 0, 1}
            });
            attributes.SetColorMatrix(colorMatrix);

            // Draws the source through the colour matrix into a new bitmap of the same size, so
            // the input is left untouched and the caller can dispose it.
            Bitmap resultImg = new Bitmap(img.Width, img.Height);
            using (Graphics g = Graphics.FromImage(resultImg))
            {
                g.DrawImage(img, new Rectangle(0, 0, img.Width, img.Height), 0, 0, img.Width, img.Height, GraphicsUnit.Pixel, attributes);
            }
            attributes.Dispose();

            return resultImg;
        }

        private double Map(double value, double fromSource, double toSource, double fromTarget, double toTarget)
        {
            // Linear rescale from one range to another; the source range must not be empty, as 0
            // to 255 is here.
            return ((value - fromSource) / (toSource - fromSource)) * (toTarget - fromTarget) + fromTarget;
        }

        public override Guid ComponentGuid => new Guid("E8DEF59E-B69C-4FA2-BC75-4F4C34BF7BE8");
        protected override System.Drawing.Bitmap Icon => CYJ_R7.Properties.Resources.cyj_ck;
    }
}
