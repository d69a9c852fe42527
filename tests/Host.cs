using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Grasshopper.Kernel;
using QuateTia;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace RenroVo.Tests
{
    /// <summary>
    /// Runs a component as the host does: sets its inputs, solves it once, reads what came out.
    /// </summary>
    internal static class Host
    {
        // The licence state is static; only a test's own code sets it, to reach the components behind it.
        public static void SetLicence(bool initialized, bool licensed)
        {
            var flags = BindingFlags.NonPublic | BindingFlags.Static;
            typeof(GH_PluginLicenseManager).GetField("_isInitialized", flags).SetValue(null, initialized);
            typeof(GH_PluginLicenseManager).GetField("_isLicensed", flags).SetValue(null, licensed);
        }

        // Inputs in registration order; null leaves an input as it is, a collection fills a list input.
        public static T SolveWith<T>(this T component, params object[] inputs) where T : GH_Component
        {
            for (int i = 0; i < inputs.Length; i++)
            {
                if (inputs[i] == null) continue;
                var data = component.Params.Input[i].Data;
                data.Clear();
                if (inputs[i] is IEnumerable items && !(inputs[i] is string)) data.AddRange(items.Cast<object>());
                else data.Add(inputs[i]);
            }
            component.Solve();
            return component;
        }

        public static List<object> Out(this GH_Component component, int index) => component.Params.Output[index].Data;

        public static List<string> Errors(this GH_Component component) => component.RuntimeMessages(GH_RuntimeMessageLevel.Error);

        public static List<string> Warnings(this GH_Component component) => component.RuntimeMessages(GH_RuntimeMessageLevel.Warning);

        // Runs the action while a timer on this thread answers the windows it opens: it types the
        // serial into the activation dialog and confirms it, and closes every message box, keeping its
        // text (Mono's message box holds it in msgbox_text). Then pumps messages until that many
        // message boxes were closed, ten seconds at most.
        // A message box closed from another thread can stay listed a while, so each window is answered once.
        private static readonly HashSet<Form> answered = new HashSet<Form>();

        public static List<string> AnswerDialogs(Action action, string serial, int messageBoxes)
        {
            var texts = new List<string>();
            var textField = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic)
                .GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (var form in Application.OpenForms.Cast<Form>().Where(answered.Add).ToList())
                    {
                        if (form is LicenseActivationForm dialog)
                        {
                            dialog.Controls.OfType<TextBox>().Single().Text = serial;
                            ((Button)dialog.AcceptButton).PerformClick();
                        }
                        else if (form.GetType().DeclaringType == typeof(MessageBox))
                        {
                            texts.Add((string)textField.GetValue(form));
                            form.Close();
                        }
                    }
                };
                timer.Start();
                action();
                var deadline = DateTime.Now.AddSeconds(10);
                while (texts.Count < messageBoxes && DateTime.Now < deadline) Application.DoEvents();
            }
            return texts;
        }
    }
}
