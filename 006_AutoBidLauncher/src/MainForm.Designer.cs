using System.Drawing;
using System.Windows.Forms;

namespace AutoBidLauncher
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu = new System.Windows.Forms.MenuStrip();
            this.homeMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.settingsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contentPanel = new System.Windows.Forms.Panel();
            this._homePanel = new System.Windows.Forms.Panel();
            this.titleLabel = new System.Windows.Forms.Label();
            this._companyLabel = new System.Windows.Forms.Label();
            this.trayTipLabel = new System.Windows.Forms.Label();
            this._settingsPanel = new System.Windows.Forms.Panel();
            this.settingsTitleLabel = new System.Windows.Forms.Label();
            this._brareliaCaStatusLabel = new System.Windows.Forms.Label();
            this._brareliaCaMessageLabel = new System.Windows.Forms.Label();
            this.brareliaCaPinLabel = new System.Windows.Forms.Label();
            this._brareliaCaPinTextBox = new System.Windows.Forms.TextBox();
            this._saveBrareliaCaPinButton = new System.Windows.Forms.Button();
            this._norravikCaStatusLabel = new System.Windows.Forms.Label();
            this._norravikCaMessageLabel = new System.Windows.Forms.Label();
            this.norravikCaPinLabel = new System.Windows.Forms.Label();
            this._norravikCaPinTextBox = new System.Windows.Forms.TextBox();
            this._saveNorravikCaPinButton = new System.Windows.Forms.Button();
            this._valtatoCaStatusLabel = new System.Windows.Forms.Label();
            this._valtatoCaMessageLabel = new System.Windows.Forms.Label();
            this.valtatoCaPinLabel = new System.Windows.Forms.Label();
            this._valtatoCaPinTextBox = new System.Windows.Forms.TextBox();
            this._saveValtatoCaPinButton = new System.Windows.Forms.Button();
            this._settingsMessageLabel = new System.Windows.Forms.Label();
            this._logoutButton = new System.Windows.Forms.Button();
            this.scheduleGroupBox = new System.Windows.Forms.GroupBox();
            this._submitTimeComboBox = new System.Windows.Forms.ComboBox();
            this._customSubmitHoursNumeric = new System.Windows.Forms.NumericUpDown();
            this.submitTimeTipLabel = new System.Windows.Forms.Label();
            this._clarificationDaysComboBox = new System.Windows.Forms.ComboBox();
            this._customClarificationDaysNumeric = new System.Windows.Forms.NumericUpDown();
            this.clarificationTimeTipLabel = new System.Windows.Forms.Label();
            this.signInTimeLabel = new System.Windows.Forms.Label();
            this._signInTimePicker = new System.Windows.Forms.DateTimePicker();
            this.signInTimeTipLabel = new System.Windows.Forms.Label();
            this._saveScheduleButton = new System.Windows.Forms.Button();
            this.softLockGroupBox = new System.Windows.Forms.GroupBox();
            this._softLockStatusLabel = new System.Windows.Forms.Label();
            this.softLockCodeLabel = new System.Windows.Forms.Label();
            this._softLockCodeTextBox = new System.Windows.Forms.TextBox();
            this.softLockValidityTitleLabel = new System.Windows.Forms.Label();
            this._softLockValidityLabel = new System.Windows.Forms.Label();
            this._softLockMessageLabel = new System.Windows.Forms.Label();
            mainMenu.SuspendLayout();
            contentPanel.SuspendLayout();
            _homePanel.SuspendLayout();
            _settingsPanel.SuspendLayout();
            scheduleGroupBox.SuspendLayout();
            softLockGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(_customSubmitHoursNumeric)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(_customClarificationDaysNumeric)).BeginInit();
            SuspendLayout();
            // 
            // mainMenu
            // 
            mainMenu.AutoSize = false;
            mainMenu.BackColor = System.Drawing.Color.FromArgb(245, 247, 250);
            mainMenu.Items.AddRange(new ToolStripItem[] { homeMenuItem, settingsMenuItem, aboutMenuItem });
            mainMenu.Location = new System.Drawing.Point(0, 0);
            mainMenu.Name = "mainMenu";
            mainMenu.Padding = new Padding(18, 5, 0, 5);
            mainMenu.Size = new Size(1180, 70);
            mainMenu.TabIndex = 0;
            // 
            // homeMenuItem
            // 
            homeMenuItem.AutoSize = false;
            homeMenuItem.Name = "homeMenuItem";
            homeMenuItem.Padding = new Padding(14, 3, 14, 3);
            homeMenuItem.Size = new Size(112, 60);
            homeMenuItem.Text = "项目信息";
            homeMenuItem.Click += new System.EventHandler(this.HomeMenuItemClick);
            // 
            // settingsMenuItem
            // 
            settingsMenuItem.AutoSize = false;
            settingsMenuItem.Name = "settingsMenuItem";
            settingsMenuItem.Padding = new Padding(14, 3, 14, 3);
            settingsMenuItem.Size = new Size(88, 60);
            settingsMenuItem.Text = "设置";
            settingsMenuItem.Click += new System.EventHandler(this.SettingsMenuItemClick);
            // 
            // aboutMenuItem
            // 
            aboutMenuItem.AutoSize = false;
            aboutMenuItem.Name = "aboutMenuItem";
            aboutMenuItem.Padding = new Padding(14, 3, 14, 3);
            aboutMenuItem.Size = new Size(88, 60);
            aboutMenuItem.Text = "关于";
            aboutMenuItem.Click += new System.EventHandler(this.AboutMenuItemClick);
            // 
            // contentPanel
            // 
            contentPanel.Controls.Add(this._homePanel);
            contentPanel.Controls.Add(this._settingsPanel);
            contentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            contentPanel.Location = new System.Drawing.Point(0, 70);
            contentPanel.Name = "contentPanel";
            contentPanel.Padding = new Padding(32);
            contentPanel.Size = new Size(1180, 730);
            contentPanel.TabIndex = 1;
            // 
            // _homePanel
            // 
            _homePanel.BackColor = System.Drawing.Color.White;
            _homePanel.Controls.Add(titleLabel);
            _homePanel.Controls.Add(_companyLabel);
            _homePanel.Controls.Add(trayTipLabel);
            _homePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            _homePanel.Location = new System.Drawing.Point(32, 32);
            _homePanel.Name = "_homePanel";
            _homePanel.Size = new Size(1116, 666);
            _homePanel.TabIndex = 0;
            // 
            // titleLabel
            // 
            titleLabel.AutoSize = true;
            titleLabel.Font = new System.Drawing.Font("Microsoft YaHei UI", 20F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 134);
            titleLabel.ForeColor = System.Drawing.Color.FromArgb(35, 64, 92);
            titleLabel.Location = new System.Drawing.Point(24, 28);
            titleLabel.Name = "titleLabel";
            titleLabel.Size = new Size(219, 36);
            titleLabel.TabIndex = 0;
            titleLabel.Text = "AutoBid 已连接";
            // 
            // _companyLabel
            // 
            _companyLabel.ForeColor = System.Drawing.Color.DimGray;
            _companyLabel.Location = new System.Drawing.Point(28, 88);
            _companyLabel.Name = "_companyLabel";
            _companyLabel.Size = new Size(720, 32);
            _companyLabel.TabIndex = 1;
            _companyLabel.Text = "";
            _companyLabel.Visible = false;
            // 
            // trayTipLabel
            // 
            trayTipLabel.ForeColor = System.Drawing.Color.DimGray;
            trayTipLabel.Location = new System.Drawing.Point(28, 138);
            trayTipLabel.Name = "trayTipLabel";
            trayTipLabel.Size = new Size(720, 52);
            trayTipLabel.TabIndex = 2;
            trayTipLabel.Text = "";
            trayTipLabel.Visible = false;
            // 
            // _settingsPanel
            // 
            _settingsPanel.AutoScroll = true;
            _settingsPanel.BackColor = System.Drawing.Color.White;
            _settingsPanel.Controls.Add(settingsTitleLabel);
            _settingsPanel.Controls.Add(this._brareliaCaStatusLabel);
            _settingsPanel.Controls.Add(this._brareliaCaMessageLabel);
            _settingsPanel.Controls.Add(this.brareliaCaPinLabel);
            _settingsPanel.Controls.Add(this._brareliaCaPinTextBox);
            _settingsPanel.Controls.Add(this._saveBrareliaCaPinButton);
            _settingsPanel.Controls.Add(this._norravikCaStatusLabel);
            _settingsPanel.Controls.Add(this._norravikCaMessageLabel);
            _settingsPanel.Controls.Add(this.norravikCaPinLabel);
            _settingsPanel.Controls.Add(this._norravikCaPinTextBox);
            _settingsPanel.Controls.Add(this._saveNorravikCaPinButton);
            _settingsPanel.Controls.Add(this._valtatoCaStatusLabel);
            _settingsPanel.Controls.Add(this._valtatoCaMessageLabel);
            _settingsPanel.Controls.Add(this.valtatoCaPinLabel);
            _settingsPanel.Controls.Add(this._valtatoCaPinTextBox);
            _settingsPanel.Controls.Add(this._saveValtatoCaPinButton);
            _settingsPanel.Controls.Add(this._settingsMessageLabel);
            _settingsPanel.Controls.Add(this._logoutButton);
            _settingsPanel.Controls.Add(scheduleGroupBox);
            _settingsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            _settingsPanel.Location = new System.Drawing.Point(32, 32);
            _settingsPanel.Name = "_settingsPanel";
            _settingsPanel.Size = new Size(1116, 666);
            _settingsPanel.TabIndex = 1;
            // 
            // settingsTitleLabel
            // 
            settingsTitleLabel.AutoSize = true;
            settingsTitleLabel.Font = new System.Drawing.Font("Microsoft YaHei UI", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 134);
            settingsTitleLabel.Location = new System.Drawing.Point(24, 24);
            settingsTitleLabel.Name = "settingsTitleLabel";
            settingsTitleLabel.Size = new Size(63, 31);
            settingsTitleLabel.TabIndex = 0;
            settingsTitleLabel.Text = "设置";
            // 
            // _brareliaCaStatusLabel
            // 
            this._brareliaCaStatusLabel.Location = new System.Drawing.Point(28, 82);
            this._brareliaCaStatusLabel.Name = "_brareliaCaStatusLabel";
            this._brareliaCaStatusLabel.Size = new System.Drawing.Size(520, 28);
            this._brareliaCaStatusLabel.TabIndex = 1;
            this._brareliaCaStatusLabel.Text = "萧山签章锁 PIN：未配置";
            // 
            // _brareliaCaMessageLabel
            // 
            this._brareliaCaMessageLabel.Location = new System.Drawing.Point(28, 110);
            this._brareliaCaMessageLabel.Name = "_brareliaCaMessageLabel";
            this._brareliaCaMessageLabel.Size = new System.Drawing.Size(520, 28);
            this._brareliaCaMessageLabel.TabIndex = 2;
            // 
            // brareliaCaPinLabel
            // 
            this.brareliaCaPinLabel.AutoSize = true;
            this.brareliaCaPinLabel.Location = new System.Drawing.Point(28, 151);
            this.brareliaCaPinLabel.Name = "brareliaCaPinLabel";
            this.brareliaCaPinLabel.Size = new System.Drawing.Size(143, 17);
            this.brareliaCaPinLabel.TabIndex = 3;
            this.brareliaCaPinLabel.Text = "新萧山签章锁 PIN";
            // 
            // _brareliaCaPinTextBox
            // 
            this._brareliaCaPinTextBox.Location = new System.Drawing.Point(188, 147);
            this._brareliaCaPinTextBox.MaxLength = 256;
            this._brareliaCaPinTextBox.Name = "_brareliaCaPinTextBox";
            this._brareliaCaPinTextBox.Size = new System.Drawing.Size(300, 23);
            this._brareliaCaPinTextBox.TabIndex = 4;
            this._brareliaCaPinTextBox.UseSystemPasswordChar = true;
            // 
            // _saveBrareliaCaPinButton
            // 
            this._saveBrareliaCaPinButton.Location = new System.Drawing.Point(188, 184);
            this._saveBrareliaCaPinButton.Name = "_saveBrareliaCaPinButton";
            this._saveBrareliaCaPinButton.Size = new System.Drawing.Size(150, 36);
            this._saveBrareliaCaPinButton.TabIndex = 5;
            this._saveBrareliaCaPinButton.Text = "保存并生效";
            this._saveBrareliaCaPinButton.UseVisualStyleBackColor = true;
            this._saveBrareliaCaPinButton.Click += new System.EventHandler(this.SaveBrareliaCaPinButtonClick);
            // 
            // _norravikCaStatusLabel
            // 
            this._norravikCaStatusLabel.Location = new System.Drawing.Point(560, 82);
            this._norravikCaStatusLabel.Name = "_norravikCaStatusLabel";
            this._norravikCaStatusLabel.Size = new System.Drawing.Size(528, 28);
            this._norravikCaStatusLabel.TabIndex = 6;
            this._norravikCaStatusLabel.Text = "norravik_ca 密码：未配置";
            // 
            // _norravikCaMessageLabel
            // 
            this._norravikCaMessageLabel.Location = new System.Drawing.Point(560, 110);
            this._norravikCaMessageLabel.Name = "_norravikCaMessageLabel";
            this._norravikCaMessageLabel.Size = new System.Drawing.Size(528, 28);
            this._norravikCaMessageLabel.TabIndex = 7;
            // 
            // norravikCaPinLabel
            // 
            this.norravikCaPinLabel.AutoSize = true;
            this.norravikCaPinLabel.Location = new System.Drawing.Point(560, 151);
            this.norravikCaPinLabel.Name = "norravikCaPinLabel";
            this.norravikCaPinLabel.Size = new System.Drawing.Size(143, 17);
            this.norravikCaPinLabel.TabIndex = 8;
            this.norravikCaPinLabel.Text = "新 norravik_ca 密码";
            // 
            // _norravikCaPinTextBox
            // 
            this._norravikCaPinTextBox.Location = new System.Drawing.Point(720, 147);
            this._norravikCaPinTextBox.MaxLength = 256;
            this._norravikCaPinTextBox.Name = "_norravikCaPinTextBox";
            this._norravikCaPinTextBox.Size = new System.Drawing.Size(300, 23);
            this._norravikCaPinTextBox.TabIndex = 9;
            this._norravikCaPinTextBox.UseSystemPasswordChar = true;
            // 
            // _saveNorravikCaPinButton
            // 
            this._saveNorravikCaPinButton.Location = new System.Drawing.Point(720, 184);
            this._saveNorravikCaPinButton.Name = "_saveNorravikCaPinButton";
            this._saveNorravikCaPinButton.Size = new System.Drawing.Size(150, 36);
            this._saveNorravikCaPinButton.TabIndex = 10;
            this._saveNorravikCaPinButton.Text = "保存并生效";
            this._saveNorravikCaPinButton.UseVisualStyleBackColor = true;
            this._saveNorravikCaPinButton.Click += new System.EventHandler(this.SaveNorravikCaPinButtonClick);
            // 
            // _valtatoCaStatusLabel
            // 
            this._valtatoCaStatusLabel.Location = new System.Drawing.Point(800, 234);
            this._valtatoCaStatusLabel.Name = "_valtatoCaStatusLabel";
            this._valtatoCaStatusLabel.Size = new System.Drawing.Size(288, 28);
            this._valtatoCaStatusLabel.TabIndex = 11;
            this._valtatoCaStatusLabel.Text = "valtato_ca PIN：未配置";
            // 
            // _valtatoCaMessageLabel
            // 
            this._valtatoCaMessageLabel.Location = new System.Drawing.Point(800, 262);
            this._valtatoCaMessageLabel.Name = "_valtatoCaMessageLabel";
            this._valtatoCaMessageLabel.Size = new System.Drawing.Size(288, 42);
            this._valtatoCaMessageLabel.TabIndex = 12;
            // 
            // valtatoCaPinLabel
            // 
            this.valtatoCaPinLabel.AutoSize = true;
            this.valtatoCaPinLabel.Location = new System.Drawing.Point(800, 309);
            this.valtatoCaPinLabel.Name = "valtatoCaPinLabel";
            this.valtatoCaPinLabel.Size = new System.Drawing.Size(116, 17);
            this.valtatoCaPinLabel.TabIndex = 13;
            this.valtatoCaPinLabel.Text = "新 valtato_ca PIN";
            // 
            // _valtatoCaPinTextBox
            // 
            this._valtatoCaPinTextBox.Location = new System.Drawing.Point(800, 332);
            this._valtatoCaPinTextBox.MaxLength = 256;
            this._valtatoCaPinTextBox.Name = "_valtatoCaPinTextBox";
            this._valtatoCaPinTextBox.Size = new System.Drawing.Size(288, 23);
            this._valtatoCaPinTextBox.TabIndex = 14;
            this._valtatoCaPinTextBox.UseSystemPasswordChar = true;
            // 
            // _saveValtatoCaPinButton
            // 
            this._saveValtatoCaPinButton.Location = new System.Drawing.Point(800, 361);
            this._saveValtatoCaPinButton.Name = "_saveValtatoCaPinButton";
            this._saveValtatoCaPinButton.Size = new System.Drawing.Size(150, 34);
            this._saveValtatoCaPinButton.TabIndex = 15;
            this._saveValtatoCaPinButton.Text = "保存并生效";
            this._saveValtatoCaPinButton.UseVisualStyleBackColor = true;
            this._saveValtatoCaPinButton.Click += new System.EventHandler(this.SaveValtatoCaPinButtonClick);
            // 
            // _settingsMessageLabel
            // 
            this._settingsMessageLabel.Location = new System.Drawing.Point(800, 400);
            this._settingsMessageLabel.Name = "_settingsMessageLabel";
            this._settingsMessageLabel.Size = new System.Drawing.Size(288, 80);
            this._settingsMessageLabel.TabIndex = 5;
            // 
            // _logoutButton
            // 
            this._logoutButton.ForeColor = System.Drawing.Color.Firebrick;
            this._logoutButton.Location = new System.Drawing.Point(800, 510);
            this._logoutButton.Name = "_logoutButton";
            this._logoutButton.Size = new System.Drawing.Size(150, 36);
            this._logoutButton.TabIndex = 6;
            this._logoutButton.Text = "注销登录";
            this._logoutButton.UseVisualStyleBackColor = true;
            this._logoutButton.Click += new System.EventHandler(this.LogoutButtonClick);
            // 
            // scheduleGroupBox
            // 
            scheduleGroupBox.Controls.Add(this._submitTimeComboBox);
            scheduleGroupBox.Controls.Add(this._customSubmitHoursNumeric);
            scheduleGroupBox.Controls.Add(this.submitTimeTipLabel);
            scheduleGroupBox.Controls.Add(this._clarificationDaysComboBox);
            scheduleGroupBox.Controls.Add(this._customClarificationDaysNumeric);
            scheduleGroupBox.Controls.Add(this.clarificationTimeTipLabel);
            scheduleGroupBox.Controls.Add(this.signInTimeLabel);
            scheduleGroupBox.Controls.Add(this._signInTimePicker);
            scheduleGroupBox.Controls.Add(this.signInTimeTipLabel);
            scheduleGroupBox.Controls.Add(this._saveScheduleButton);
            scheduleGroupBox.Location = new Point(28, 400);
            scheduleGroupBox.Name = "scheduleGroupBox";
            scheduleGroupBox.Size = new Size(748, 252);
            scheduleGroupBox.TabIndex = 5;
            scheduleGroupBox.TabStop = false;
            scheduleGroupBox.Text = "自动任务时间";
            // 
            // _submitTimeComboBox
            // 
            this._submitTimeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._submitTimeComboBox.FormattingEnabled = true;
            this._submitTimeComboBox.Items.AddRange(new object[] { "实时投标", "提前 1 天", "提前 2 天", "提前 3 天", "自定义小时数" });
            this._submitTimeComboBox.Location = new Point(20, 29);
            this._submitTimeComboBox.Name = "_submitTimeComboBox";
            this._submitTimeComboBox.Size = new Size(140, 25);
            this._submitTimeComboBox.SelectedIndex = 0;
            this._submitTimeComboBox.SelectedIndexChanged += new System.EventHandler(this.SubmitTimeComboBoxChanged);
            // 
            // _customSubmitHoursNumeric
            // 
            this._customSubmitHoursNumeric.Enabled = false;
            this._customSubmitHoursNumeric.Location = new Point(178, 30);
            this._customSubmitHoursNumeric.Maximum = new decimal(new int[] { 8760, 0, 0, 0 });
            this._customSubmitHoursNumeric.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this._customSubmitHoursNumeric.Name = "_customSubmitHoursNumeric";
            this._customSubmitHoursNumeric.Size = new Size(88, 23);
            this._customSubmitHoursNumeric.Value = new decimal(new int[] { 4, 0, 0, 0 });
            // 
            // submitTimeTipLabel
            // 
            submitTimeTipLabel.ForeColor = System.Drawing.Color.DimGray;
            submitTimeTipLabel.Location = new Point(20, 61);
            submitTimeTipLabel.Name = "submitTimeTipLabel";
            submitTimeTipLabel.Size = new Size(690, 32);
            submitTimeTipLabel.Text = "投标时间：除实时投标外，所有提前时间均从项目截止日 00:00 向前计算。";
            // 
            // _clarificationDaysComboBox
            // 
            this._clarificationDaysComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._clarificationDaysComboBox.FormattingEnabled = true;
            this._clarificationDaysComboBox.Items.AddRange(new object[] { "提前 1 天", "提前 2 天", "提前 3 天", "自定义天数" });
            this._clarificationDaysComboBox.Location = new Point(20, 97);
            this._clarificationDaysComboBox.Name = "_clarificationDaysComboBox";
            this._clarificationDaysComboBox.Size = new Size(140, 25);
            this._clarificationDaysComboBox.SelectedIndex = 0;
            this._clarificationDaysComboBox.Visible = false;
            this._clarificationDaysComboBox.SelectedIndexChanged += new System.EventHandler(this.ClarificationDaysComboBoxChanged);
            // 
            // _customClarificationDaysNumeric
            // 
            this._customClarificationDaysNumeric.Enabled = false;
            this._customClarificationDaysNumeric.Location = new Point(178, 98);
            this._customClarificationDaysNumeric.Maximum = new decimal(new int[] { 365, 0, 0, 0 });
            this._customClarificationDaysNumeric.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this._customClarificationDaysNumeric.Name = "_customClarificationDaysNumeric";
            this._customClarificationDaysNumeric.Size = new Size(88, 23);
            this._customClarificationDaysNumeric.Value = new decimal(new int[] { 4, 0, 0, 0 });
            this._customClarificationDaysNumeric.Visible = false;
            // 
            // clarificationTimeTipLabel
            // 
            clarificationTimeTipLabel.ForeColor = System.Drawing.Color.DimGray;
            clarificationTimeTipLabel.Location = new Point(20, 129);
            clarificationTimeTipLabel.Name = "clarificationTimeTipLabel";
            clarificationTimeTipLabel.Size = new Size(690, 32);
            clarificationTimeTipLabel.Text = "澄清文件检查时间：招标文件下载后按项目截止时间提前所选天数检查；计划时间已过则立即检查。";
            clarificationTimeTipLabel.Visible = false;
            // 
            // signInTimeLabel
            // 
            signInTimeLabel.AutoSize = true;
            signInTimeLabel.Location = new Point(20, 103);
            signInTimeLabel.Name = "signInTimeLabel";
            signInTimeLabel.Size = new Size(116, 17);
            signInTimeLabel.Text = "签到时间（截止日）";
            // 
            // _signInTimePicker
            // 
            this._signInTimePicker.CustomFormat = "HH:mm";
            this._signInTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this._signInTimePicker.Location = new Point(214, 100);
            this._signInTimePicker.Name = "_signInTimePicker";
            this._signInTimePicker.ShowUpDown = true;
            this._signInTimePicker.Size = new Size(92, 23);
            this._signInTimePicker.Value = new System.DateTime(2000, 1, 1, 0, 30, 0, 0);
            // 
            // signInTimeTipLabel
            // 
            signInTimeTipLabel.ForeColor = System.Drawing.Color.DimGray;
            signInTimeTipLabel.Location = new Point(326, 102);
            signInTimeTipLabel.Name = "signInTimeTipLabel";
            signInTimeTipLabel.Size = new Size(392, 40);
            signInTimeTipLabel.Text = "到点先检查澄清文件，无澄清再签到；两者失败后均每 10 分钟重试，最多共 3 次。";
            // 
            // _saveScheduleButton
            // 
            this._saveScheduleButton.Location = new Point(214, 151);
            this._saveScheduleButton.Name = "_saveScheduleButton";
            this._saveScheduleButton.Size = new Size(150, 34);
            this._saveScheduleButton.Text = "保存任务时间";
            this._saveScheduleButton.UseVisualStyleBackColor = true;
            this._saveScheduleButton.Click += new System.EventHandler(this.SaveScheduleButtonClick);
            // 
            // softLockGroupBox
            // 
            softLockGroupBox.Controls.Add(this._softLockStatusLabel);
            softLockGroupBox.Controls.Add(this.softLockCodeLabel);
            softLockGroupBox.Controls.Add(this._softLockCodeTextBox);
            softLockGroupBox.Controls.Add(this.softLockValidityTitleLabel);
            softLockGroupBox.Controls.Add(this._softLockValidityLabel);
            softLockGroupBox.Controls.Add(this._softLockMessageLabel);
            softLockGroupBox.Location = new Point(28, 234);
            softLockGroupBox.Name = "softLockGroupBox";
            softLockGroupBox.Size = new Size(748, 150);
            softLockGroupBox.TabIndex = 7;
            softLockGroupBox.TabStop = false;
            softLockGroupBox.Text = "品茗软件锁";
            // 
            // _softLockStatusLabel
            // 
            this._softLockStatusLabel.ForeColor = System.Drawing.Color.DimGray;
            this._softLockStatusLabel.Location = new Point(18, 28);
            this._softLockStatusLabel.Name = "_softLockStatusLabel";
            this._softLockStatusLabel.Size = new Size(420, 24);
            this._softLockStatusLabel.Text = "状态：未保存";
            // 
            // softLockCodeLabel
            // 
            this.softLockCodeLabel.AutoSize = true;
            this.softLockCodeLabel.Location = new Point(18, 64);
            this.softLockCodeLabel.Name = "softLockCodeLabel";
            this.softLockCodeLabel.Text = "投标软件锁号（SoftCode）";
            // 
            // _softLockCodeTextBox
            // 
            this._softLockCodeTextBox.Location = new Point(188, 60);
            this._softLockCodeTextBox.Name = "_softLockCodeTextBox";
            this._softLockCodeTextBox.ReadOnly = true;
            this._softLockCodeTextBox.Size = new Size(260, 23);
            // 
            // softLockValidityTitleLabel
            // 
            this.softLockValidityTitleLabel.AutoSize = true;
            this.softLockValidityTitleLabel.Location = new Point(18, 102);
            this.softLockValidityTitleLabel.Name = "softLockValidityTitleLabel";
            this.softLockValidityTitleLabel.Text = "有效期";
            // 
            // _softLockValidityLabel
            // 
            this._softLockValidityLabel.ForeColor = System.Drawing.Color.DimGray;
            this._softLockValidityLabel.Location = new Point(188, 94);
            this._softLockValidityLabel.Name = "_softLockValidityLabel";
            this._softLockValidityLabel.Size = new Size(360, 44);
            this._softLockValidityLabel.Text = "尚未保存";
            // 
            // _softLockMessageLabel
            // 
            this._softLockMessageLabel.Location = new Point(470, 28);
            this._softLockMessageLabel.Name = "_softLockMessageLabel";
            this._softLockMessageLabel.Size = new Size(255, 54);
            // 
            // MainForm
            // 
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            ClientSize = new Size(1180, 800);
            Controls.Add(contentPanel);
            Controls.Add(mainMenu);
            Font = new Font("Microsoft YaHei UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 134);
            MainMenuStrip = mainMenu;
            MinimumSize = new Size(1040, 720);
            Name = "MainForm";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "AutoBid 项目信息";
            mainMenu.ResumeLayout(false);
            mainMenu.PerformLayout();
            contentPanel.ResumeLayout(false);
            _homePanel.ResumeLayout(false);
            _homePanel.PerformLayout();
            _settingsPanel.ResumeLayout(false);
            _settingsPanel.PerformLayout();
            scheduleGroupBox.ResumeLayout(false);
            scheduleGroupBox.PerformLayout();
            softLockGroupBox.ResumeLayout(false);
            softLockGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(_customSubmitHoursNumeric)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(_customClarificationDaysNumeric)).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private System.Windows.Forms.MenuStrip mainMenu;
        private System.Windows.Forms.ToolStripMenuItem homeMenuItem;
        private System.Windows.Forms.ToolStripMenuItem settingsMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutMenuItem;
        private System.Windows.Forms.Panel contentPanel;
        private System.Windows.Forms.Panel _homePanel;
        private System.Windows.Forms.Label titleLabel;
        private System.Windows.Forms.Label _companyLabel;
        private System.Windows.Forms.Label trayTipLabel;
        private System.Windows.Forms.Panel _settingsPanel;
        private System.Windows.Forms.Label settingsTitleLabel;
        private System.Windows.Forms.Label _brareliaCaStatusLabel;
        private System.Windows.Forms.Label _brareliaCaMessageLabel;
        private System.Windows.Forms.Label brareliaCaPinLabel;
        private System.Windows.Forms.TextBox _brareliaCaPinTextBox;
        private System.Windows.Forms.Button _saveBrareliaCaPinButton;
        private System.Windows.Forms.Label _norravikCaStatusLabel;
        private System.Windows.Forms.Label _norravikCaMessageLabel;
        private System.Windows.Forms.Label norravikCaPinLabel;
        private System.Windows.Forms.TextBox _norravikCaPinTextBox;
        private System.Windows.Forms.Button _saveNorravikCaPinButton;
        private System.Windows.Forms.Label _valtatoCaStatusLabel;
        private System.Windows.Forms.Label _valtatoCaMessageLabel;
        private System.Windows.Forms.Label valtatoCaPinLabel;
        private System.Windows.Forms.TextBox _valtatoCaPinTextBox;
        private System.Windows.Forms.Button _saveValtatoCaPinButton;
        private System.Windows.Forms.Label _settingsMessageLabel;
        private System.Windows.Forms.Button _logoutButton;
        private System.Windows.Forms.GroupBox scheduleGroupBox;
        private System.Windows.Forms.ComboBox _submitTimeComboBox;
        private System.Windows.Forms.NumericUpDown _customSubmitHoursNumeric;
        private System.Windows.Forms.Label submitTimeTipLabel;
        private System.Windows.Forms.ComboBox _clarificationDaysComboBox;
        private System.Windows.Forms.NumericUpDown _customClarificationDaysNumeric;
        private System.Windows.Forms.Label clarificationTimeTipLabel;
        private System.Windows.Forms.Label signInTimeLabel;
        private System.Windows.Forms.DateTimePicker _signInTimePicker;
        private System.Windows.Forms.Label signInTimeTipLabel;
        private System.Windows.Forms.Button _saveScheduleButton;
        private System.Windows.Forms.GroupBox softLockGroupBox;
        private System.Windows.Forms.Label _softLockStatusLabel;
        private System.Windows.Forms.Label softLockCodeLabel;
        private System.Windows.Forms.TextBox _softLockCodeTextBox;
        private System.Windows.Forms.Label softLockValidityTitleLabel;
        private System.Windows.Forms.Label _softLockValidityLabel;
        private System.Windows.Forms.Label _softLockMessageLabel;
    }
}
