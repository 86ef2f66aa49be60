/*
 * A WinForms panel for per-region CA settings. A drop-down offers four regions, each tied to a
 * source-type code. RefreshRegion shows only the selected region's PIN boxes, places the save
 * button, and fills the enabled checkbox and status line from the last ServiceControlResponse
 * given to ApplyStatus. The panel stores no settings itself. Clicking save raises SaveRequested
 * with the source type, the checkbox state and all five trimmed PIN texts. SetBusy locks the
 * inputs during a request and clears the PIN boxes after a successful finish. A control attached
 * through AttachBrareliaSoftLock shares the PIN area and is shown only for XSXEJY.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AutoBidLauncher
{
    /// <summary>
    /// Carries one save request. All five PIN fields are filled whatever the region is, so the
    /// receiver must pick those that match SourceType. A blank box arrives as an empty string.
    /// </summary>
    internal sealed class RegionalCaSettingsSaveRequestedEventArgs : EventArgs
    {
        internal string SourceType;
        internal bool Enabled;
        internal string BrareliaSigningPin;
        internal string NorravikPin;
        internal string ValtatoLoginPin;
        internal string ValtatoSigningPin;
        internal string SelsarixPin;
    }

    internal sealed class RegionalCaManagementControl : UserControl
    {
        /// <summary>
        /// ToString returns Name, so the combo box shows the name while SourceType travels with the
        /// item.
        /// </summary>
        private sealed class RegionOption
        {
            internal readonly string Name;
            internal readonly string SourceType;
            internal RegionOption(string name, string sourceType)
            {
                Name = name;
                SourceType = sourceType;
            }
            public override string ToString()
            {
                return Name;
            }
        }

        private readonly ComboBox _region;
        private readonly CheckBox _enabled;
        private readonly Label _status;
        private readonly Label _message;
        private readonly Panel _fields;
        private readonly TextBox _brareliaSigning;
        private readonly TextBox _norravik;
        private readonly TextBox _valtatoLogin;
        private readonly TextBox _valtatoSigning;
        private readonly TextBox _selsarix;
        private readonly Button _save;
        /// <summary>
        /// Null until ApplyStatus is first called. While it is null, RefreshRegion shows a loading
        /// text and unchecks the enabled box.
        /// </summary>
        private ServiceControlResponse _lastStatus;
        /// <summary>
        /// Shares the PIN area with _fields. When it is shown for XSXEJY, _fields moves down to y
        /// 390.
        /// </summary>
        private Control _brareliaSoftLock;
        /// <summary>
        /// Remembered so that RefreshRegion, which runs on every status update, puts back the
        /// disabled state of _fields.
        /// </summary>
        private bool _busy;

        internal RegionalCaManagementControl()
        {
            Dock = DockStyle.Fill;
            BackColor = Color.White;
            AutoScroll = true;

            Label title = new Label
            {
                Text = "CA锁",
                Font = new Font("Microsoft YaHei UI", 18F, FontStyle.Bold),
                AutoSize = true,
                Location = new Point(24, 24)
            };
            Label regionLabel = new Label { Text = "地区", AutoSize = true, Location = new Point(28, 84) };
            _region = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Location = new Point(108, 80),
                Size = new Size(230, 25)
            };
            _region.Items.Add(new RegionOption("萧山地区", "XSXEJY"));
            _region.Items.Add(new RegionOption("余杭地区", "YHXEJY"));
            _region.Items.Add(new RegionOption("滨江地区", "BJXEJY"));
            _region.Items.Add(new RegionOption("临平地区", "LPXEJY"));
            _region.SelectedIndexChanged += SelectedRegionChanged;

            _enabled = new CheckBox
            {
                Text = "开启该地区任务",
                AutoSize = true,
                Location = new Point(380, 82)
            };
            _status = new Label
            {
                Location = new Point(28, 128),
                Size = new Size(760, 26),
                ForeColor = Color.DimGray
            };
            _message = new Label
            {
                Location = new Point(28, 166),
                Size = new Size(900, 46),
                ForeColor = Color.DimGray
            };
            _fields = new Panel { Location = new Point(28, 220), Size = new Size(850, 220) };

            // Most rows use top offset 0 inside _fields and overlap, but only one region's rows
            // are visible at a time. The second BJXEJY row sits 42 px lower because that region
            // shows two boxes.
            _brareliaSigning = AddPinField("萧山签章锁 PIN", 0);
            _norravik = AddPinField("余杭 CA 锁 PIN", 0);
            _valtatoLogin = AddPinField("滨江 CA 登录 PIN", 0);
            _valtatoSigning = AddPinField("滨江 CA 签章 PIN", 42);
            _selsarix = AddPinField("临平 CA 锁 PIN", 0);

            _save = new Button
            {
                Text = "保存并生效",
                Location = new Point(28, 462),
                Size = new Size(150, 36),
                UseVisualStyleBackColor = true
            };
            _save.Click += SaveClicked;

            Label hint = new Label
            {
                Text = "PIN 可在地区关闭时预先保存；开启后服务才接收该 source_type 的 MQTT 任务并使用对应 CA。萧山品茗软件锁无需 PIN，开启萧山后自动读取锁号。",
                ForeColor = Color.DimGray,
                Location = new Point(28, 520),
                Size = new Size(900, 50)
            };

            Controls.Add(title);
            Controls.Add(regionLabel);
            Controls.Add(_region);
            Controls.Add(_enabled);
            Controls.Add(_status);
            Controls.Add(_message);
            Controls.Add(_fields);
            Controls.Add(_save);
            Controls.Add(hint);
            // Setting the index last fires SelectedRegionChanged, so the first RefreshRegion runs
            // only after every control exists. With no status yet, it shows the loading text.
            _region.SelectedIndex = 0;
        }

        internal event EventHandler<RegionalCaSettingsSaveRequestedEventArgs> SaveRequested;

        /// <summary>
        /// Moves the given control into this panel at the PIN area and reruns the layout so it is
        /// shown or hidden for the current region. Null throws ArgumentNullException.
        /// </summary>
        internal void AttachBrareliaSoftLock(Control control)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }
            _brareliaSoftLock = control;
            control.Parent = this;
            control.Location = new Point(28, 220);
            control.Size = new Size(748, 150);
            RefreshRegion();
        }

        internal string SelectedSourceType
        {
            get
            {
                RegionOption selected = _region.SelectedItem as RegionOption;
                // Falls back to XSXEJY when nothing is selected.
                return selected == null ? "XSXEJY" : selected.SourceType;
            }
        }

        /// <summary>
        /// Uses an ordinal, case-sensitive match. An unknown code leaves the current selection
        /// unchanged.
        /// </summary>
        internal void SelectRegion(string sourceType)
        {
            for (int index = 0; index < _region.Items.Count; index++)
            {
                RegionOption option = _region.Items[index] as RegionOption;
                if (option != null && string.Equals(option.SourceType, sourceType, StringComparison.Ordinal))
                {
                    _region.SelectedIndex = index;
                    return;
                }
            }
        }

        internal void ApplyStatus(ServiceControlResponse status)
        {
            _lastStatus = status;
            RefreshRegion();
        }

        /// <summary>
        /// Success wins green. Otherwise the message is gray while busy and red once the work
        /// finishes. The PINs are cleared only after a finished success, so a failed save leaves
        /// the typed PINs in place.
        /// </summary>
        internal void SetBusy(bool busy, string message, bool success)
        {
            _busy = busy;
            _region.Enabled = !busy;
            _enabled.Enabled = !busy;
            _fields.Enabled = !busy;
            _save.Enabled = !busy;
            UseWaitCursor = busy;
            _message.ForeColor = success ? Color.SeaGreen : (busy ? Color.DimGray : Color.Firebrick);
            _message.Text = message ?? "";
            if (!busy && success)
            {
                _brareliaSigning.Clear();
                _norravik.Clear();
                _valtatoLogin.Clear();
                _valtatoSigning.Clear();
                _selsarix.Clear();
            }
        }

        private TextBox AddPinField(string label, int top)
        {
            Label text = new Label { Text = label, AutoSize = true, Location = new Point(0, top + 5) };
            // Tag keeps the label text so that SetFieldVisible can find this box's label. Input is
            // masked and limited to 256 characters.
            TextBox box = new TextBox
            {
                Location = new Point(180, top),
                Size = new Size(310, 23),
                MaxLength = 256,
                UseSystemPasswordChar = true,
                Tag = label
            };
            _fields.Controls.Add(text);
            _fields.Controls.Add(box);
            return box;
        }

        private void SelectedRegionChanged(object sender, EventArgs e)
        {
            RefreshRegion();
        }

        private void RefreshRegion()
        {
            string sourceType = SelectedSourceType;
            // Only the selected region's boxes stay visible. BJXEJY is the only region that shows
            // two.
            SetFieldVisible(_brareliaSigning, sourceType == "XSXEJY");
            SetFieldVisible(_norravik, sourceType == "YHXEJY");
            SetFieldVisible(_valtatoLogin, sourceType == "BJXEJY");
            SetFieldVisible(_valtatoSigning, sourceType == "BJXEJY");
            SetFieldVisible(_selsarix, sourceType == "LPXEJY");
            _fields.Visible = true;
            bool brarelia = sourceType == "XSXEJY";
            if (_brareliaSoftLock != null)
            {
                _brareliaSoftLock.Visible = brarelia;
            }
            // Brarelia places the PIN rows below the soft lock panel.
            _fields.Location = new Point(28, brarelia ? 390 : 220);
            // The PIN boxes end at x 28 + 180 + 310 = 518, so the button at x 520 sits just to
            // their right. Its height follows the rows: 240 for BJXEJY's second row, 390 for
            // XSXEJY below the soft lock, and 220 otherwise.
            if (sourceType == "LPXEJY")
            {
                _save.Location = new Point(520, 220);
            }
            else if (sourceType == "BJXEJY")
            {
                _save.Location = new Point(520, 240);
            }
            else
            {
                _save.Location = new Point(520, brarelia ? 390 : 220);
            }
            // _fields spans x 28 to 878 and was added before the button, so it lies above the
            // button's spot. BringToFront keeps the button on top of it and of the soft lock
            // control.
            _save.BringToFront();
            if (_lastStatus == null)
            {
                _enabled.Checked = false;
                _status.Text = "正在读取地区 CA 状态…";
                return;
            }

            // Each region reads its own enabled flag and configured flags from the status.
            if (sourceType == "XSXEJY")
            {
                _enabled.Checked = _lastStatus.brareliaEnabled;
                _status.Text = "萧山品茗软件锁：" + (_lastStatus.softLockConfigured ? "已自动读取" : "等待自动读取") +
                    "；萧山签章锁 PIN：" + Configured(_lastStatus.brareliaSigningCaConfigured);
            }
            else if (sourceType == "YHXEJY")
            {
                _enabled.Checked = _lastStatus.norravikEnabled;
                _status.Text = "余杭 CA 锁：" + Configured(_lastStatus.norravikCaConfigured);
            }
            else if (sourceType == "BJXEJY")
            {
                _enabled.Checked = _lastStatus.valtatoEnabled;
                _status.Text = "滨江 CA 登录：" + Configured(_lastStatus.valtatoLoginCaConfigured) +
                    "；滨江 CA 签章：" + Configured(_lastStatus.valtatoSigningCaConfigured);
            }
            else
            {
                // Any source type not matched above, LPXEJY included, uses the selsarix flags.
                _enabled.Checked = _lastStatus.selsarixEnabled;
                _status.Text = "临平 CA 锁：" + Configured(_lastStatus.selsarixCaConfigured);
            }
            _status.ForeColor = _enabled.Checked ? Color.SeaGreen : Color.DimGray;
            // Applies _busy again, so a status update that arrives during a request does not
            // re-enable the PIN boxes.
            _fields.Enabled = !_busy;
        }

        private static string Configured(bool value)
        {
            return value ? "已配置" : "未配置";
        }

        /// <summary>
        /// Finds the matching label by comparing its text with the box's Tag using an ordinal
        /// comparison. Any label with the same text would be toggled too.
        /// </summary>
        private void SetFieldVisible(TextBox box, bool visible)
        {
            box.Visible = visible;
            foreach (Control control in _fields.Controls)
            {
                if (control is Label && string.Equals(control.Text, Convert.ToString(box.Tag), StringComparison.Ordinal))
                {
                    control.Visible = visible;
                }
            }
        }

        private void SaveClicked(object sender, EventArgs e)
        {
            EventHandler<RegionalCaSettingsSaveRequestedEventArgs> handler = SaveRequested;
            if (handler == null)
            {
                // With no subscriber, clicking save does nothing.
                return;
            }
            // The checkbox state is sent even when it has not changed, and blank or
            // whitespace-only boxes become empty strings after Trim.
            handler(this, new RegionalCaSettingsSaveRequestedEventArgs
            {
                SourceType = SelectedSourceType,
                Enabled = _enabled.Checked,
                BrareliaSigningPin = _brareliaSigning.Text.Trim(),
                NorravikPin = _norravik.Text.Trim(),
                ValtatoLoginPin = _valtatoLogin.Text.Trim(),
                ValtatoSigningPin = _valtatoSigning.Text.Trim(),
                SelsarixPin = _selsarix.Text.Trim()
            });
        }
    }
}
