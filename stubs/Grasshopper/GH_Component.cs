// Plain stand-in for Grasshopper (the host program that loads this plug-in), written for this project.
// It holds what the plug-in's components call, and the few members the host's part needs to run them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel.Parameters;
using Rhino.Display;

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess { item, list, tree }

    public enum GH_RuntimeMessageLevel { Warning, Error }

    public enum GH_Exposure { primary }

    public interface IGH_PreviewArgs
    {
        DisplayPipeline Display { get; }
    }

    /// <summary>
    /// Preview arguments the host hands to DrawViewportWires; it reads Display afterwards.
    /// </summary>
    public class GH_PreviewArgs : IGH_PreviewArgs
    {
        public DisplayPipeline Display { get; } = new DisplayPipeline();
    }

    public class GH_ComponentParamServer
    {
        public List<GH_Parameter> Input { get; } = new List<GH_Parameter>();
        public List<GH_Parameter> Output { get; } = new List<GH_Parameter>();
    }

    public abstract class GH_Component
    {
        private readonly List<(GH_RuntimeMessageLevel Level, string Text)> messages = new List<(GH_RuntimeMessageLevel, string)>();

        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            Category = category;
            SubCategory = subCategory;
            Params = new GH_ComponentParamServer();
            RegisterInputParams(new GH_InputParamManager(Params.Input));
            RegisterOutputParams(new GH_OutputParamManager(Params.Output));
        }

        public string Name { get; }
        public string NickName { get; }
        public string Category { get; }
        public string SubCategory { get; }
        public GH_ComponentParamServer Params { get; }
        public abstract Guid ComponentGuid { get; }
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        protected virtual Bitmap Icon => null;

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        /// <summary>
        /// The host's solve: clears outputs and messages, then runs SolveInstance once.
        /// </summary>
        public void Solve()
        {
            messages.Clear();
            foreach (var output in Params.Output) output.Data.Clear();
            SolveInstance(new GH_DataAccess(this));
        }

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) => messages.Add((level, text));

        public List<string> RuntimeMessages(GH_RuntimeMessageLevel level) =>
            messages.Where(m => m.Level == level).Select(m => m.Text).ToList();

        public virtual void DrawViewportWires(IGH_PreviewArgs args)
        {
        }

        public void ExpirePreview(bool redraw)
        {
        }

        protected virtual void OnDisplayExpired(bool redraw)
        {
        }

        /// <summary>
        /// The host fills a context menu with the component's items.
        /// </summary>
        public void AppendMenuItems(ToolStripDropDown menu) => AppendAdditionalComponentMenuItems(menu);

        protected virtual void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
        }

        protected static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled)
        {
            var item = new ToolStripMenuItem(text, null, click) { Enabled = enabled };
            menu.Items.Add(item);
            return item;
        }
    }
}
