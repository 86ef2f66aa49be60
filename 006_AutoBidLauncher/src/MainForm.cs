/*
 * Hosts a desktop window with three pages stacked in contentPanel: a project-queue grid on the
 * home panel, the settings panel with task-schedule controls, and a regional CA panel that also
 * takes over the soft-lock group box. The form saves nothing itself. User input goes out through
 * its public events, and the host calls the Set*, Set*Busy and Show* methods to reflect the
 * results. Each Set*Busy method enables or disables a shared set of inputs and the wait cursor, so
 * the last busy call decides what stays usable. The constructor's order matters because the
 * regional page creates the CA menu item that icon setup later decorates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using AutoBidShared;

namespace AutoBidLauncher
{
    internal sealed partial class MainForm : Form
    {
        /// <summary>
        /// Stays null until InitializeProjectInformationPage runs, which is why
        /// RefreshProjectInformation checks it before use.
        /// </summary>
        private DataGridView _projectGrid;
        private Label _projectSummaryLabel;
        private Label _projectRefreshLabel;
        private Button _projectRefreshButton;
        /// <summary>
        /// Called on every refresh. Its result is copied into a new list before binding, so the
        /// grid never holds the provider's own list.
        /// </summary>
        private readonly Func<IList<ProjectQueueItem>> _projectProvider;
        /// <summary>
        /// The single open reminder window, or null when none is open. It is cleared by
        /// CloseSoftLockReminder or by the reminder's own FormClosed handler.
        /// </summary>
        private SoftLockReminderForm _softLockReminderForm;
        /// <summary>
        /// Created at run time and docked into contentPanel beside the designer panels. It also
        /// becomes the host of softLockGroupBox.
        /// </summary>
        private RegionalCaManagementControl _regionalCaPanel;
        private ToolStripMenuItem _caMenuItem;
        /// <summary>
        /// One shared bold font for the Status column, so cell formatting does not create a new
        /// Font for every painted cell.
        /// </summary>
        private static readonly Font StatusCellFont = new Font("Microsoft YaHei UI", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(134)));

        public MainForm(Func<IList<ProjectQueueItem>> projectProvider)
        {
            // A null provider would only fail later inside RefreshProjectInformation, so it is
            // rejected here at construction.
            if (projectProvider == null)
            {
                throw new ArgumentNullException("projectProvider");
            }
            _projectProvider = projectProvider;
            InitializeComponent();
            // Must run before ApplyNavigationIcons, which sets an image on _caMenuItem; that item
            // is only created here, so swapping the two calls would cause a
            // NullReferenceException.
            InitializeRegionalCaPage();
            Icon = LauncherIconProvider.ApplicationIcon;
            // Builds the grid, labels and refresh button on _homePanel. It uses _homePanel's size
            // at this moment to place them.
            InitializeProjectInformationPage();
            ApplyNavigationIcons();
            // The regional panel was brought to front but hidden, so this puts the home panel on
            // top as the first visible page.
            ShowPage(_homePanel);
        }

        #region Public API

        /// <summary>
        /// The save and logout events carry the user's input to the host. The form does no
        /// persistence and waits for the matching Set* call to report the outcome.
        /// </summary>
        public event EventHandler<BrareliaCaPinSaveRequestedEventArgs> BrareliaCaPinSaveRequested;
        public event EventHandler<NorravikCaPinSaveRequestedEventArgs> NorravikCaPinSaveRequested;
        public event EventHandler<ValtatoCaPinSaveRequestedEventArgs> ValtatoCaPinSaveRequested;
        public event EventHandler<RegionalCaSettingsSaveRequestedEventArgs> RegionalCaSettingsSaveRequested;
        public event EventHandler<TaskScheduleSaveRequestedEventArgs> TaskScheduleSaveRequested;
        public event EventHandler SoftLockReminderSuppressionRequested;
        public event EventHandler LogoutRequested;

        /// <summary>
        /// Null or whitespace-only names fall back to the default title. For example, "  X " is
        /// trimmed and becomes "AutoBid - X".
        /// </summary>
        public void SetCompanyName(string companyName)
        {
            string name = (companyName ?? "").Trim();
            Text = name.Length == 0 ? "AutoBid 项目信息" : "AutoBid - " + name;
        }
        /// <summary>
        /// Only the label text and colour change, green when configured and grey otherwise. The PIN
        /// itself is never shown.
        /// </summary>
        public void SetBrareliaCaPinConfigured(bool configured)
        {
            _brareliaCaStatusLabel.Text = configured ? "萧山签章锁 PIN：已配置" : "萧山签章锁 PIN：未配置";
            _brareliaCaStatusLabel.ForeColor = configured ? Color.SeaGreen : Color.DimGray;
        }

        public void SetNorravikCaPinConfigured(bool configured)
        {
            _norravikCaStatusLabel.Text = configured ? "norravik_ca 密码：已配置" : "norravik_ca 密码：未配置";
            _norravikCaStatusLabel.ForeColor = configured ? Color.SeaGreen : Color.DimGray;
        }

        public void SetValtatoCaPinConfigured(bool configured)
        {
            _valtatoCaStatusLabel.Text = configured ? "valtato_ca PIN：已配置" : "valtato_ca PIN：未配置";
            _valtatoCaStatusLabel.ForeColor = configured ? Color.SeaGreen : Color.DimGray;
        }

        /// <summary>
        /// State matching is case- and space-insensitive: " Valid " is treated as "valid". The
        /// status text follows the state alone, except for the unconfigured "missing" case. A
        /// configured lock that reports "missing" therefore falls through to the unavailable
        /// branch.
        /// </summary>
        public void SetSoftLock(bool configured, string softCode, string validFrom, string validUntil, string state)
        {
            string normalizedState = (state ?? "").Trim().ToLowerInvariant();
            // The reminder stays open only in the one case it is about: no lock configured and the
            // state is "missing".
            if (configured || normalizedState != "missing")
            {
                CloseSoftLockReminder();
            }
            // An unconfigured lock clears the code box even when a code was passed in.
            _softLockCodeTextBox.Text = configured ? (softCode ?? "") : "";
            // Both ends are shown on two lines, each passed through FormatSoftLockTimestamp, so an
            // unparseable value is shown as-is and a blank one as "-".
            _softLockValidityLabel.Text = configured
                ? FormatSoftLockTimestamp(validFrom) + " 至\r\n" + FormatSoftLockTimestamp(validUntil)
                : "尚未保存";

            // This branch order matters, because "missing" is only grey when nothing is
            // configured; any other unknown state ends up in the red "unavailable" branch.
            if (!configured && normalizedState == "missing")
            {
                _softLockStatusLabel.Text = "状态：未保存";
                _softLockStatusLabel.ForeColor = Color.DimGray;
                _softLockValidityLabel.ForeColor = Color.DimGray;
            }
            else if (normalizedState == "valid")
            {
                _softLockStatusLabel.Text = "状态：有效";
                _softLockStatusLabel.ForeColor = Color.SeaGreen;
                _softLockValidityLabel.ForeColor = Color.SeaGreen;
            }
            else if (normalizedState == "not_yet_valid")
            {
                _softLockStatusLabel.Text = "状态：尚未生效";
                // Amber is used for a lock that is saved but not yet active, and the same colour
                // is used for pending grid statuses.
                _softLockStatusLabel.ForeColor = Color.FromArgb(217, 119, 6);
                _softLockValidityLabel.ForeColor = Color.FromArgb(217, 119, 6);
            }
            else if (normalizedState == "expired")
            {
                _softLockStatusLabel.Text = "状态：已过期";
                _softLockStatusLabel.ForeColor = Color.Firebrick;
                _softLockValidityLabel.ForeColor = Color.Firebrick;
            }
            else
            {
                _softLockStatusLabel.Text = "状态：不可用";
                _softLockStatusLabel.ForeColor = Color.Firebrick;
                _softLockValidityLabel.ForeColor = Color.Firebrick;
            }
            // The message uses both configured and state, so an unconfigured lock with state
            // "valid" gets a green status but the red "cannot confirm" message.
            UpdateSoftLockDatabaseMessage(configured, normalizedState);
        }
        /// <summary>
        /// Used when the region is switched off. It closes any reminder and shows a neutral grey
        /// state, with a green explanatory message instead of an error.
        /// </summary>
        public void SetSoftLockDisabled()
        {
            CloseSoftLockReminder();
            _softLockCodeTextBox.Clear();
            _softLockValidityLabel.Text = "未读取";
            _softLockValidityLabel.ForeColor = Color.DimGray;
            _softLockStatusLabel.Text = "状态：萧山地区未开启";
            _softLockStatusLabel.ForeColor = Color.DimGray;
            SetSoftLockMessage("开启萧山地区后，系统会自动读取品茗软件锁号并同步有效期，无需输入 PIN。", true);
        }


        /// <summary>
        /// Values are clamped before they are mapped onto the combo boxes. For example, submitHours
        /// -5 becomes 0 (real-time), 48 becomes index 2, 30 becomes custom with 30, and 9000
        /// becomes custom with 8760. For clarificationDays, 0 becomes index 0, 3 becomes index 2,
        /// and 10 becomes custom with 10.
        /// </summary>
        public void SetTaskSchedule(int submitHours, int clarificationDays, string signInTime)
        {
            int normalizedSubmitHours = submitHours < 0 ? 0 : Math.Min(8760, submitHours);
            if (normalizedSubmitHours == 0) _submitTimeComboBox.SelectedIndex = 0;
            else if (normalizedSubmitHours == 24 || normalizedSubmitHours == 48 || normalizedSubmitHours == 72)
            {
                // The presets sit at indexes equal to whole days: 24/24=1, 48/24=2, 72/24=3,
                // matching the "1/2/3 days ahead" items.
                _submitTimeComboBox.SelectedIndex = normalizedSubmitHours / 24;
            }
            else
            {
                _submitTimeComboBox.SelectedIndex = 4;
                // The value here is always between 1 and 8760, because 0 was handled above. This
                // keeps it inside the NumericUpDown range, which would otherwise throw.
                _customSubmitHoursNumeric.Value = normalizedSubmitHours;
            }
            // Set explicitly because SelectedIndexChanged does not fire when the index is already
            // the one being assigned, so the handler alone could leave Enabled stale.
            _customSubmitHoursNumeric.Enabled = _submitTimeComboBox.SelectedIndex == 4;
            int normalizedDays = clarificationDays < 1 ? 1 : Math.Min(365, clarificationDays);
            if (normalizedDays <= 3)
            {
                // Days 1 to 3 map to indexes 0 to 2, the reverse of the +1 in
                // SaveScheduleButtonClick.
                _clarificationDaysComboBox.SelectedIndex = normalizedDays - 1;
            }
            else
            {
                _clarificationDaysComboBox.SelectedIndex = 3;
                _customClarificationDaysNumeric.Value = normalizedDays;
            }
            _customClarificationDaysNumeric.Enabled = _clarificationDaysComboBox.SelectedIndex == 3;
            DateTime parsedSignInTime;
            // Accepts only "HH:mm" text, the format SaveScheduleButtonClick produces. Anything
            // else, including null, falls back to 00:30, the earliest time that save allows. Only
            // the time of day matters; the date part is today.
            _signInTimePicker.Value = DateTime.TryParseExact(signInTime ?? "", "HH:mm", null, DateTimeStyles.None, out parsedSignInTime)
                ? DateTime.Today.Add(parsedSignInTime.TimeOfDay)
                : DateTime.Today.AddMinutes(30);
        }

        public void ShowSettingsPage()
        {
            // Despite the name, this opens the regional CA panel with the "XSXEJY" source type
            // selected, not _settingsPanel.
            ShowCaSettingsPage("XSXEJY");
        }

        public void ShowNorravikCaSettingsPage()
        {
            ShowCaSettingsPage("YHXEJY");
        }

        public void ShowValtatoCaSettingsPage()
        {
            ShowCaSettingsPage("BJXEJY");
        }
        /// <summary>
        /// The region must be selected before the panel is shown, so the page never appears showing
        /// the previous region.
        /// </summary>
        public void ShowCaSettingsPage(string sourceType)
        {
            _regionalCaPanel.SelectRegion(sourceType);
            ShowPage(_regionalCaPanel);
        }

        /// <summary>
        /// Passes the status straight to the regional panel, which decides how to render it.
        /// </summary>
        public void SetRegionalCaStatus(ServiceControlResponse status)
        {
            _regionalCaPanel.ApplyStatus(status);
        }

        public void SetRegionalCaBusy(bool busy, string message, bool success)
        {
            _regionalCaPanel.SetBusy(busy, message, success);
        }

        /// <summary>
        /// Shows the legacy settings panel and optionally focuses a PIN box. A null box just skips
        /// the focus.
        /// </summary>
        private void ShowSettingsPage(TextBox pinTextBox)
        {
            ShowPage(_settingsPanel);
            if (pinTextBox != null) pinTextBox.Focus();
        }

        /// <summary>
        /// While busy, the PIN inputs, schedule save and logout are disabled and the wait cursor is
        /// on. Message colour: success is green, otherwise grey while busy and red once finished.
        /// The PIN box is cleared only on a finished success, so a failed attempt keeps the typed
        /// PIN for retry.
        /// </summary>
        public void SetBrareliaCaPinBusy(bool busy, string message, bool success)
        {
            _brareliaCaPinTextBox.Enabled = !busy;
            _saveBrareliaCaPinButton.Enabled = !busy;
            _norravikCaPinTextBox.Enabled = !busy;
            _saveNorravikCaPinButton.Enabled = !busy;
            _saveScheduleButton.Enabled = !busy;
            _logoutButton.Enabled = !busy;
            UseWaitCursor = busy;
            // For example, (busy=false, success=false) gives red, and (busy=true, success=false)
            // gives grey.
            _brareliaCaMessageLabel.ForeColor = success ? Color.SeaGreen : busy ? Color.DimGray : Color.Firebrick;
            _brareliaCaMessageLabel.Text = message ?? "";
            if (!busy && success) _brareliaCaPinTextBox.Clear();
        }

        public void SetNorravikCaPinBusy(bool busy, string message, bool success)
        {
            _brareliaCaPinTextBox.Enabled = !busy;
            _saveBrareliaCaPinButton.Enabled = !busy;
            _norravikCaPinTextBox.Enabled = !busy;
            _saveNorravikCaPinButton.Enabled = !busy;
            _saveScheduleButton.Enabled = !busy;
            _logoutButton.Enabled = !busy;
            UseWaitCursor = busy;
            _norravikCaMessageLabel.ForeColor = success ? Color.SeaGreen : busy ? Color.DimGray : Color.Firebrick;
            _norravikCaMessageLabel.Text = message ?? "";
            if (!busy && success) _norravikCaPinTextBox.Clear();
        }

        /// <summary>
        /// Locks the valtato and both other PIN rows. Unlike the other PIN busy methods, it leaves
        /// the schedule save and logout buttons alone.
        /// </summary>
        public void SetValtatoCaPinBusy(bool busy, string message, bool success)
        {
            _valtatoCaPinTextBox.Enabled = !busy;
            _saveValtatoCaPinButton.Enabled = !busy;
            _brareliaCaPinTextBox.Enabled = !busy;
            _saveBrareliaCaPinButton.Enabled = !busy;
            _norravikCaPinTextBox.Enabled = !busy;
            _saveNorravikCaPinButton.Enabled = !busy;
            UseWaitCursor = busy;
            _valtatoCaMessageLabel.ForeColor = success ? Color.SeaGreen : busy ? Color.DimGray : Color.Firebrick;
            _valtatoCaMessageLabel.Text = message ?? "";
            if (!busy && success) _valtatoCaPinTextBox.Clear();
        }

        /// <summary>
        /// Any exception from the provider goes to the catch and replaces the grid with an error
        /// line. A null list also lands there, because the List constructor throws on it.
        /// </summary>
        public void RefreshProjectInformation()
        {
            // Returns early if the grid was never built or the form is already disposed, for
            // example when a timer-driven refresh arrives after closing.
            if (_projectGrid == null || IsDisposed) return;
            try
            {
                IList<ProjectQueueItem> projects = _projectProvider();
                _projectGrid.DataSource = new List<ProjectQueueItem>(projects);
                // The summary counts the provider's list. An empty list shows a placeholder rather
                // than "0 projects".
                _projectSummaryLabel.Text = projects.Count == 0 ? "暂无项目信息" : "共 " + projects.Count + " 个项目";
                _projectRefreshLabel.ForeColor = Color.FromArgb(100, 116, 139);
                _projectRefreshLabel.Text = "更新于 " + DateTime.Now.ToString("HH:mm:ss");
            }
            catch (Exception ex)
            {
                // Unbinding empties the grid, so stale rows are not shown next to the error text.
                _projectGrid.DataSource = null;
                _projectSummaryLabel.Text = "暂时无法读取项目数据库";
                _projectRefreshLabel.ForeColor = Color.Firebrick;
                // The raw exception message goes into the timestamp label in red, replacing the
                // "updated at" time.
                _projectRefreshLabel.Text = ex.Message;
            }
        }
        /// <summary>
        /// The custom-value boxes are re-enabled only when the matching combo is on its custom
        /// entry. Index 4 is custom hours and index 3 is custom days, so ending a busy state does
        /// not unlock unused fields.
        /// </summary>
        public void SetScheduleBusy(bool busy, string message, bool success)
        {
            _submitTimeComboBox.Enabled = !busy;
            _customSubmitHoursNumeric.Enabled = !busy && _submitTimeComboBox.SelectedIndex == 4;
            _clarificationDaysComboBox.Enabled = !busy;
            _customClarificationDaysNumeric.Enabled = !busy && _clarificationDaysComboBox.SelectedIndex == 3;
            _signInTimePicker.Enabled = !busy;
            _saveScheduleButton.Enabled = !busy;
            _saveBrareliaCaPinButton.Enabled = !busy;
            _saveNorravikCaPinButton.Enabled = !busy;
            _saveValtatoCaPinButton.Enabled = !busy;
            _logoutButton.Enabled = !busy;
            UseWaitCursor = busy;
            _settingsMessageLabel.ForeColor = success ? Color.SeaGreen : busy ? Color.DimGray : Color.Firebrick;
            _settingsMessageLabel.Text = message ?? "";
        }

        /// <summary>
        /// This takes no success flag, so the message is grey while busy and red otherwise; a
        /// logout result is never shown in green.
        /// </summary>
        public void SetLogoutBusy(bool busy, string message)
        {
            _brareliaCaPinTextBox.Enabled = !busy;
            _saveBrareliaCaPinButton.Enabled = !busy;
            _norravikCaPinTextBox.Enabled = !busy;
            _saveNorravikCaPinButton.Enabled = !busy;
            _saveValtatoCaPinButton.Enabled = !busy;
            _saveScheduleButton.Enabled = !busy;
            _logoutButton.Enabled = !busy;
            UseWaitCursor = busy;
            _settingsMessageLabel.ForeColor = busy ? Color.DimGray : Color.Firebrick;
            _settingsMessageLabel.Text = message ?? "";
        }

        /// <summary>
        /// Restores every input and message to a fresh state for a new login. It closes the
        /// reminder, clears all PINs and soft-lock details, and returns to the home page.
        /// </summary>
        public void ResetForNewAuthenticationSession()
        {
            CloseSoftLockReminder();
            _brareliaCaPinTextBox.Clear();
            _brareliaCaPinTextBox.Enabled = true;
            _saveBrareliaCaPinButton.Enabled = true;
            _norravikCaPinTextBox.Clear();
            _norravikCaPinTextBox.Enabled = true;
            _saveNorravikCaPinButton.Enabled = true;
            _valtatoCaPinTextBox.Clear();
            _valtatoCaPinTextBox.Enabled = true;
            _saveValtatoCaPinButton.Enabled = true;
            _logoutButton.Enabled = true;
            _saveScheduleButton.Enabled = true;
            _submitTimeComboBox.Enabled = true;
            _customSubmitHoursNumeric.Enabled = _submitTimeComboBox.SelectedIndex == 4;
            _clarificationDaysComboBox.Enabled = true;
            _customClarificationDaysNumeric.Enabled = _clarificationDaysComboBox.SelectedIndex == 3;
            _signInTimePicker.Enabled = true;
            _settingsMessageLabel.Text = "";
            _brareliaCaMessageLabel.Text = "";
            _norravikCaMessageLabel.Text = "";
            _valtatoCaMessageLabel.Text = "";
            _softLockCodeTextBox.Clear();
            _softLockValidityLabel.Text = "尚未保存";
            _softLockStatusLabel.Text = "状态：未保存";
            _softLockStatusLabel.ForeColor = Color.DimGray;
            _softLockMessageLabel.Text = "";
            UseWaitCursor = false;
            // Cursor is reset together with turning off UseWaitCursor, so no busy cursor lingers
            // from the previous session.
            Cursor = Cursors.Default;
            ShowPage(_homePanel);
        }

        private void SaveScheduleButtonClick(object sender, EventArgs eventArgs)
        {
            // Sign-in earlier than 00:30 is rejected. The error goes through SetScheduleBusy with
            // busy=false, which also re-enables the schedule controls and shows the message in
            // red.
            if (_signInTimePicker.Value.TimeOfDay < TimeSpan.FromMinutes(30))
            {
                SetScheduleBusy(false, "签到时间不得早于截止日 00:30。", false);
                _signInTimePicker.Focus();
                return;
            }
            // Indexes 0 to 3 map to 0, 24, 48 and 72 hours; for example, index 2 gives 48. Index 4
            // or no selection (-1) uses the custom hours box.
            int submitHours = _submitTimeComboBox.SelectedIndex >= 0 && _submitTimeComboBox.SelectedIndex <= 3
                ? _submitTimeComboBox.SelectedIndex * 24
                : decimal.ToInt32(_customSubmitHoursNumeric.Value);
            // Indexes 0 to 2 map to 1 to 3 days. Index 3 or -1 uses the custom days box.
            int clarificationDays = _clarificationDaysComboBox.SelectedIndex >= 0 && _clarificationDaysComboBox.SelectedIndex <= 2
                ? _clarificationDaysComboBox.SelectedIndex + 1
                : decimal.ToInt32(_customClarificationDaysNumeric.Value);
            // The delegate is copied to a local before the null check, so an unsubscribe between
            // the check and the call cannot leave it null.
            var handler = TaskScheduleSaveRequested;
            if (handler != null)
            {
                // The time is sent as "HH:mm", the only format SetTaskSchedule parses back, so a
                // saved schedule reloads unchanged.
                handler(this, new TaskScheduleSaveRequestedEventArgs(submitHours, clarificationDays, _signInTimePicker.Value.ToString("HH:mm")));
            }
        }

        private void SubmitTimeComboBoxChanged(object sender, EventArgs eventArgs)
        {
            // The custom hours box is usable only when the last item, custom hours, is selected.
            _customSubmitHoursNumeric.Enabled = _submitTimeComboBox.SelectedIndex == 4;
        }

        private void ClarificationDaysComboBoxChanged(object sender, EventArgs eventArgs)
        {
            _customClarificationDaysNumeric.Enabled = _clarificationDaysComboBox.SelectedIndex == 3;
        }

        private void SaveBrareliaCaPinButtonClick(object sender, EventArgs eventArgs)
        {
            // The PIN is trimmed, so surrounding spaces are never sent. A PIN of only spaces
            // counts as empty.
            string pin = _brareliaCaPinTextBox.Text.Trim();
            if (pin.Length == 0)
            {
                // Validation failures reuse the busy method with busy=false, which shows the
                // message in red and leaves the inputs enabled.
                SetBrareliaCaPinBusy(false, "请输入萧山签章锁 PIN。", false);
                _brareliaCaPinTextBox.Focus();
                return;
            }
            var handler = BrareliaCaPinSaveRequested;
            if (handler != null)
            {
                handler(this, new BrareliaCaPinSaveRequestedEventArgs(pin));
            }
        }

        private void SaveNorravikCaPinButtonClick(object sender, EventArgs eventArgs)
        {
            string pin = _norravikCaPinTextBox.Text.Trim();
            if (pin.Length == 0)
            {
                SetNorravikCaPinBusy(false, "请输入 norravik_ca 密码。", false);
                _norravikCaPinTextBox.Focus();
                return;
            }
            var handler = NorravikCaPinSaveRequested;
            if (handler != null)
            {
                handler(this, new NorravikCaPinSaveRequestedEventArgs(pin));
            }
        }

        private void SaveValtatoCaPinButtonClick(object sender, EventArgs eventArgs)
        {
            string pin = _valtatoCaPinTextBox.Text.Trim();
            if (pin.Length == 0)
            {
                SetValtatoCaPinBusy(false, "请输入 valtato_ca PIN。", false);
                _valtatoCaPinTextBox.Focus();
                return;
            }
            var handler = ValtatoCaPinSaveRequested;
            if (handler != null) handler(this, new ValtatoCaPinSaveRequestedEventArgs(pin));
        }
        #endregion

        /// <summary>
        /// Green when success is true, otherwise red; a null message clears the label.
        /// </summary>
        public void SetSoftLockMessage(string message, bool success)
        {
            _softLockMessageLabel.ForeColor = success ? Color.SeaGreen : Color.Firebrick;
            _softLockMessageLabel.Text = message ?? "";
        }
        /// <summary>
        /// Allows only one reminder at a time. A second call while one is open just brings it
        /// forward.
        /// </summary>
        public void ShowSoftLockReminder()
        {
            if (_softLockReminderForm != null && !_softLockReminderForm.IsDisposed)
            {
                _softLockReminderForm.Activate();
                return;
            }
            SoftLockReminderForm reminder = new SoftLockReminderForm();
            _softLockReminderForm = reminder;
            // DoNotShowAgain is read before Dispose. The field is cleared only if it still points
            // at this reminder, so a newer reminder stored in the meantime is not lost.
            // Suppression is raised only after the window is gone.
            reminder.FormClosed += delegate(object sender, FormClosedEventArgs eventArgs)
            {
                bool suppress = reminder.DoNotShowAgain;
                if (ReferenceEquals(_softLockReminderForm, reminder)) _softLockReminderForm = null;
                reminder.Dispose();
                if (suppress)
                {
                    EventHandler handler = SoftLockReminderSuppressionRequested;
                    if (handler != null) handler(this, EventArgs.Empty);
                }
            };
            // Shown modeless and owned by this form, so the main window stays usable while the
            // reminder is open.
            reminder.Show(this);
        }
        /// <summary>
        /// The field is cleared before Close. The FormClosed handler's reference check then fails,
        /// and that handler only disposes the window and, if the box was ticked, raises
        /// suppression.
        /// </summary>
        public void CloseSoftLockReminder()
        {
            SoftLockReminderForm reminder = _softLockReminderForm;
            _softLockReminderForm = null;
            if (reminder != null && !reminder.IsDisposed) reminder.Close();
        }
        /// <summary>
        /// Only matching configured/state pairs get a specific message; every other combination,
        /// such as configured with "missing", gets the generic "cannot confirm" text.
        /// </summary>
        private void UpdateSoftLockDatabaseMessage(bool configured, string normalizedState)
        {
            if (!configured && normalizedState == "missing")
            {
                SetSoftLockMessage("当前企业的品茗锁信息尚未保存到数据库。插入锁后系统会自动读取并同步；如暂不需要，可在提醒中勾选“不再弹窗”。", false);
            }
            else if (configured && normalizedState == "valid")
            {
                SetSoftLockMessage("数据库已保存当前企业的品茗锁，当前处于有效期内。", true);
            }
            else if (configured && normalizedState == "not_yet_valid")
            {
                SetSoftLockMessage("数据库已保存当前企业的品茗锁，但锁的开始时间尚未到达。", false);
            }
            else if (configured && normalizedState == "expired")
            {
                SetSoftLockMessage("数据库已保存当前企业的品茗锁，但该锁已经过期，请更新锁信息。", false);
            }
            else
            {
                SetSoftLockMessage("无法确认当前企业的数据库品茗锁状态，请检查导入记录中的企业名称、锁号和有效期。", false);
            }
        }
        /// <summary>
        /// Reformats a 14-digit yyyyMMddHHmmss value into "yyyy-MM-dd HH:mm:ss" using the invariant
        /// culture. Non-blank text that does not parse is shown unchanged, and null or blank
        /// becomes "-".
        /// </summary>
        private static string FormatSoftLockTimestamp(string value)
        {
            DateTime parsed;
            if (DateTime.TryParseExact(value ?? "", "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture,
                    DateTimeStyles.None, out parsed))
            {
                return parsed.ToString("yyyy-MM-dd HH:mm:ss");
            }
            return string.IsNullOrWhiteSpace(value) ? "-" : value;
        }

        private void LogoutButtonClick(object sender, EventArgs eventArgs)
        {
            // The second button (No) is the default, so pressing Enter on the dialog does not log
            // out.
            DialogResult result = MessageBox.Show(this,
                "注销后将停止当前账号的后台任务监听，下次需要重新输入手机号和密码。是否继续？",
                "确认注销", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (result != DialogResult.Yes) return;
            EventHandler handler = LogoutRequested;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        private void HomeMenuItemClick(object sender, EventArgs eventArgs)
        {
            // Refreshes before showing, so returning to the home page always shows current data.
            RefreshProjectInformation();
            ShowPage(_homePanel);
        }

        private void ProjectRefreshButtonClick(object sender, EventArgs eventArgs)
        {
            RefreshProjectInformation();
        }

        private void SettingsMenuItemClick(object sender, EventArgs eventArgs)
        {
            ShowPage(_settingsPanel);
        }

        private void CaMenuItemClick(object sender, EventArgs eventArgs)
        {
            // The CA menu always opens the "XSXEJY" source type, the same as ShowSettingsPage.
            ShowCaSettingsPage("XSXEJY");
        }

        private void AboutMenuItemClick(object sender, EventArgs eventArgs)
        {
            Assembly assembly = typeof(MainForm).Assembly;
            // The informational version is preferred. Without that attribute, the assembly version
            // is converted with Convert.ToString, so a null version gives an empty string.
            object[] versions = assembly.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);
            string version = versions.Length > 0
                ? ((AssemblyInformationalVersionAttribute)versions[0]).InformationalVersion
                : Convert.ToString(assembly.GetName().Version);
            MessageBox.Show(this, "AutoBid" + Environment.NewLine + "版本：" + version,
                "关于 AutoBid", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// All pages fill contentPanel and overlap, so bringing one to the front is how it is
        /// "shown"; the others are covered, not hidden. Visible is set because the regional panel
        /// starts hidden.
        /// </summary>
        private static void ShowPage(Control page)
        {
            if (page == null) return;
            page.BringToFront();
            page.Visible = true;
        }

        private void InitializeRegionalCaPage()
        {
            _regionalCaPanel = new RegionalCaManagementControl();
            // The panel's SaveRequested is re-raised as the form's own event, with the form as
            // sender and the same arguments.
            _regionalCaPanel.SaveRequested += delegate(object sender, RegionalCaSettingsSaveRequestedEventArgs args)
            {
                EventHandler<RegionalCaSettingsSaveRequestedEventArgs> handler = RegionalCaSettingsSaveRequested;
                if (handler != null) handler(this, args);
            };
            contentPanel.Controls.Add(_regionalCaPanel);
            // softLockGroupBox is not added to any parent by InitializeComponent; here it is
            // handed to the regional panel to host.
            _regionalCaPanel.AttachBrareliaSoftLock(softLockGroupBox);
            _regionalCaPanel.BringToFront();
            // Hidden right after being brought to front. Otherwise, as the top control, it would
            // cover the home page until ShowPage is called.
            _regionalCaPanel.Visible = false;

            _caMenuItem = new ToolStripMenuItem("CA锁");
            _caMenuItem.AutoSize = false;
            _caMenuItem.Padding = new Padding(14, 3, 14, 3);
            _caMenuItem.Size = new Size(88, 60);
            _caMenuItem.Click += CaMenuItemClick;
            // Inserted at index 1, so the menu order becomes home, CA, settings, about.
            mainMenu.Items.Insert(1, _caMenuItem);

            Control[] obsolete = new Control[] {
                _brareliaCaStatusLabel, _brareliaCaMessageLabel, brareliaCaPinLabel,
                _brareliaCaPinTextBox, _saveBrareliaCaPinButton,
                _norravikCaStatusLabel, _norravikCaMessageLabel, norravikCaPinLabel,
                _norravikCaPinTextBox, _saveNorravikCaPinButton,
                _valtatoCaStatusLabel, _valtatoCaMessageLabel, valtatoCaPinLabel,
                _valtatoCaPinTextBox, _saveValtatoCaPinButton
            };
            // The per-region PIN rows on the settings panel are hidden but stay wired. Their busy
            // and reset methods still change them.
            foreach (Control item in obsolete) item.Visible = false;
        }

        /// <summary>
        /// Positions are computed from _homePanel's current client size, and anchors keep them in
        /// place when resized. At 1116x666, the refresh button sits at x=1012, the label at x=786,
        /// and the grid is 1060 by 518.
        /// </summary>
        private void InitializeProjectInformationPage()
        {
            titleLabel.Text = "项目信息";
            titleLabel.Font = new Font("Microsoft YaHei UI", 22F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(134)));
            _companyLabel.Visible = false;
            trayTipLabel.Visible = false;

            _projectSummaryLabel = new Label();
            _projectSummaryLabel.AutoSize = true;
            _projectSummaryLabel.Font = new Font("Microsoft YaHei UI", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            _projectSummaryLabel.ForeColor = Color.FromArgb(71, 85, 105);
            _projectSummaryLabel.Location = new Point(28, 88);
            _projectSummaryLabel.Text = "正在加载项目信息...";

            _projectRefreshLabel = new Label();
            _projectRefreshLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _projectRefreshLabel.Font = new Font("Microsoft YaHei UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            _projectRefreshLabel.ForeColor = Color.FromArgb(100, 116, 139);
            _projectRefreshLabel.Location = new Point(_homePanel.ClientSize.Width - 330, 90);
            _projectRefreshLabel.Size = new Size(210, 22);
            _projectRefreshLabel.TextAlign = ContentAlignment.TopRight;

            _projectRefreshButton = new Button();
            _projectRefreshButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _projectRefreshButton.BackColor = Color.White;
            _projectRefreshButton.FlatAppearance.BorderColor = Color.FromArgb(203, 213, 225);
            _projectRefreshButton.FlatStyle = FlatStyle.Flat;
            _projectRefreshButton.Font = new Font("Microsoft YaHei UI", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            _projectRefreshButton.ForeColor = Color.FromArgb(51, 65, 85);
            _projectRefreshButton.Location = new Point(_homePanel.ClientSize.Width - 104, 80);
            _projectRefreshButton.Size = new Size(76, 32);
            _projectRefreshButton.Text = "刷新";
            _projectRefreshButton.UseVisualStyleBackColor = false;
            _projectRefreshButton.Click += ProjectRefreshButtonClick;

            _projectGrid = new DataGridView();
            _projectGrid.AllowUserToAddRows = false;
            _projectGrid.AllowUserToDeleteRows = false;
            _projectGrid.AllowUserToResizeRows = false;
            _projectGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // Only the columns added below are shown. Each binds by DataPropertyName to a
            // ProjectQueueItem property, and any other property is ignored.
            _projectGrid.AutoGenerateColumns = false;
            _projectGrid.BackgroundColor = Color.White;
            _projectGrid.BorderStyle = BorderStyle.FixedSingle;
            _projectGrid.CellBorderStyle = DataGridViewCellBorderStyle.Single;
            _projectGrid.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            _projectGrid.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(241, 245, 249);
            _projectGrid.ColumnHeadersDefaultCellStyle.ForeColor = Color.FromArgb(51, 65, 85);
            _projectGrid.ColumnHeadersDefaultCellStyle.Font = new Font("Microsoft YaHei UI", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(134)));
            _projectGrid.ColumnHeadersDefaultCellStyle.Padding = new Padding(6, 0, 6, 0);
            _projectGrid.ColumnHeadersHeight = 42;
            _projectGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            _projectGrid.DefaultCellStyle.BackColor = Color.White;
            _projectGrid.DefaultCellStyle.ForeColor = Color.FromArgb(51, 65, 85);
            _projectGrid.DefaultCellStyle.Padding = new Padding(6, 0, 6, 0);
            _projectGrid.DefaultCellStyle.SelectionBackColor = Color.FromArgb(219, 234, 254);
            _projectGrid.DefaultCellStyle.SelectionForeColor = Color.FromArgb(30, 64, 175);
            _projectGrid.EnableHeadersVisualStyles = false;
            _projectGrid.GridColor = Color.FromArgb(226, 232, 240);
            _projectGrid.Location = new Point(28, 120);
            _projectGrid.MultiSelect = false;
            _projectGrid.ReadOnly = true;
            _projectGrid.RowHeadersVisible = false;
            _projectGrid.RowTemplate.Height = 44;
            _projectGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            _projectGrid.Size = new Size(_homePanel.ClientSize.Width - 56, _homePanel.ClientSize.Height - 148);
            _projectGrid.CellFormatting += ProjectGridCellFormatting;
            _projectGrid.Columns.Add(CreateColumn("TransactionCode", "交易编号", 140, DataGridViewAutoSizeColumnMode.None));
            _projectGrid.Columns.Add(CreateColumn("TaskId", "任务 ID", 80, DataGridViewAutoSizeColumnMode.None));
            // The two Fill columns share the leftover width 65:35 between project name and
            // result/alert.
            DataGridViewTextBoxColumn projectNameColumn = CreateColumn("ProjectName", "项目名称", 220, DataGridViewAutoSizeColumnMode.Fill);
            projectNameColumn.FillWeight = 65F;
            _projectGrid.Columns.Add(projectNameColumn);
            _projectGrid.Columns.Add(CreateColumn("CurrentStep", "当前步骤", 125, DataGridViewAutoSizeColumnMode.None));
            _projectGrid.Columns.Add(CreateColumn("Status", "当前步骤状态", 105, DataGridViewAutoSizeColumnMode.None));
            _projectGrid.Columns.Add(CreateColumn("PlannedTask", "计划任务", 115, DataGridViewAutoSizeColumnMode.None));
            _projectGrid.Columns.Add(CreateColumn("PlannedTaskTime", "计划任务时间", 135, DataGridViewAutoSizeColumnMode.None));
            DataGridViewTextBoxColumn resultAlertColumn = CreateColumn("ResultAlert", "结果/告警", 150, DataGridViewAutoSizeColumnMode.Fill);
            resultAlertColumn.FillWeight = 35F;
            _projectGrid.Columns.Add(resultAlertColumn);
            _projectGrid.Columns.Add(CreateColumn("ClarificationStatus", "澄清文件", 75, DataGridViewAutoSizeColumnMode.None));
            _projectGrid.Columns.Add(CreateColumn("BidOpeningTime", "开标时间", 135, DataGridViewAutoSizeColumnMode.None));
            _projectGrid.Columns.Add(CreateColumn("UpdatedAt", "最后更新", 135, DataGridViewAutoSizeColumnMode.None));

            _homePanel.Controls.Add(_projectSummaryLabel);
            _homePanel.Controls.Add(_projectRefreshLabel);
            _homePanel.Controls.Add(_projectRefreshButton);
            _homePanel.Controls.Add(_projectGrid);
            // The grid is put on top of the designer labels it overlaps.
            _projectGrid.BringToFront();
        }

        /// <summary>
        /// MinimumWidth is the smaller of the width and 90. For example, width 75 gives 75 and
        /// width 140 gives 90. Each column is named after its property with "Column" appended.
        /// </summary>
        private static DataGridViewTextBoxColumn CreateColumn(string propertyName, string title, int width, DataGridViewAutoSizeColumnMode sizeMode)
        {
            return new DataGridViewTextBoxColumn
            {
                DataPropertyName = propertyName,
                HeaderText = title,
                Name = propertyName + "Column",
                Width = width,
                MinimumWidth = Math.Min(width, 90),
                AutoSizeMode = sizeMode,
                SortMode = DataGridViewColumnSortMode.Automatic
            };
        }

        /// <summary>
        /// Skips the header row (RowIndex -1). Convert.ToString on a null value returns an empty
        /// string, so the ToLowerInvariant call is not given null.
        /// </summary>
        private static void ProjectGridCellFormatting(object sender, DataGridViewCellFormattingEventArgs eventArgs)
        {
            DataGridView grid = sender as DataGridView;
            if (grid == null || eventArgs.RowIndex < 0) return;
            string property = grid.Columns[eventArgs.ColumnIndex].DataPropertyName;
            string value = Convert.ToString(eventArgs.Value).ToLowerInvariant();
            // Every status cell is bold, matched without regard to case. An unlisted status keeps
            // the default colour.
            if (property == "Status")
            {
                eventArgs.CellStyle.Font = StatusCellFont;
                if (value == "running") eventArgs.CellStyle.ForeColor = Color.FromArgb(37, 99, 235);
                else if (value == "pending" || value == "scheduled") eventArgs.CellStyle.ForeColor = Color.FromArgb(217, 119, 6);
                else if (value == "failed") eventArgs.CellStyle.ForeColor = Color.FromArgb(220, 38, 38);
                else if (value == "done") eventArgs.CellStyle.ForeColor = Color.FromArgb(5, 150, 105);
                return;
            }
            if (property == "ResultAlert")
            {
                string text = Convert.ToString(eventArgs.Value);
                // Any text other than blank or "-" counts as an alert and is shown in red.
                if (!string.IsNullOrWhiteSpace(text) && text != "-") eventArgs.CellStyle.ForeColor = Color.FromArgb(220, 38, 38);
                return;
            }
            if (property == "ClarificationStatus")
            {
                string text = Convert.ToString(eventArgs.Value);
                // The value is compared exactly, without lowering case: amber when it equals "有",
                // green when it equals "无".
                if (text == "有") eventArgs.CellStyle.ForeColor = Color.FromArgb(217, 119, 6);
                else if (text == "无") eventArgs.CellStyle.ForeColor = Color.FromArgb(5, 150, 105);
            }
        }

        private void ApplyNavigationIcons()
        {
            // Icons are drawn at 24x24 above bottom-centred text. The 64x64 drawn bitmaps are
            // scaled down through SizeToFit.
            mainMenu.ImageScalingSize = new Size(24, 24);
            homeMenuItem.Image = LoadEmbeddedImage("project-info.png");
            settingsMenuItem.Image = LoadEmbeddedImage("settings.png");
            _caMenuItem.Image = CreateCaNavigationIcon();
            aboutMenuItem.Image = CreateAboutNavigationIcon();
            foreach (ToolStripMenuItem item in new[] { homeMenuItem, _caMenuItem, settingsMenuItem, aboutMenuItem })
            {
                item.TextImageRelation = TextImageRelation.ImageAboveText;
                item.ImageAlign = ContentAlignment.TopCenter;
                item.TextAlign = ContentAlignment.BottomCenter;
                item.ImageScaling = ToolStripItemImageScaling.SizeToFit;
            }
        }

        /// <summary>
        /// Draws a 64x64 icon from a round-capped arc over a filled rectangle, with a white dot and
        /// bar cut into the rectangle. The caller owns the returned bitmap.
        /// </summary>
        internal static Image CreateCaNavigationIcon()
        {
            var bitmap = new Bitmap(64, 64, PixelFormat.Format32bppArgb);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (var pen = new Pen(Color.FromArgb(64, 86, 111), 6F))
            using (var brush = new SolidBrush(Color.FromArgb(64, 86, 111)))
            {
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                pen.StartCap = pen.EndCap = LineCap.Round;
                graphics.DrawArc(pen, 17, 7, 30, 34, 180, 180);
                graphics.FillRectangle(brush, 12, 27, 40, 30);
                graphics.FillEllipse(Brushes.White, 28, 36, 8, 8);
                graphics.FillRectangle(Brushes.White, 30, 42, 4, 8);
            }
            return bitmap;
        }

        /// <summary>
        /// Draws a ring with a dot above a vertical bar in the same slate colour. The caller owns
        /// the returned bitmap.
        /// </summary>
        internal static Image CreateAboutNavigationIcon()
        {
            var bitmap = new Bitmap(64, 64, PixelFormat.Format32bppArgb);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (var pen = new Pen(Color.FromArgb(64, 86, 111), 6F))
            using (var brush = new SolidBrush(Color.FromArgb(64, 86, 111)))
            {
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                pen.StartCap = pen.EndCap = LineCap.Round;
                graphics.DrawEllipse(pen, 7, 7, 50, 50);
                graphics.FillEllipse(brush, 29, 18, 7, 7);
                graphics.FillRectangle(brush, 29, 30, 7, 20);
            }
            return bitmap;
        }

        /// <summary>
        /// Takes the first embedded resource whose name ends with the suffix, ignoring case, and
        /// returns null if none matches. The image is copied into a new Bitmap because an image
        /// loaded with FromStream needs its stream to stay open, and here the stream is disposed.
        /// </summary>
        private static Image LoadEmbeddedImage(string suffix)
        {
            Assembly assembly = typeof(MainForm).Assembly;
            foreach (string resourceName in assembly.GetManifestResourceNames())
            {
                if (!resourceName.EndsWith(suffix, StringComparison.OrdinalIgnoreCase)) continue;
                using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                {
                    if (stream == null) return null;
                    using (Image image = Image.FromStream(stream)) return new Bitmap(image);
                }
            }
            return null;
        }
    }
}
