using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using AutoBidShared;

namespace AutoBidLauncher
{
    internal sealed class LauncherApplicationContext : ApplicationContext, IDisposable
    {
        private const int PollIntervalMilliseconds = 5000;
        private const int SoftLockProbeIntervalTicks = 2;

        private readonly LoginForm loginForm;
        private readonly MainForm mainForm;
        private readonly NotifyIcon notifyIcon;
        private readonly ServiceControlClient serviceClient;
        private readonly SoftLockReminderPreferences softLockReminderPreferences;
        private readonly System.Windows.Forms.Timer pollTimer;
        private readonly EventWaitHandle exitEvent;
        private readonly RegisteredWaitHandle exitRegistration;

        private bool requestInProgress;
        private bool brareliaCaPinRequestInProgress;
        private bool norravikCaPinRequestInProgress;
        private bool valtatoCaPinRequestInProgress;
        private bool regionalCaSettingsRequestInProgress;
        private bool scheduleRequestInProgress;
        private bool softLockProbeInProgress;
        private bool softLockDatabaseRecordMissing;
        private bool softLockReminderSuppressed;
        private bool brareliaCaPinPromptShown;
        private bool norravikCaPinPromptShown;
        private bool valtatoCaPinPromptShown;
        private bool logoutRequestInProgress;
        private bool active;
        private bool exiting;
        private bool disposed;
        private string registerUrl;
        private string softLockCompanyName;
        private string savedSoftLockFingerprint;
        private int consecutiveStatusFailures;
        private int softLockProbeTicks;
        private bool brareliaEnabled;

        public LauncherApplicationContext()
        {
            serviceClient = new ServiceControlClient();
            softLockReminderPreferences = new SoftLockReminderPreferences();
            registerUrl = LauncherSettings.TryGetRegisterUrl();

            loginForm = new LoginForm();
            loginForm.LoginRequested += LoginRequested;
            loginForm.RegisterRequested += RegisterRequested;
            loginForm.FormClosed += LoginFormClosed;
            IntPtr loginHandle = loginForm.Handle;
            mainForm = new MainForm(serviceClient.GetProjects);
            mainForm.BrareliaCaPinSaveRequested += BrareliaCaPinSaveRequested;
            mainForm.NorravikCaPinSaveRequested += NorravikCaPinSaveRequested;
            mainForm.ValtatoCaPinSaveRequested += ValtatoCaPinSaveRequested;
            mainForm.RegionalCaSettingsSaveRequested += RegionalCaSettingsSaveRequested;
            mainForm.TaskScheduleSaveRequested += TaskScheduleSaveRequested;
            mainForm.SoftLockReminderSuppressionRequested += SoftLockReminderSuppressionRequested;
            mainForm.LogoutRequested += LogoutRequested;
            mainForm.FormClosing += MainFormClosing;
            IntPtr mainHandle = mainForm.Handle;

            ContextMenuStrip menu = new ContextMenuStrip();
            ToolStripMenuItem openItem = new ToolStripMenuItem("项目信息");
            openItem.Click += MainMenuItemClick;
            menu.Items.Add(openItem);
            menu.Items.Add(new ToolStripSeparator());
            ToolStripMenuItem exitItem = new ToolStripMenuItem("退出");
            exitItem.Click += ExitMenuItemClick;
            menu.Items.Add(exitItem);

            notifyIcon = new NotifyIcon();
            notifyIcon.Icon = LauncherIconProvider.ApplicationIcon;
            notifyIcon.Text = "AutoBid";
            notifyIcon.ContextMenuStrip = menu;
            notifyIcon.Visible = false;
            notifyIcon.DoubleClick += NotifyIconDoubleClick;

            pollTimer = new System.Windows.Forms.Timer();
            pollTimer.Interval = PollIntervalMilliseconds;
            pollTimer.Tick += PollTimerTick;
            pollTimer.Start();

            exitEvent = Program.CreateOrOpenGlobalExitEvent();
            exitRegistration = ThreadPool.RegisterWaitForSingleObject(
                exitEvent,
                ExternalExitSignaled,
                null,
                Timeout.Infinite,
                true);

            BeginGetStatus(true);
        }

        public new void Dispose()
        {
            if (disposed)
            {
                return;
            }

            disposed = true;
            pollTimer.Stop();
            pollTimer.Dispose();
            notifyIcon.Visible = false;
            notifyIcon.Dispose();
            if (exitRegistration != null)
            {
                exitRegistration.Unregister(null);
            }
            if (exitEvent != null)
            {
                exitEvent.Close();
            }
            loginForm.Dispose();
            mainForm.Dispose();
            base.Dispose();
        }

        protected override void ExitThreadCore()
        {
            if (!exiting)
            {
                exiting = true;
            }

            pollTimer.Stop();
            notifyIcon.Visible = false;
            base.ExitThreadCore();
        }

        private void BeginGetStatus(bool initialRequest)
        {
            if (requestInProgress || exiting)
            {
                return;
            }

            requestInProgress = true;
            ThreadPool.QueueUserWorkItem(delegate
            {
                ServiceControlResponse response = null;
                Exception failure = null;
                try
                {
                    response = serviceClient.GetStatus();
                }
                catch (Exception exception)
                {
                    failure = exception;
                }

                PostToUi(delegate
                {
                    requestInProgress = false;
                    if (failure != null)
                    {
                        HandleStatusFailure(failure, initialRequest);
                        return;
                    }

                    consecutiveStatusFailures = 0;
                    ApplyStatus(response);
                });
            });
        }

        private void LoginRequested(object sender, LoginRequestedEventArgs eventArgs)
        {
            if (requestInProgress || exiting)
            {
                return;
            }

            requestInProgress = true;
            loginForm.SetBusy(true, "正在登录，请稍候…");
            string phone = eventArgs.Phone;
            string passwordMd5 = eventArgs.PasswordMd5;

            ThreadPool.QueueUserWorkItem(delegate
            {
                ServiceControlResponse response = null;
                Exception failure = null;
                try
                {
                    response = serviceClient.Login(phone, passwordMd5);
                }
                catch (Exception exception)
                {
                    failure = exception;
                }
                finally
                {
                    passwordMd5 = null;
                }

                PostToUi(delegate
                {
                    requestInProgress = false;
                    if (failure != null)
                    {
                        ShowLogin(failure.Message, false);
                        return;
                    }

                    consecutiveStatusFailures = 0;
                    ApplyStatus(response);
                });
            });
        }

        private void ApplyStatus(ServiceControlResponse response)
        {
            if (response == null)
            {
                ShowLogin("AutoBid 服务返回了无效响应。", false);
                return;
            }

            if (!String.IsNullOrWhiteSpace(response.companyName))
            {
                loginForm.SetCompanyName(response.companyName);
            }

            if (!String.IsNullOrWhiteSpace(response.registerUrl))
            {
                registerUrl = response.registerUrl.Trim();
            }

            string state = response.EffectiveState;
            if (String.Equals(state, "Active", StringComparison.OrdinalIgnoreCase))
            {
                bool wasBrareliaEnabled = brareliaEnabled;
                brareliaEnabled = response.brareliaEnabled;
                if (!brareliaEnabled)
                {
                    softLockProbeTicks = 0;
                    mainForm.CloseSoftLockReminder();
                }
                mainForm.SetRegionalCaStatus(response);
                bool brareliaMissingPin = response.brareliaEnabled && !response.brareliaSigningCaConfigured;
                bool norravikMissingPin = response.norravikEnabled && !response.norravikCaConfigured;
                bool valtatoMissingPin = response.valtatoEnabled
                    && (!response.valtatoLoginCaConfigured || !response.valtatoSigningCaConfigured);
                EnterAuthenticatedMode(
                    response.companyName,
                    response.brareliaEnabled,
                    !brareliaMissingPin,
                    !norravikMissingPin,
                    !valtatoMissingPin,
                    response.submitHours,
                    response.clarificationDays,
                    response.signInTime,
                    response.softLockConfigured,
                    response.softLockCode,
                    response.softLockValidFrom,
                    response.softLockValidUntil,
                    response.softLockState);
                if (!wasBrareliaEnabled && brareliaEnabled)
                {
                    BeginSoftLockProbe();
                }
                return;
            }

            bool transitional = IsTransitionalState(state);
            string message = response.message;
            if (String.IsNullOrWhiteSpace(message))
            {
                message = GetDefaultMessage(state, response.success);
            }
            if (!transitional && response.code != 0 && response.code != 200)
            {
                message += "（错误码：" + response.code + "）";
            }

            ShowLogin(message, transitional);
        }

        internal static bool ShouldPromptForCaPin(bool configured, ref bool promptShown)
        {
            if (configured)
            {
                promptShown = false;
                return false;
            }
            if (promptShown)
            {
                return false;
            }
            promptShown = true;
            return true;
        }

        private void EnterAuthenticatedMode(
            string companyName,
            bool brareliaEnabled,
            bool brareliaCaConfigured,
            bool norravikCaConfigured,
            bool valtatoCaConfigured,
            int submitHours,
            int clarificationDays,
            string signInTime,
            bool softLockConfigured,
            string softLockCode,
            string softLockValidFrom,
            string softLockValidUntil,
            string softLockState)
        {
            bool firstGuiActivation = !active;
            string normalizedCompanyName = (companyName ?? "").Trim();
            if (firstGuiActivation
                || !String.Equals(softLockCompanyName, normalizedCompanyName, StringComparison.Ordinal))
            {
                softLockCompanyName = normalizedCompanyName;
                softLockReminderSuppressed = softLockReminderPreferences.IsSuppressed(normalizedCompanyName);
            }
            bool showBrareliaCaPinPrompt = ShouldPromptForCaPin(
                brareliaCaConfigured,
                ref brareliaCaPinPromptShown);
            bool showNorravikCaPinPrompt = ShouldPromptForCaPin(
                norravikCaConfigured,
                ref norravikCaPinPromptShown);
            bool showValtatoCaPinPrompt = ShouldPromptForCaPin(
                valtatoCaConfigured,
                ref valtatoCaPinPromptShown);
            active = true;
            loginForm.SetBusy(false, String.Empty);
            loginForm.Hide();
            if (firstGuiActivation)
            {
                mainForm.ResetForNewAuthenticationSession();
            }
            mainForm.SetCompanyName(companyName);
            mainForm.SetBrareliaCaPinConfigured(brareliaCaConfigured);
            mainForm.SetNorravikCaPinConfigured(norravikCaConfigured);
            mainForm.SetValtatoCaPinConfigured(valtatoCaConfigured);
            if (brareliaEnabled)
            {
                mainForm.SetSoftLock(softLockConfigured, softLockCode, softLockValidFrom, softLockValidUntil, softLockState);
            }
            else
            {
                mainForm.SetSoftLockDisabled();
            }
            savedSoftLockFingerprint = softLockConfigured
                ? SoftLockFingerprint(normalizedCompanyName, softLockCode, softLockValidFrom, softLockValidUntil)
                : "";
            softLockDatabaseRecordMissing = !softLockConfigured
                && String.Equals(softLockState, "missing", StringComparison.OrdinalIgnoreCase);
            if (softLockDatabaseRecordMissing && softLockReminderSuppressed)
            {
                mainForm.SetSoftLockMessage(
                    "当前企业尚未保存品茗锁；弹窗提醒已关闭，后台仍会继续检测并自动同步插入的锁。",
                    false);
            }
            mainForm.RefreshProjectInformation();
            if (firstGuiActivation)
            {
                mainForm.SetTaskSchedule(submitHours, clarificationDays, signInTime);
            }
            notifyIcon.Text = BuildTrayText(companyName);
            notifyIcon.Visible = true;
            if (firstGuiActivation)
            {
                ShowMainWindow();
            }
            if (showBrareliaCaPinPrompt)
            {
                ShowMainWindow();
                mainForm.ShowSettingsPage();
                MessageBox.Show(
                    mainForm,
                    "萧山地区已开启，但萧山签章锁 PIN 尚未设置。品茗软件锁号会自动读取，无需输入 PIN。请在“CA锁”页面补全并保存。",
                    "请设置萧山 CA 锁",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
            if (showNorravikCaPinPrompt)
            {
                ShowMainWindow();
                mainForm.ShowNorravikCaSettingsPage();
                MessageBox.Show(
                    mainForm,
                    "余杭地区已开启，但余杭 CA 锁 PIN 尚未设置。请在“CA锁”页面填写并保存。",
                    "请设置余杭 CA 锁",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
            if (showValtatoCaPinPrompt)
            {
                ShowMainWindow();
                mainForm.ShowValtatoCaSettingsPage();
                MessageBox.Show(
                    mainForm,
                    "滨江地区已开启，但 CA 登录 PIN 或 CA 签章 PIN 尚未完整设置。请在“CA锁”页面补全并保存。",
                    "请设置滨江 CA 锁",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
            if (this.brareliaEnabled && firstGuiActivation)
            {
                softLockProbeTicks = 0;
                BeginSoftLockProbe();
            }
            else if (this.brareliaEnabled)
            {
                softLockProbeTicks++;
                if (softLockProbeTicks >= SoftLockProbeIntervalTicks)
                {
                    softLockProbeTicks = 0;
                    BeginSoftLockProbe();
                }
            }
        }

        private void ShowLogin(string message, bool busy)
        {
            bool wasActive = active || !loginForm.Visible;
            active = false;
            brareliaCaPinPromptShown = false;
            norravikCaPinPromptShown = false;
            valtatoCaPinPromptShown = false;
            softLockProbeTicks = 0;
            brareliaEnabled = false;
            softLockDatabaseRecordMissing = false;
            softLockReminderSuppressed = false;
            softLockCompanyName = "";
            savedSoftLockFingerprint = "";
            notifyIcon.Visible = false;
            mainForm.Hide();
            loginForm.SetBusy(busy, message);

            if (!loginForm.Visible)
            {
                loginForm.Show();
            }
            if (loginForm.WindowState == FormWindowState.Minimized)
            {
                loginForm.WindowState = FormWindowState.Normal;
            }
            if (wasActive)
            {
                loginForm.Activate();
                if (!busy)
                {
                    loginForm.FocusCredentials();
                }
            }
        }

        private void HandleStatusFailure(Exception exception, bool initialRequest)
        {
            consecutiveStatusFailures++;
            if (active && !initialRequest && consecutiveStatusFailures < 3)
            {
                return;
            }

            string message = active
                ? "AutoBid 服务连接已中断：" + exception.Message
                : exception.Message;
            ShowLogin(message, false);
        }

        private void RegisterRequested(object sender, EventArgs eventArgs)
        {
            string freshRegisterUrl = LauncherSettings.TryGetRegisterUrl();
            if (!String.IsNullOrWhiteSpace(freshRegisterUrl))
            {
                registerUrl = freshRegisterUrl;
            }

            Uri uri;
            if (String.IsNullOrWhiteSpace(registerUrl)
                || !Uri.TryCreate(registerUrl, UriKind.Absolute, out uri)
                || (!String.Equals(uri.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase)
                    && !String.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)))
            {
                loginForm.SetMessage("注册链接尚不可用，请联系管理员检查 API 地址。", Color.Firebrick);
                return;
            }

            try
            {
                // Mono mend: Mono's shell execute opens no URL here; xdg-open hands it to the browser.
                Process.Start(Environment.OSVersion.Platform == PlatformID.Win32NT
                    ? new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true }
                    : new ProcessStartInfo("xdg-open", uri.AbsoluteUri) { UseShellExecute = false });
            }
            catch (Exception exception)
            {
                loginForm.SetMessage("无法打开注册页面：" + exception.Message, Color.Firebrick);
            }
        }

        private void PollTimerTick(object sender, EventArgs eventArgs)
        {
            BeginGetStatus(false);
        }

        private void ExitMenuItemClick(object sender, EventArgs eventArgs)
        {
            ExitLauncher();
        }

        private void MainMenuItemClick(object sender, EventArgs eventArgs)
        {
            ShowMainWindow();
        }

        private void NotifyIconDoubleClick(object sender, EventArgs eventArgs)
        {
            ShowMainWindow();
        }

        private void ShowMainWindow()
        {
            if (!active || exiting || mainForm.IsDisposed)
            {
                return;
            }

            if (!mainForm.Visible)
            {
                mainForm.Show();
            }
            if (mainForm.WindowState == FormWindowState.Minimized)
            {
                mainForm.WindowState = FormWindowState.Normal;
            }
            mainForm.ShowInTaskbar = true;
            mainForm.Activate();
            mainForm.BringToFront();
        }

        private void MainFormClosing(object sender, FormClosingEventArgs eventArgs)
        {
            if (exiting)
            {
                return;
            }

            eventArgs.Cancel = true;
            mainForm.CloseSoftLockReminder();
            mainForm.Hide();
        }

        private void SoftLockReminderSuppressionRequested(object sender, EventArgs eventArgs)
        {
            softLockReminderSuppressed = true;
            softLockReminderPreferences.Suppress(softLockCompanyName);
            mainForm.SetSoftLockMessage(
                "已关闭当前企业的品茗锁弹窗提醒；后台仍会继续检测并自动同步插入的锁。",
                true);
        }

        private void BrareliaCaPinSaveRequested(object sender, BrareliaCaPinSaveRequestedEventArgs eventArgs)
        {
            if (brareliaCaPinRequestInProgress || exiting || !active)
            {
                return;
            }

            brareliaCaPinRequestInProgress = true;
            mainForm.SetBrareliaCaPinBusy(true, "正在保存萧山签章锁 PIN…", false);
            string pin = eventArgs.Pin;

            ThreadPool.QueueUserWorkItem(delegate
            {
                ServiceControlResponse response = null;
                Exception failure = null;
                try
                {
                    response = serviceClient.SetBrareliaCaPin(pin);
                }
                catch (Exception exception)
                {
                    failure = exception;
                }
                finally
                {
                    pin = null;
                }

                PostToUi(delegate
                {
                    brareliaCaPinRequestInProgress = false;
                    if (failure != null)
                    {
                        mainForm.SetBrareliaCaPinBusy(false, failure.Message, false);
                        return;
                    }
                    if (response == null)
                    {
                        mainForm.SetBrareliaCaPinBusy(false, "AutoBid 服务返回了无效响应。", false);
                        return;
                    }

                    mainForm.SetBrareliaCaPinConfigured(response.brareliaCaConfigured);
                    mainForm.SetBrareliaCaPinBusy(false, response.message, response.success);
                    if (!String.Equals(response.EffectiveState, "Active", StringComparison.OrdinalIgnoreCase))
                    {
                        ApplyStatus(response);
                    }
                });
            });
        }

        private void NorravikCaPinSaveRequested(object sender, NorravikCaPinSaveRequestedEventArgs eventArgs)
        {
            if (norravikCaPinRequestInProgress || exiting || !active)
            {
                return;
            }

            norravikCaPinRequestInProgress = true;
            mainForm.SetNorravikCaPinBusy(true, "正在保存 norravik_ca 密码…", false);
            string pin = eventArgs.Pin;

            ThreadPool.QueueUserWorkItem(delegate
            {
                ServiceControlResponse response = null;
                Exception failure = null;
                try
                {
                    response = serviceClient.SetNorravikCaPin(pin);
                }
                catch (Exception exception)
                {
                    failure = exception;
                }
                finally
                {
                    pin = null;
                }

                PostToUi(delegate
                {
                    norravikCaPinRequestInProgress = false;
                    if (failure != null)
                    {
                        mainForm.SetNorravikCaPinBusy(false, failure.Message, false);
                        return;
                    }
                    if (response == null)
                    {
                        mainForm.SetNorravikCaPinBusy(false, "AutoBid 服务返回了无效响应。", false);
                        return;
                    }

                    mainForm.SetNorravikCaPinConfigured(response.norravikCaConfigured);
                    mainForm.SetNorravikCaPinBusy(false, response.message, response.success);
                    if (!String.Equals(response.EffectiveState, "Active", StringComparison.OrdinalIgnoreCase))
                    {
                        ApplyStatus(response);
                    }
                });
            });
        }

        private void ValtatoCaPinSaveRequested(object sender, ValtatoCaPinSaveRequestedEventArgs eventArgs)
        {
            if (valtatoCaPinRequestInProgress || exiting || !active)
            {
                return;
            }

            valtatoCaPinRequestInProgress = true;
            mainForm.SetValtatoCaPinBusy(true, "正在保存 valtato_ca PIN…", false);
            string pin = eventArgs.Pin;

            ThreadPool.QueueUserWorkItem(delegate
            {
                ServiceControlResponse response = null;
                Exception failure = null;
                try
                {
                    response = serviceClient.SetValtatoCaPin(pin);
                }
                catch (Exception exception)
                {
                    failure = exception;
                }
                finally
                {
                    pin = null;
                }

                PostToUi(delegate
                {
                    valtatoCaPinRequestInProgress = false;
                    if (failure != null)
                    {
                        mainForm.SetValtatoCaPinBusy(false, failure.Message, false);
                        return;
                    }
                    if (response == null)
                    {
                        mainForm.SetValtatoCaPinBusy(false, "AutoBid 服务返回了无效响应。", false);
                        return;
                    }

                    mainForm.SetValtatoCaPinConfigured(response.valtatoCaConfigured);
                    mainForm.SetValtatoCaPinBusy(false, response.message, response.success);
                    if (!String.Equals(response.EffectiveState, "Active", StringComparison.OrdinalIgnoreCase))
                    {
                        ApplyStatus(response);
                    }
                });
            });
        }

        private void RegionalCaSettingsSaveRequested(object sender, RegionalCaSettingsSaveRequestedEventArgs eventArgs)
        {
            if (regionalCaSettingsRequestInProgress || exiting || !active)
            {
                return;
            }

            regionalCaSettingsRequestInProgress = true;
            mainForm.SetRegionalCaBusy(true, "正在保存地区 CA 锁设置…", false);
            ThreadPool.QueueUserWorkItem(delegate
            {
                ServiceControlResponse response = null;
                Exception failure = null;
                try
                {
                    response = serviceClient.SaveRegionalCaSettings(
                        eventArgs.SourceType,
                        eventArgs.Enabled,
                        eventArgs.BrareliaSigningPin,
                        eventArgs.NorravikPin,
                        eventArgs.ValtatoLoginPin,
                        eventArgs.ValtatoSigningPin,
                        eventArgs.SelsarixPin);
                }
                catch (Exception exception)
                {
                    failure = exception;
                }

                PostToUi(delegate
                {
                    regionalCaSettingsRequestInProgress = false;
                    if (failure != null)
                    {
                        mainForm.SetRegionalCaBusy(false, failure.Message, false);
                        return;
                    }
                    if (response == null)
                    {
                        mainForm.SetRegionalCaBusy(false, "AutoBid 服务返回了无效响应。", false);
                        return;
                    }

                    mainForm.SetRegionalCaStatus(response);
                    mainForm.SetRegionalCaBusy(false, response.message, response.success);
                    ApplyStatus(response);
                });
            });
        }

        private void TaskScheduleSaveRequested(object sender, TaskScheduleSaveRequestedEventArgs eventArgs)
        {
            if (scheduleRequestInProgress || exiting || !active)
            {
                return;
            }

            scheduleRequestInProgress = true;
            mainForm.SetScheduleBusy(true, "正在保存任务时间…", false);
            int submitHours = eventArgs.SubmitHours;
            int clarificationDays = eventArgs.ClarificationDays;
            string signInTime = eventArgs.SignInTime;

            ThreadPool.QueueUserWorkItem(delegate
            {
                ServiceControlResponse response = null;
                Exception failure = null;
                try
                {
                    response = serviceClient.SetTaskSchedule(submitHours, clarificationDays, signInTime);
                }
                catch (Exception exception)
                {
                    failure = exception;
                }

                PostToUi(delegate
                {
                    scheduleRequestInProgress = false;
                    if (failure != null)
                    {
                        mainForm.SetScheduleBusy(false, failure.Message, false);
                        return;
                    }
                    if (response == null)
                    {
                        mainForm.SetScheduleBusy(false, "AutoBid 服务返回了无效响应。", false);
                        return;
                    }

                    mainForm.SetTaskSchedule(response.submitHours, response.clarificationDays, response.signInTime);
                    mainForm.SetScheduleBusy(false, response.message, response.success);
                    if (!String.Equals(response.EffectiveState, "Active", StringComparison.OrdinalIgnoreCase))
                    {
                        ApplyStatus(response);
                    }
                });
            });
        }

        private void BeginSoftLockProbe()
        {
            if (softLockProbeInProgress || exiting || !active || !brareliaEnabled)
            {
                return;
            }

            softLockProbeInProgress = true;
            string probeCompanyName = softLockCompanyName;
            string savedFingerprint = savedSoftLockFingerprint ?? "";
            ThreadPool.QueueUserWorkItem(delegate
            {
                ServiceControlResponse response = null;
                Exception failure = null;
                bool deviceMissing = false;
                bool alreadyCurrent = false;
                try
                {
                    Rockey2TenderLockData lockData = Rockey2TenderLockReader.ReadTenderLock();
                    PminfoLockPeriod serverPeriod = PminfoLockPeriodClient.QueryBrarelia(lockData.SoftCode);
                    if (lockData.ValidFrom >= serverPeriod.EndTime)
                    {
                        throw new InvalidOperationException("品茗在线有效期早于或等于软件锁开始时间。");
                    }

                    string validFrom = SoftLockSettingsStore.FormatTimestamp(lockData.ValidFrom);
                    string validUntil = SoftLockSettingsStore.FormatTimestamp(serverPeriod.EndTime);
                    string currentFingerprint = SoftLockFingerprint(
                        lockData.CompanyName,
                        lockData.SoftCode,
                        validFrom,
                        validUntil);
                    alreadyCurrent = String.Equals(currentFingerprint, savedFingerprint, StringComparison.Ordinal);
                    if (!alreadyCurrent)
                    {
                        response = serviceClient.SaveSoftLock(
                            lockData.SoftCode,
                            lockData.CompanyName,
                            validFrom,
                            validUntil);
                    }
                }
                catch (Rockey2DeviceNotFoundException)
                {
                    deviceMissing = true;
                }
                catch (DllNotFoundException exception)
                {
                    failure = new InvalidOperationException("未找到 ROCKEY2 读取接口 Rockey2.dll。", exception);
                }
                catch (BadImageFormatException exception)
                {
                    failure = new InvalidOperationException("Rockey2.dll 位数与当前 x86 Launcher 不一致。", exception);
                }
                catch (Exception exception)
                {
                    failure = exception;
                }

                PostToUi(delegate
                {
                    softLockProbeInProgress = false;
                    if (!active || exiting || !brareliaEnabled
                        || !String.Equals(softLockCompanyName, probeCompanyName, StringComparison.Ordinal))
                    {
                        return;
                    }

                    if (deviceMissing)
                    {
                        if (softLockDatabaseRecordMissing)
                        {
                            mainForm.SetSoftLockMessage(
                                "当前企业的品茗锁信息尚未保存到数据库；后台将继续检测并自动同步插入的锁。",
                                false);
                            if (!softLockReminderSuppressed && mainForm.Visible)
                            {
                                mainForm.ShowSoftLockReminder();
                            }
                        }
                        return;
                    }
                    if (failure != null)
                    {
                        mainForm.SetSoftLockMessage(failure.Message, false);
                        return;
                    }
                    if (alreadyCurrent)
                    {
                        mainForm.SetSoftLockMessage(
                            "已检测到品茗硬件锁，数据库中的锁号和在线有效期已是最新。",
                            true);
                        return;
                    }
                    if (response == null)
                    {
                        mainForm.SetSoftLockMessage("AutoBid 服务返回了无效响应。", false);
                        return;
                    }

                    mainForm.SetSoftLock(
                        response.softLockConfigured,
                        response.softLockCode,
                        response.softLockValidFrom,
                        response.softLockValidUntil,
                        response.softLockState);
                    savedSoftLockFingerprint = response.softLockConfigured
                        ? SoftLockFingerprint(
                            softLockCompanyName,
                            response.softLockCode,
                            response.softLockValidFrom,
                            response.softLockValidUntil)
                        : "";
                    softLockDatabaseRecordMissing = !response.softLockConfigured
                        && String.Equals(
                            response.softLockState,
                            "missing",
                            StringComparison.OrdinalIgnoreCase);
                    mainForm.SetSoftLockMessage(response.message, response.success);
                    if (!String.Equals(response.EffectiveState, "Active", StringComparison.OrdinalIgnoreCase))
                    {
                        ApplyStatus(response);
                    }
                });
            });
        }

        private static string SoftLockFingerprint(string companyName, string code, string validFrom, string validUntil)
        {
            return (companyName ?? "").Trim() + "|" + (code ?? "").Trim() + "|"
                + (validFrom ?? "").Trim() + "|" + (validUntil ?? "").Trim();
        }

        private void LogoutRequested(object sender, EventArgs eventArgs)
        {
            if (logoutRequestInProgress || exiting || !active)
            {
                return;
            }

            logoutRequestInProgress = true;
            mainForm.SetLogoutBusy(true, "正在注销，请稍候…");

            ThreadPool.QueueUserWorkItem(delegate
            {
                ServiceControlResponse response = null;
                Exception failure = null;
                try
                {
                    response = serviceClient.Logout();
                }
                catch (Exception exception)
                {
                    failure = exception;
                }

                PostToUi(delegate
                {
                    logoutRequestInProgress = false;
                    if (failure != null)
                    {
                        mainForm.SetLogoutBusy(false, failure.Message);
                        return;
                    }
                    if (response == null)
                    {
                        mainForm.SetLogoutBusy(false, "AutoBid 服务返回了无效响应。");
                        return;
                    }
                    if (response.success)
                    {
                        mainForm.ResetForNewAuthenticationSession();
                    }
                    else
                    {
                        mainForm.SetLogoutBusy(false, response.message);
                    }
                    ApplyStatus(response);
                });
            });
        }

        private void LoginFormClosed(object sender, FormClosedEventArgs eventArgs)
        {
            if (!exiting)
            {
                ExitLauncher();
            }
        }

        private void ExternalExitSignaled(object state, bool timedOut)
        {
            PostToUi(delegate { ExitLauncher(); });
        }

        private void ExitLauncher()
        {
            if (exiting)
            {
                return;
            }

            exiting = true;
            pollTimer.Stop();
            notifyIcon.Visible = false;
            if (!loginForm.IsDisposed)
            {
                loginForm.Close();
            }
            if (!mainForm.IsDisposed)
            {
                mainForm.Close();
            }
            ExitThread();
        }

        private void PostToUi(MethodInvoker action)
        {
            if (exiting || loginForm.IsDisposed)
            {
                return;
            }

            try
            {
                loginForm.BeginInvoke((Delegate)action);
            }
            catch (ObjectDisposedException)
            {
                // The login form is closing or the launcher has exited.
            }
            catch (InvalidOperationException)
            {
                // The login form handle is not currently available.
            }
        }

        private static bool IsTransitionalState(string state)
        {
            return String.Equals(state, "Authenticating", StringComparison.OrdinalIgnoreCase)
                || String.Equals(state, "Binding", StringComparison.OrdinalIgnoreCase)
                || String.Equals(state, "LoadingMqttConfig", StringComparison.OrdinalIgnoreCase);
        }

        private static string GetDefaultMessage(string state, bool success)
        {
            if (String.Equals(state, "Authenticating", StringComparison.OrdinalIgnoreCase))
            {
                return "正在验证登录信息…";
            }
            if (String.Equals(state, "Binding", StringComparison.OrdinalIgnoreCase))
            {
                return "正在绑定当前设备…";
            }
            if (String.Equals(state, "LoadingMqttConfig", StringComparison.OrdinalIgnoreCase))
            {
                return "正在加载服务配置…";
            }
            if (String.Equals(state, "Recovering", StringComparison.OrdinalIgnoreCase))
            {
                return "正在恢复登录状态…";
            }
            if (String.Equals(state, "Faulted", StringComparison.OrdinalIgnoreCase))
            {
                return "登录服务出现错误，请重试。";
            }
            if (!success)
            {
                return "登录失败，请重试。";
            }

            return "请输入手机号和密码。";
        }

        private static string BuildTrayText(string companyName)
        {
            string text = String.IsNullOrWhiteSpace(companyName)
                ? "AutoBid 正在后台运行"
                : "AutoBid - " + companyName.Trim();
            return text.Length <= 63 ? text : text.Substring(0, 63);
        }
    }
}
