/*
 * A login dialog that checks its input, hashes the password with PasswordHasher.ComputeMd5, and
 * passes the phone and hash to LoginRequested subscribers. It performs no login itself. Its owner
 * drives the dialog's state through SetBusy, SetMessage, SetCompanyName and FocusCredentials.
 * RegisterRequested only reports that the register link was clicked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AutoBidLauncher
{
    /// <summary>
    /// As raised by LoginButtonClick, it carries the trimmed phone number and the password hash,
    /// not the plain password.
    /// </summary>
    internal sealed class LoginRequestedEventArgs : EventArgs
    {
        public LoginRequestedEventArgs(string phone, string passwordMd5)
        {
            Phone = phone;
            PasswordMd5 = passwordMd5;
        }

        public string Phone { get; private set; }
        public string PasswordMd5 { get; private set; }
    }

    internal sealed class LoginForm : Form
    {
        private System.ComponentModel.IContainer components;

        private Label titleLabel;
        private Label phoneLabel;
        private TextBox _phoneTextBox;
        private Label passwordLabel;
        private TextBox _passwordTextBox;
        private Label _messageLabel;
        private Button _loginButton;
        private LinkLabel _registerLink;

        public LoginForm()
        {
            InitializeComponent();
            Icon = LauncherIconProvider.ApplicationIcon;
        }

        public event EventHandler<LoginRequestedEventArgs> LoginRequested;
        public event EventHandler RegisterRequested;

        /// <summary>
        /// While busy, all inputs are disabled and the message shows in grey. When busy is false,
        /// the message shows in the error colour, and a null message shows nothing.
        /// </summary>
        public void SetBusy(bool busy, string message)
        {
            _phoneTextBox.Enabled = !busy;
            _passwordTextBox.Enabled = !busy;
            _loginButton.Enabled = !busy;
            _registerLink.Enabled = !busy;
            UseWaitCursor = busy;
            SetMessage(message, busy ? Color.DimGray : Color.Firebrick);
        }

        public void SetMessage(string message, Color color)
        {
            _messageLabel.ForeColor = color;
            _messageLabel.Text = message ?? string.Empty;
        }

        public void SetCompanyName(string companyName)
        {
            Text = string.IsNullOrWhiteSpace(companyName)
                ? "AutoBid 登录"
                : "AutoBid 登录 - " + companyName.Trim();
        }

        public void FocusCredentials()
        {
            if (string.IsNullOrWhiteSpace(_phoneTextBox.Text))
            {
                _phoneTextBox.Focus();
            }
            else
            {
                _passwordTextBox.Focus();
            }
        }

        private void LoginButtonClick(object sender, EventArgs eventArgs)
        {
            // Only the phone is trimmed; leading and trailing spaces in the password are kept and
            // hashed.
            string phone = _phoneTextBox.Text.Trim();
            string password = _passwordTextBox.Text;
            if (phone.Length == 0)
            {
                SetMessage("请输入手机号。", Color.Firebrick);
                _phoneTextBox.Focus();
                return;
            }

            if (password.Length == 0)
            {
                SetMessage("请输入密码。", Color.Firebrick);
                _passwordTextBox.Focus();
                return;
            }

            string passwordMd5 = PasswordHasher.ComputeMd5(password);
            // The password box is cleared before the event is raised, so after a failed login the
            // password has to be typed again.
            _passwordTextBox.Clear();
            password = null;
            // The handler is copied to a local first, so a subscriber detaching after the null
            // check cannot cause a null call.
            EventHandler<LoginRequestedEventArgs> handler = LoginRequested;
            if (handler != null)
            {
                handler(this, new LoginRequestedEventArgs(phone, passwordMd5));
            }
        }

        private void RegisterLinkClicked(object sender, LinkLabelLinkClickedEventArgs eventArgs)
        {
            EventHandler handler = RegisterRequested;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// AcceptButton makes Enter run LoginButtonClick, and TabIndex orders focus from the phone
        /// box through to the register link.
        /// </summary>
        private void InitializeComponent()
        {
            titleLabel = new Label();
            phoneLabel = new Label();
            _phoneTextBox = new TextBox();
            passwordLabel = new Label();
            _passwordTextBox = new TextBox();
            _messageLabel = new Label();
            _loginButton = new Button();
            _registerLink = new LinkLabel();
            SuspendLayout();

            titleLabel.Font = new Font("Microsoft YaHei UI", 16F, FontStyle.Bold, GraphicsUnit.Point, 134);
            titleLabel.Location = new Point(40, 24);
            titleLabel.Name = "titleLabel";
            titleLabel.Size = new Size(330, 38);
            titleLabel.TabIndex = 0;
            titleLabel.Text = "登录 AutoBid";
            titleLabel.TextAlign = ContentAlignment.MiddleCenter;

            phoneLabel.AutoSize = true;
            phoneLabel.Location = new Point(48, 82);
            phoneLabel.Name = "phoneLabel";
            phoneLabel.Size = new Size(44, 17);
            phoneLabel.TabIndex = 1;
            phoneLabel.Text = "手机号";

            _phoneTextBox.Location = new Point(118, 78);
            _phoneTextBox.MaxLength = 32;
            _phoneTextBox.Name = "_phoneTextBox";
            _phoneTextBox.Size = new Size(242, 23);
            _phoneTextBox.TabIndex = 2;

            passwordLabel.AutoSize = true;
            passwordLabel.Location = new Point(48, 127);
            passwordLabel.Name = "passwordLabel";
            passwordLabel.Size = new Size(32, 17);
            passwordLabel.TabIndex = 3;
            passwordLabel.Text = "密码";

            _passwordTextBox.Location = new Point(118, 123);
            _passwordTextBox.MaxLength = 256;
            _passwordTextBox.Name = "_passwordTextBox";
            _passwordTextBox.Size = new Size(242, 23);
            _passwordTextBox.TabIndex = 4;
            _passwordTextBox.UseSystemPasswordChar = true;

            _messageLabel.AutoEllipsis = true;
            _messageLabel.ForeColor = Color.Firebrick;
            _messageLabel.Location = new Point(48, 158);
            _messageLabel.Name = "_messageLabel";
            _messageLabel.Size = new Size(312, 38);
            _messageLabel.TabIndex = 5;
            _messageLabel.TextAlign = ContentAlignment.MiddleLeft;

            _loginButton.Location = new Point(118, 202);
            _loginButton.Name = "_loginButton";
            _loginButton.Size = new Size(242, 34);
            _loginButton.TabIndex = 6;
            _loginButton.Text = "登录";
            _loginButton.UseVisualStyleBackColor = true;
            _loginButton.Click += LoginButtonClick;

            _registerLink.AutoSize = true;
            _registerLink.Location = new Point(292, 249);
            _registerLink.Name = "_registerLink";
            _registerLink.Size = new Size(56, 17);
            _registerLink.TabIndex = 7;
            _registerLink.TabStop = true;
            _registerLink.Text = "注册账号";
            _registerLink.LinkClicked += RegisterLinkClicked;

            AcceptButton = _loginButton;
            AutoScaleMode = AutoScaleMode.Dpi;
            ClientSize = new Size(410, 286);
            Controls.Add(_registerLink);
            Controls.Add(_loginButton);
            Controls.Add(_messageLabel);
            Controls.Add(_passwordTextBox);
            Controls.Add(passwordLabel);
            Controls.Add(_phoneTextBox);
            Controls.Add(phoneLabel);
            Controls.Add(titleLabel);
            Font = new Font("Microsoft YaHei UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 134);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "LoginForm";
            ShowIcon = true;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "AutoBid 登录";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
