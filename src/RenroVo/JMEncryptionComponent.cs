/*
 * Passes its input data to the output only after a serial number and this machine's hardware
 * address have both been found in a remote MySQL database. SolveInstance records the last serial
 * checked together with the isValidated and validationFailed flags, so the database is queried
 * only when the serial text changes. Later solves with the same serial reuse the earlier outcome:
 * after a success the data flows, and after a failure the output stays empty without another
 * query. ValidateSerialAndMac runs two count queries on one connection, first for the serial and
 * then for the address it gets from RetrieveMacAddress.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Net.NetworkInformation;
using Grasshopper.Kernel;
using MySql.Data.MySqlClient;
using Rhino.Geometry;

namespace RenroVo
{
    public class JMEncryptionComponent : GH_Component
    {
        /// <summary>
        /// True once the current serial has passed; only then does the input reach the output.
        /// </summary>
        private bool isValidated = false;
        /// <summary>
        /// Set when the current serial fails, which suppresses further queries until the serial
        /// text changes.
        /// </summary>
        private bool validationFailed = false;
        /// <summary>
        /// Holds the last serial checked, whether it passed or failed; null means no check has run
        /// yet.
        /// </summary>
        private string lastValidatedSerialNumber = null;
        /// <summary>
        /// Guards the check-and-query step so that the flags and the stored serial are updated
        /// together.
        /// </summary>
        private readonly object validationLock = new object();

        public JMEncryptionComponent()
            : base("MAC加密", "MAC Encrypt", "通过MAC地址进行的数据加密模块, 使用方法见穿云箭GH“docs.plugin-site.example”", "CYJ", "加密")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("SerialNumber", "s", "序列号", GH_ParamAccess.item);
            pManager.AddGenericParameter("InputData", "i", "输入数据", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("OutputData", "out", "输出数据", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string inputSerialNumber = "";
            object inputData = null;

            // Both inputs are required; if either is missing the solve ends with no output.
            if (!DA.GetData(0, ref inputSerialNumber)) return;
            if (!DA.GetData(1, ref inputData)) return;

            bool serialChanged = false;
            // Ordinal comparison means any change in case or whitespace counts as a new serial and
            // resets both flags.
            if (lastValidatedSerialNumber == null || !lastValidatedSerialNumber.Equals(inputSerialNumber, StringComparison.Ordinal))
            {
                serialChanged = true;
                isValidated = false;
                validationFailed = false;
            }

            if (!isValidated && !validationFailed && serialChanged)
            {
                lock (validationLock)
                {
                    // The flags are tested again after taking the lock, so a solve that waited on
                    // it sees what the earlier one set.
                    if (!isValidated && !validationFailed && serialChanged)
                    {
                        bool isValid = ValidateSerialAndMac(inputSerialNumber);
                        if (isValid)
                        {
                            isValidated = true;
                            lastValidatedSerialNumber = inputSerialNumber;
                        }
                        else
                        {
                            validationFailed = true;
                            lastValidatedSerialNumber = inputSerialNumber;
                            // Returning here leaves the output unset, so downstream components
                            // receive no data.
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "验证失败，请检查序列号和授权的MAC地址。");
                            return;
                        }
                    }
                }
            }

            // The input object is passed through unchanged.
            if (isValidated)
            {
                DA.SetData(0, inputData);
            }
        }

        /// <summary>
        /// Returns true only when the serial has at least one matching row and the current address
        /// has at least one matching row. The two lookups are separate, and the device query
        /// matches on the address alone. Each failure adds its own error message, and any exception
        /// becomes false.
        /// </summary>
        private bool ValidateSerialAndMac(string serialNumber)
        {
            string connectionString = "Server=api.plugin-site.example;Database=api_chuanyunjian;Uid=<user>;Pwd=<password>;SslMode=Required;";

            // The using block disposes the connection on every path, including the early returns.
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                try
                {
                    connection.Open();
                    string query = "SELECT COUNT(*) FROM projects WHERE project_serial = @serialNumber";
                    MySqlCommand command = new MySqlCommand(query, connection);
                    // The value is passed as a parameter, so the serial text is never spliced into
                    // the SQL string.
                    command.Parameters.AddWithValue("@serialNumber", serialNumber);

                    // COUNT(*) comes back as a boxed integer, and Convert.ToInt32 turns it into an
                    // int.
                    int count = Convert.ToInt32(command.ExecuteScalar());
                    if (count <= 0)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "序列号无效，请检查您的序列号。");
                        return false;
                    }

                    // The address is taken from the first interface that is up, so the device
                    // check depends on which interface the system lists first.
                    string currentMacAddress = RetrieveMacAddress();
                    if (string.IsNullOrEmpty(currentMacAddress))
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "无法获取MAC地址。");
                        return false;
                    }

                    query = "SELECT COUNT(*) FROM authorized_devices WHERE device_mac = @macAddress";
                    command = new MySqlCommand(query, connection);
                    command.Parameters.AddWithValue("@macAddress", currentMacAddress);

                    int macCount = Convert.ToInt32(command.ExecuteScalar());
                    if (macCount <= 0)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "MAC地址验证失败，当前设备未经授权。");
                        return false;
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    // Connection or query errors are reported, and the false result makes
                    // SolveInstance mark the serial as failed.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "数据库连接或验证时发生错误: " + ex.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Picks the first interface reported as up and formats its address bytes as
        /// colon-separated uppercase hex. It returns null when none is up or an exception occurs.
        /// </summary>
        private string RetrieveMacAddress()
        {
            try
            {
                NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
                foreach (var nic in nics)
                {
                    if (nic.OperationalStatus == OperationalStatus.Up)
                    {
                        return string.Join(":", nic.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
                    }
                }
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "获取MAC地址时发生错误: " + ex.Message);
            }
            return null;
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return CYJ_R7.Properties.Resources.cyj_mc;
            }
        }

        /// <summary>
        /// Saved definitions refer to the component by this GUID.
        /// </summary>
        public override Guid ComponentGuid => new Guid("cea99678-134a-45ca-8302-ecb5ca48975c");

        private void OnProcessExit(object sender, EventArgs e)
        {
        }
    }
}
