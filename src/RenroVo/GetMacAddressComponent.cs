/*
 * Outputs the hardware address of the first network interface the operating system reports as up,
 * as two-digit uppercase hex bytes joined by colons. It takes no inputs and runs without the
 * licence check. If no interface is up, or the lookup throws, it reports an error and leaves the
 * output unset.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Net.NetworkInformation;
using Grasshopper.Kernel;

namespace RenroVo
{
    public class GetMacAddressComponent : GH_Component
    {
        public GetMacAddressComponent()
            : base("MAC地址", "MAC", "获取计算机MAC地址", "CYJ", "加密")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // No input parameters needed
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("MAC Address", "MAC", "The MAC address of the current machine", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string macAddress = RetrieveMacAddress();

            // A null result means no interface was up or an exception was caught. An interface
            // with no address bytes yields an empty string, which is treated the same way.
            if (!string.IsNullOrEmpty(macAddress))
            {
                DA.SetData(0, macAddress);
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to retrieve MAC address.");
            }
        }

        private string RetrieveMacAddress()
        {
            try
            {
                // Interfaces are tried in the order the system returns them, and the first one
                // that is up wins even if others are up too.
                NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
                foreach (var nic in nics)
                {
                    if (nic.OperationalStatus == OperationalStatus.Up)
                    {
                        // Each byte becomes two uppercase hex digits, so the bytes 0x0A and 0x1B
                        // give "0A:1B".
                        return string.Join(":", nic.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception text is appended to the error, and the method then falls through
                // to return null.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error retrieving MAC address: " + ex.Message);
            }
            return null;
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return CYJ_R7.Properties.Resources.cyj_mac;
            }
        }

        /// <summary>
        /// Saved definitions refer to the component by this GUID.
        /// </summary>
        public override Guid ComponentGuid => new Guid("2a2bff7c-8c3e-4d50-a7ee-2b5dbf31d8c4");
    }
}
