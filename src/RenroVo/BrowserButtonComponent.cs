/*
 * Opens a fixed help web page in the default browser every time the component solves; it has no
 * inputs or outputs. SolveInstance passes the address to OpenBrowser. OpenBrowser asks
 * GetDefaultBrowserPath for an executable path, which is read from the current user's http URL
 * association in the Windows registry. It then starts that program with the address as its
 * argument. Any failure, including finding no path, ends in an error message box instead of an
 * exception leaving the component.
 */
using Grasshopper.Kernel;
using Grasshopper;
using System;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.Win32;

namespace RenroVo
{
    public class BrowserButtonComponent : GH_Component
    {
        public BrowserButtonComponent()
            : base("帮助", "help", "帮助及使用方法", "CYJ", "系统")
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
            // 设置要打开的URL
            string url = "http://plugin-help.example";

            // 打开浏览器
            OpenBrowser(url);
        }

        /// <summary>
        /// Starts the browser executable directly instead of handing the URL to the shell. A null
        /// or empty path is turned into an exception, so the same catch block reports both lookup
        /// and launch failures to the user.
        /// </summary>
        private void OpenBrowser(string url)
        {
            try
            {
                // 获取默认浏览器路径
                string browserPath = GetDefaultBrowserPath();
                if (!string.IsNullOrEmpty(browserPath))
                {
                    // 使用默认浏览器打开URL
                    Process.Start(browserPath, url);
                }
                else
                {
                    throw new Exception("未找到已安装的浏览器。");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"无法打开URL：{url}\n\n{ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Finds the default http handler in two registry steps. The Progid under the user's
        /// UserChoice key names a class, and that class's shell\open\command default value holds
        /// the launch command line. Returns null when a key is absent, the Progid is absent or the
        /// cleaned command is empty.
        /// </summary>
        private string GetDefaultBrowserPath()
        {
            using (RegistryKey userChoiceKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice"))
            {
                if (userChoiceKey != null)
                {
                    object progId = userChoiceKey.GetValue("Progid");
                    if (progId != null)
                    {
                        using (RegistryKey exeKey = Registry.ClassesRoot.OpenSubKey($"{progId}\\shell\\open\\command"))
                        {
                            if (exeKey != null)
                            {
                                // Example: a command line of "C:\Apps\B.exe" --flag %1 becomes
                                // c:\apps\b.exe --flag %1 after lowercasing and quote removal, and
                                // the cut below reduces it to c:\apps\b.exe.
                                string path = exeKey.GetValue(null).ToString().ToLower().Replace("\"", "");
                                if (!string.IsNullOrEmpty(path))
                                {
                                    if (path.Contains(".exe"))
                                    {
                                        path = path.Substring(0, path.LastIndexOf(".exe") + 4);
                                    }
                                    return path;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }
        protected override System.Drawing.Bitmap Icon => CYJ_R7.Properties.Resources.cyj_help;

        public override Guid ComponentGuid
        {
            get { return new Guid("AA51F1FE-F613-4086-995E-BCBDEEF729FC"); }
        }
    }
}
