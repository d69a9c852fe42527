/*
 * Provides a canvas component whose only job is a context-menu item that opens the license
 * activation dialog; it has no parameters and its solve step does nothing. When the dialog closes
 * with OK, the entered serial is activated on a background task. The canvas display is then marked
 * expired, so components that check the license can show the new state.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using Grasshopper.Kernel;
using QuateTia;

namespace RenroVo
{
    public class LicenseActivationComponent : GH_Component
    {
        public LicenseActivationComponent()
            : base("激活插件", "Activate", "点击此组件弹出激活窗口", "CYJ", "系统")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendItem(menu, "激活插件", OnActivateClicked, true);
        }

        private void OnActivateClicked(object sender, EventArgs e)
        {
            LicenseActivationForm form = new LicenseActivationForm();
            if (form.ShowDialog() == DialogResult.OK)
            {
                string enteredSerial = form.EnteredSerial;
                // Activation runs off the UI thread, so the canvas is not blocked while it waits.
                // The redraw request is made only after activation has completed.
                Task.Run(async () =>
                {
                    await GH_PluginLicenseManager.ActivateSerialAsync(enteredSerial);
                    base.OnDisplayExpired(true);
                });
            }
        }
        protected override System.Drawing.Bitmap Icon => CYJ_R7.Properties.Resources.cyj_jh;

        public override Guid ComponentGuid
        {
            get { return new Guid("d8fcbdee-53c4-4c83-a6a5-8bca1c5c1b2d"); }
        }
    }
}
