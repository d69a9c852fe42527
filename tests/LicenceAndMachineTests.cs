/*
 * Tests the licence guard, the activation dialog and menu, saved settings, the MAC-checked
 * encryption component, the MAC address output and the help button. Each test drives components
 * through Host: SetLicence resets the static licence flags first, SolveWith runs one solve, and
 * AnswerDialogs answers any windows opened on the way. The licence flags and the cache file are
 * shared by all tests, which is why the assembly runs them one at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using QuateTia;
using RenroVo.PointGridPlugin;
using Rhino.Geometry;
using Xunit;

namespace RenroVo.Tests
{
    public class LicenceAndMachineTests
    {
        /// <summary>
        /// The licence check writes its outcome to this file; tests delete or overwrite it and then
        /// read back what the check wrote.
        /// </summary>
        private static readonly string CacheFile = Path.Combine(Path.GetTempPath(), "QuateTia_LicenseCache.tmp");

        // The dialog opens on a thread of its own; the test waits for it and closes it there.
        private static void CloseActivationDialog()
        {
            // Polls up to 100 times at 100 ms, about ten seconds, for the dialog to appear.
            LicenseActivationForm dialog = null;
            for (int i = 0; i < 100 && dialog == null; i++)
            {
                Thread.Sleep(100);
                dialog = Application.OpenForms.OfType<LicenseActivationForm>().FirstOrDefault();
            }
            Assert.NotNull(dialog);
            Assert.Equal("激活插件", dialog.Text);
            // The form belongs to its own thread, so Close is run there through Invoke; the loop
            // after it waits up to five seconds for every form to go.
            dialog.Invoke(new Action(dialog.Close));
            for (int i = 0; i < 50 && Application.OpenForms.Count > 0; i++) Thread.Sleep(100);
        }

        [Fact]
        public void GuardedComponentRefusesWhileNotLicensed()
        {
            // Marks the check as done and failed, so the guarded component must refuse.
            Host.SetLicence(true, false);
            var grid = new PointGridComponent().SolveWith(new Point3d(0, 0, 0), 2, 3, 1.0, 1.0);
            // The only error is the not-activated message, and nothing reaches the first output.
            Assert.Equal(new[] { "插件未激活，请激活插件后使用。" }, grid.Errors());
            Assert.Empty(grid.Out(0));
        }

        [Fact]
        public void UnreachableLicenceDatabaseRefusesWritesNotLicensedAndOpensTheDialog()
        {
            // Uninitialized forces IsLicensed to run its check, and deleting the cache proves the
            // file read next was written by that check.
            Host.SetLicence(false, false);
            File.Delete(CacheFile);
            Assert.False(GH_PluginLicenseManager.IsLicensed());
            Assert.Equal("NotLicensed", File.ReadAllText(CacheFile));
            CloseActivationDialog();

            // A cache that says Licensed grants nothing: the database is asked again.
            File.WriteAllText(CacheFile, "Licensed");
            // Resets the flag so the check runs again instead of reusing the earlier result.
            Host.SetLicence(false, false);
            Assert.False(GH_PluginLicenseManager.IsLicensed());
            Assert.Equal("NotLicensed", File.ReadAllText(CacheFile));
            CloseActivationDialog();
        }

        [Fact]
        public void ActivationMenuOpensTheDialogAndActivatesTheTypedSerial()
        {
            var menu = new ContextMenuStrip();
            new LicenseActivationComponent().AppendMenuItems(menu);
            var item = Assert.Single(menu.Items.Cast<ToolStripItem>());
            Assert.Equal("激活插件", item.Text);

            Host.SetLicence(true, false);
            // A serial of two spaces counts as empty; one message box is expected and its text
            // returned.
            Assert.Equal(new[] { "序列号不能为空" }, Host.AnswerDialogs(item.PerformClick, "  ", 1));
            // A made-up serial gets a single error box, and the licence stays off afterwards.
            Assert.StartsWith("激活发生错误", Assert.Single(Host.AnswerDialogs(item.PerformClick, "ABCD-1234", 1)));
            Assert.False(GH_PluginLicenseManager.IsLicensed());
        }

        [Fact]
        public void SettingsKeepASavedSerialAcrossReads()
        {
            // A Base64 value can hold '=', '+' and '/', like "x=y" below, so values with such
            // characters must read back intact; writing "old" first shows that the last write
            // wins.
            string serial = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
            Settings.SetString("Test.Serial", "old");
            Settings.SetString("Test.Serial", serial);
            Settings.SetString("Test.Other", "x=y");
            Assert.Equal(serial, Settings.GetString("Test.Serial"));
            Assert.Equal("x=y", Settings.GetString("Test.Other"));
            Assert.Equal("none", Settings.GetString("Test.Missing", "none"));
        }

        [Fact]
        public void MacEncryptionPassesDataOnlyForAValidatedSerial()
        {
            var encryption = new JMEncryptionComponent().SolveWith("SERIAL-1", "data");
            Assert.StartsWith("数据库连接或验证时发生错误", encryption.Errors()[0]);
            Assert.Equal("验证失败，请检查序列号和授权的MAC地址。", encryption.Errors().Last());
            Assert.Empty(encryption.Out(0));

            // A serial that failed is not checked again until it changes.
            encryption.SolveWith();
            Assert.Empty(encryption.Errors());
            Assert.Empty(encryption.Out(0));

            // Marks the component as already validated for "SERIAL-2", skipping the database.
            var flags = BindingFlags.NonPublic | BindingFlags.Instance;
            typeof(JMEncryptionComponent).GetField("isValidated", flags).SetValue(encryption, true);
            typeof(JMEncryptionComponent).GetField("validationFailed", flags).SetValue(encryption, false);
            typeof(JMEncryptionComponent).GetField("lastValidatedSerialNumber", flags).SetValue(encryption, "SERIAL-2");
            Assert.Equal("data", Assert.Single(encryption.SolveWith("SERIAL-2").Out(0)));

            // "serial-2" differs from "SERIAL-2" only in case, yet it is checked again and fails,
            // so the comparison is case-sensitive.
            encryption.SolveWith("serial-2");
            Assert.Equal("验证失败，请检查序列号和授权的MAC地址。", encryption.Errors().Last());
            Assert.Empty(encryption.Out(0));
        }

        [Fact]
        public void MacAddressComesOutAsColonSeparatedUpperCaseHex()
        {
            var component = new GetMacAddressComponent().SolveWith();
            Assert.Empty(component.Errors());
            // Matches for example "00:1A:2B:3C:4D:5E": at least two pairs.
            Assert.Matches(new Regex("^[0-9A-F]{2}(:[0-9A-F]{2})+$"), (string)Assert.Single(component.Out(0)));
        }

        [Fact]
        public void HelpOpensTheUrlWithTheProgramRegisteredForHttpLinks()
        {
            string folder = Path.Combine(Path.GetTempPath(), "renrovo-browser-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string browser = Path.Combine(folder, "browser.sh"), opened = Path.Combine(folder, "opened.txt");
            // A shell script that writes its first argument, the URL, into opened.txt; chmod makes
            // it runnable.
            File.WriteAllText(browser, $"#!/bin/sh\necho \"$1\" > {opened}\n");
            System.Diagnostics.Process.Start("chmod", $"+x {browser}").WaitForExit();
            const string choice = @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice";
            const string progId = "RenroVoTestBrowser";
            // UserChoice names the progid whose open command runs the script for http links.
            using (var key = Registry.CurrentUser.CreateSubKey(choice)) key.SetValue("Progid", progId);
            using (var key = Registry.ClassesRoot.CreateSubKey(progId + @"\shell\open\command")) key.SetValue(null, $"\"{browser}\"");
            try
            {
                // Zero message boxes are expected, so AnswerDialogs returns as soon as the action
                // ends; any box shown would still land in texts.
                var texts = Host.AnswerDialogs(() => new BrowserButtonComponent().SolveWith(), null, 0);
                Assert.Empty(texts);
                for (int i = 0; i < 50 && !File.Exists(opened); i++) Thread.Sleep(100);
                Assert.Equal("http://plugin-help.example", File.ReadAllText(opened).Trim());
            }
            finally
            {
                // Runs even when an assertion fails, so the registry keys and folder never outlive
                // the test.
                Registry.CurrentUser.DeleteSubKeyTree(choice);
                Registry.ClassesRoot.DeleteSubKeyTree(progId);
                Directory.Delete(folder, true);
            }
        }
    }
}
