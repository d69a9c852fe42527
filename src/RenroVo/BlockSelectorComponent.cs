/*
 * Pulls geometry out of Rhino block instances chosen by GUID, or out of block definitions chosen
 * by name, and outputs it with the block names. When any GUID is given, the name list is ignored.
 * Both routes fill one shared pair of result lists. ProcessInstanceObject and
 * ProcessInstanceDefinition call each other to descend into nested blocks when decomposition is
 * on. Geometry reached through an instance is copied and moved by that instance's transform, while
 * geometry reached by name stays in definition coordinates.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace RenroVo
{
    public class BlockSelectorComponent : GH_Component
    {
        public BlockSelectorComponent()
            : base("选择图块", "Block", "选择块并分解块，使用方法见穿云箭GH“plugin-docs.example”", "DRARITRA", "穿云箭") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("GUIDs", "G", "搭配[Guid parameter]选择Guid", GH_ParamAccess.list);
            pManager[0].Optional = true;
            pManager.AddTextParameter("Block Names", "N", "输入块名称", GH_ParamAccess.list);
            pManager[1].Optional = true;
            // Defaults to true, so an unconnected D decomposes nested blocks.
            pManager.AddBooleanParameter("Decompose All", "D", "是否分解所有嵌套块，true为是，false为否", GH_ParamAccess.item, true); // 布尔参数，默认选中
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometries", "G", "分解后的几何体列表", GH_ParamAccess.list);
            pManager.AddTextParameter("Names", "N", "块名称", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!QuateTia.GH_PluginLicenseManager.IsLicensed())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "插件未激活，请激活插件后使用。");
                return;
            }

            List<string> guids = new List<string>();
            List<string> blockNames = new List<string>();
            // Starts false, but the input's default of true replaces it when read; the return
            // value of that GetData is not checked.
            bool decomposeAll = false;

            DA.GetDataList(0, guids);
            DA.GetDataList(1, blockNames);
            DA.GetData(2, ref decomposeAll);

            List<GeometryBase> geometries = new List<GeometryBase>();
            List<string> names = new List<string>();

            // GUIDs take priority: block names are used only when the GUID list is empty. With
            // both lists empty, the component warns and sets no outputs.
            if (guids.Count > 0)
            {
                ProcessGuids(guids, geometries, names, decomposeAll);
            }
            else if (blockNames.Count > 0)
            {
                ProcessBlockNames(blockNames, geometries, names, decomposeAll);
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "请提供GUIDs或块名称。");
                return;
            }

            DA.SetDataList(0, geometries);
            DA.SetDataList(1, names);
        }

        private void ProcessGuids(List<string> guids, List<GeometryBase> geometries, List<string> names, bool decomposeAll)
        {
            foreach (var guidStr in guids)
            {
                // A malformed string raises an error message, but the loop goes on with the
                // remaining GUIDs.
                if (System.Guid.TryParse(guidStr, out System.Guid guid))
                {
                    var rhinoObj = RhinoDoc.ActiveDoc.Objects.Find(guid);
                    // Anything that is not a block instance, including a GUID with no object in
                    // the active document, is skipped with a warning.
                    if (rhinoObj is InstanceObject instanceObject)
                    {
                        ProcessInstanceObject(instanceObject, geometries, names, decomposeAll);
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"GUID '{guidStr}' 无法对应到一个存在的块实例。");
                    }
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "GUID格式无效。");
                }
            }
        }

        private void ProcessBlockNames(List<string> blockNames, List<GeometryBase> geometries, List<string> names, bool decomposeAll)
        {
            foreach (var blockName in blockNames)
            {
                var instanceDef = RhinoDoc.ActiveDoc.InstanceDefinitions.Find(blockName);
                if (instanceDef != null)
                {
                    ProcessInstanceDefinition(instanceDef, geometries, names, decomposeAll);
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"块名称 '{blockName}' 无法对应到一个存在的块定义。");
                }
            }
        }

        private void ProcessInstanceObject(InstanceObject instanceObject, List<GeometryBase> geometries, List<string> names, bool decomposeAll)
        {
            // Marks where this instance's items begin so the loop below moves only them; e.g. with
            // 3 items already listed and 2 added here, indices 3 and 4 are transformed.
            int first = geometries.Count;
            if (decomposeAll)
            {
                ProcessInstanceDefinition(instanceObject.InstanceDefinition, geometries, names, true);
            }
            else
            {
                // 只提取当前层级的几何体，嵌套块用几何对象代替
                ExtractCurrentLevelGeometry(instanceObject, geometries);
                // One name is added per instance visited, and nested instances add their own when
                // decomposing, so names do not line up index by index with geometries.
                names.Add(instanceObject.InstanceDefinition.Name);
            }

            // The collected geometry stands in the definition's coordinates; copies moved by the
            // instance's transform stand where the instance sits, nested transforms included.
            for (int i = first; i < geometries.Count; i++)
            {
                // Transforms a copy rather than the geometry taken from the definition's objects.
                // Items from a nested instance were already moved by its own transform and are
                // moved again here, which composes the two.
                geometries[i] = geometries[i].Duplicate();
                geometries[i].Transform(instanceObject.InstanceXform);
            }
        }

        private void ProcessInstanceDefinition(InstanceDefinition instanceDefinition, List<GeometryBase> geometries, List<string> names, bool decomposeAll)
        {
            var rhinoObjects = instanceDefinition.GetObjects();
            foreach (var obj in rhinoObjects)
            {
                // With decomposeAll false, nested instances match neither branch and are dropped.
                // This happens only on the block-name path, since ProcessInstanceObject sends
                // false to ExtractCurrentLevelGeometry.
                if (obj is InstanceObject nestedInstanceObject && decomposeAll)
                {
                    ProcessInstanceObject(nestedInstanceObject, geometries, names, decomposeAll);
                }
                else if (!(obj is InstanceObject))
                {
                    // Added without copying or transforming; only the ProcessInstanceObject loop
                    // does that, so on the block-name path this geometry stays where it sits in
                    // the definition.
                    geometries.Add(obj.Geometry);
                }
            }

            names.Add(instanceDefinition.Name);
        }

        private void ExtractCurrentLevelGeometry(InstanceObject instanceObject, List<GeometryBase> geometries)
        {
            var rhinoObjects = instanceObject.InstanceDefinition.GetObjects();
            foreach (var obj in rhinoObjects)
            {
                // The dot stands at the nested instance's insertion point in definition
                // coordinates; the caller's transform loop then places it with the rest.
                if (obj is InstanceObject nestedInstanceObject)
                {
                    // 嵌套块用几何对象代替
                    var textDot = new TextDot(nestedInstanceObject.InstanceDefinition.Name, nestedInstanceObject.InsertionPoint);
                    geometries.Add(textDot);
                }
                else
                {
                    geometries.Add(obj.Geometry);
                }
            }
        }

        protected override System.Drawing.Bitmap Icon => DRARITRA_R7.Properties.Resources.draritra_bl;
        public override System.Guid ComponentGuid => new System.Guid("657638D3-F20E-402B-B9BE-92C83E7C30BF");
    }
}
