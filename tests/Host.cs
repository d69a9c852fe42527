using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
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
        // The licence state is static; only a test's own code sets it, to reach the jobs behind it.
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

        // Runs the action while a timer on this thread closes every message box that shows up, and
        // returns their texts (Mono's message box keeps its text in msgbox_text).
        public static List<string> ClosingMessageBoxes(Func<Task> action)
        {
            var texts = new List<string>();
            var textField = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic)
                .GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().DeclaringType == typeof(MessageBox)).ToList())
                    {
                        texts.Add((string)textField.GetValue(box));
                        box.Close();
                    }
                };
                timer.Start();
                var task = action();
                while (!task.IsCompleted) Application.DoEvents();
                task.GetAwaiter().GetResult();
            }
            return texts;
        }
    }
}
