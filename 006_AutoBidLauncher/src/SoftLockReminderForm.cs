using System;
using System.Drawing;
using System.Windows.Forms;

namespace AutoBidLauncher
{
    /// <summary>Reminds that the company's soft lock is not saved yet; "do not show again" is read when it closes.</summary>
    internal sealed class SoftLockReminderForm : Form
    {
        private readonly CheckBox _doNotShowAgainCheckBox;

        public SoftLockReminderForm()
        {
            Text = "品茗软件锁提醒";
            Icon = LauncherIconProvider.ApplicationIcon;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(440, 190);
            Font = new Font("Microsoft YaHei UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));

            Label messageLabel = new Label
            {
                Text = "未检测到品茗软件锁，当前企业的品茗锁信息也尚未保存到数据库。\r\n\r\n请插入品茗软件锁，系统会自动读取锁号并同步有效期。",
                Location = new Point(20, 20),
                Size = new Size(400, 90)
            };
            _doNotShowAgainCheckBox = new CheckBox
            {
                Text = "不再弹窗",
                AutoSize = true,
                Location = new Point(22, 142)
            };
            Button okButton = new Button
            {
                Text = "知道了",
                DialogResult = DialogResult.OK,
                Location = new Point(320, 136),
                Size = new Size(100, 32)
            };
            okButton.Click += delegate { Close(); };

            Controls.Add(messageLabel);
            Controls.Add(_doNotShowAgainCheckBox);
            Controls.Add(okButton);
            AcceptButton = okButton;
        }

        public bool DoNotShowAgain
        {
            get { return _doNotShowAgainCheckBox.Checked; }
        }
    }
}
