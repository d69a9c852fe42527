using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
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
    }
}
