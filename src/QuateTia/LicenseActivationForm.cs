/*
 * Builds a fixed-size dialog with a prompt, one text box and an Activate and a Cancel button.
 * Neither button runs any code: each only carries a DialogResult, so the form never activates
 * anything itself, and a caller reads EnteredSerial once the dialog closes with OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace QuateTia
{
    /// <summary>
    /// 激活窗口：输入序列号，确认后由调用方完成激活。
    /// </summary>
    public class LicenseActivationForm : Form
    {
        private readonly TextBox serialTextBox;

        public LicenseActivationForm()
        {
            Text = "激活插件";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(320, 110);

            Label promptLabel = new Label { Text = "请输入序列号：", Location = new Point(12, 12), AutoSize = true };
            serialTextBox = new TextBox { Location = new Point(12, 36), Width = 296 };
            // A button's DialogResult closes a form shown with ShowDialog and hands that result
            // back, so this button returns OK without needing a click handler.
            Button activateButton = new Button { Text = "激活", DialogResult = DialogResult.OK, Location = new Point(152, 72) };
            Button cancelButton = new Button { Text = "取消", DialogResult = DialogResult.Cancel, Location = new Point(233, 72) };

            Controls.AddRange(new Control[] { promptLabel, serialTextBox, activateButton, cancelButton });
            // Enter acts as Activate and Escape as Cancel.
            AcceptButton = activateButton;
            CancelButton = cancelButton;
        }

        // 用户输入的序列号
        public string EnteredSerial => serialTextBox.Text;
    }
}
