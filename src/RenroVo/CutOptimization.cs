/*
 * Plans how to cut a list of required lengths from stock bars of one standard length, using a
 * greedy first-fit-decreasing method. SolveInstance checks the license and reads the stock length,
 * saw kerf, lengths and matching quantities. It expands them into one entry per piece, sorted
 * longest first, then fills bars one at a time by taking every remaining piece that still fits.
 * Bars with identical layouts and leftovers are counted together, and the bar count, overall
 * utilisation and pattern texts go to the four outputs.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenroVo
{
    public class CutOptimization : GH_Component
    {
        public CutOptimization()
            : base("Cut Optimization", "CutOpt", "线材套裁", "CYJ", "穿云箭")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("标准长度", "L", "材料的标准长度（毫米）", GH_ParamAccess.item, 6000);
            pManager.AddNumberParameter("锯切损耗", "S", "锯切导致的材料损耗（毫米）", GH_ParamAccess.item, 5);
            pManager.AddNumberParameter("切割长度", "L", "需要切割的长度（毫米）", GH_ParamAccess.list);
            pManager.AddIntegerParameter("数量", "Q", "每种长度的数量", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("所需材料总数", "B", "所需材料总数", GH_ParamAccess.item);
            pManager.AddNumberParameter("利用率", "U", "材料利用率百分比", GH_ParamAccess.item);
            pManager.AddTextParameter("切割组合", "C", "每根材料的切割组合及剩余长度", GH_ParamAccess.list);
            pManager.AddTextParameter("综合套裁情况", "S", "综合套裁情况及切割组合", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!QuateTia.GH_PluginLicenseManager.IsLicensed())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "插件未激活，请激活插件后使用。");
                return;
            }

            double stockLength = 0;
            double sawCutLoss = 0;
            List<double> lengths = new List<double>();
            List<int> quantities = new List<int>();

            if (!DA.GetData(0, ref stockLength)) return;
            if (!DA.GetData(1, ref sawCutLoss)) return;
            if (!DA.GetDataList(2, lengths)) return;
            if (!DA.GetDataList(3, quantities)) return;

            // Lengths and quantities are paired by index, so both lists must have the same count.
            if (lengths.Count != quantities.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "切割长度和数量的输入项目数不对应，请检查输入。");
                return;
            }

            // Rejecting any piece longer than a bar minus one kerf means each new bar takes at
            // least the longest remaining piece. The packing loop below therefore always shrinks
            // the list and ends.
            foreach (var length in lengths)
            {
                if (length + sawCutLoss > stockLength)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"切割长度 {length} mm 加锯切损耗 {sawCutLoss} mm 超过了标准长度 {stockLength} mm。");
                    return;
                }
            }

            Dictionary<string, int> patternCounts = new Dictionary<string, int>();
            int totalStockUsed = 0;
            double totalUsedLength = 0.0;
            // Holds one entry per physical piece; the Quantity field is always 1 here and is not
            // read later. A zero or negative quantity adds no entries.
            List<(double Length, int Quantity)> remainingPieces = new List<(double Length, int Quantity)>();

            for (int i = 0; i < lengths.Count; i++)
            {
                for (int j = 0; j < quantities[i]; j++)
                {
                    remainingPieces.Add((lengths[i], 1));
                }
            }

            // Sorting longest first lets large pieces claim bars before short ones fill the gaps.
            remainingPieces = remainingPieces.OrderByDescending(x => x.Length).ToList();

            while (remainingPieces.Count > 0)
            {
                double remainingStock = stockLength;
                List<string> currentPattern = new List<string>();

                // One first-fit pass: each piece that fits the space left on the current bar is
                // cut and removed. The i-- keeps the index on the element that shifted into the
                // removed slot. Every cut uses its length plus one kerf. Example with stock 6000,
                // kerf 5 and pieces 3000, 3000, 2000: bar one takes 3000 (left 2995), skips 3000,
                // takes 2000 (left 990); bar two takes 3000 (left 2995).
                for (int i = 0; i < remainingPieces.Count; i++)
                {
                    var piece = remainingPieces[i];
                    double pieceLength = piece.Length;
                    if (pieceLength + sawCutLoss <= remainingStock)
                    {
                        currentPattern.Add($"{pieceLength} mm");
                        remainingStock -= (pieceLength + sawCutLoss);
                        remainingPieces.RemoveAt(i);
                        i--;
                    }
                }

                // The leftover is part of the key, so bars match only when both their pieces and
                // their remainder agree. The dictionary counts how many bars share each layout.
                string patternKey = string.Join(" + ", currentPattern) + $" | 剩余: {remainingStock} mm";
                if (patternCounts.ContainsKey(patternKey))
                {
                    patternCounts[patternKey]++;
                }
                else
                {
                    patternCounts[patternKey] = 1;
                }

                totalStockUsed++;
                // Used length includes the kerfs, because it is the stock minus the leftover. In
                // the example above it is 5010 + 3005 = 8015 of 12000, a utilisation of about
                // 66.79%.
                totalUsedLength += (stockLength - remainingStock);
            }

            // With no pieces, no bar is used and the usage is 0.
            double overallUsagePercentage = totalStockUsed > 0 ? (totalUsedLength / (totalStockUsed * stockLength)) * 100 : 0.0;

            string overallInfo = $"所需材料总数: {totalStockUsed}根, 总利用率: {overallUsagePercentage:F2}%\n切割组合:\n";
            overallInfo += string.Join("\n", patternCounts.Select(kvp => $"{kvp.Key} × {kvp.Value}支"));

            DA.SetData(0, totalStockUsed);
            DA.SetData(1, overallUsagePercentage);
            DA.SetDataList(2, patternCounts.Select(kvp => $"{kvp.Key} × {kvp.Value}支").ToList());
            DA.SetData(3, overallInfo);
        }

        public override Guid ComponentGuid => new Guid("d8fcbdee-43c4-4c83-a6a5-8bca1c5c1b2d");
        protected override System.Drawing.Bitmap Icon => CYJ_R7.Properties.Resources.cyj_xtc;
    }
}
