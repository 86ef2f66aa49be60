using System;
using System.ServiceProcess;
using AutoBidService.Auth;
using AutoBidShared;

namespace AutoBidService
{
    /// <summary>
    /// The Windows service: on start it opens the data folder, migrates legacy jobs,
    /// builds the settings managers and the authentication coordinator, and serves the
    /// launcher's control pipe. Once signed in, the coordinator activates the workload:
    /// the MQTT listener (task intake, status outbox, presence) and the worker process.
    /// </summary>
    internal sealed class AutoBidServiceHost : ServiceBase
    {
        public const string Name = "AutoBidService";

        private readonly object _workloadSync = new object();
        private string _baseDir;
        private ServiceConfig _config;
        private AuthenticationCoordinator _coordinator;
        private ServiceControlPipeServer _pipeServer;
        private MqttListener _listener;
        private WorkerProcess _worker;

        public AutoBidServiceHost()
        {
            ServiceName = Name;
            CanStop = true;
            CanShutdown = true;
            AutoLog = false;
        }

        protected override void OnStart(string[] args)
        {
            StartCore();
        }

        protected override void OnStop()
        {
            StopCore();
        }

        protected override void OnShutdown()
        {
            StopCore();
        }

        internal void StartCore()
        {
            _baseDir = AppDomain.CurrentDomain.BaseDirectory;
            RuntimePaths.ConfigureDefaultDataDirectory();
            Logger.Init(_baseDir, Name);
            RuntimePaths.MigrateLegacyRuntimeDirectories(_baseDir);
            string dataDirectory = RuntimePaths.GetDataDirectory(_baseDir);
            Logger.Info("Service starting. BaseDir=" + _baseDir + ", DataDir=" + dataDirectory);

            _config = ServiceConfig.Load(_baseDir);
            JobDatabase.Initialize(dataDirectory);
            try
            {
                LegacyJobsMigrator.MigrateAndRemove(_baseDir);
            }
            catch (Exception ex)
            {
                Logger.Error("Legacy jobs migration failed; the legacy jobs folder is kept.", ex);
            }

            var brareliaCaSettings = new BrareliaCaSettingsManager(dataDirectory);
            var norravikCaSettings = new NorravikCaSettingsManager(dataDirectory);
            var valtatoCaSettings = new ValtatoCaSettingsManager(dataDirectory);
            var regionalCaSettings = new RegionalCaSettingsManager(dataDirectory);
            var taskScheduleSettings = new TaskScheduleSettingsManager(_baseDir, _config);
            var softLockSettings = new SoftLockSettingsManager(dataDirectory);

            _coordinator = new AuthenticationCoordinator(_baseDir, _config, ActivateWorkload, DeactivateWorkload);
            _coordinator.StatusChanged += delegate(AuthenticationStatusSnapshot status)
            {
                Logger.Info("Authentication state: " + status.State + ", Code=" + status.Code + ", Message=" + status.Message);
            };
            _pipeServer = new ServiceControlPipeServer(_coordinator, brareliaCaSettings, norravikCaSettings,
                valtatoCaSettings, taskScheduleSettings, softLockSettings, dataDirectory, regionalCaSettings);
            // Started before the pipe serves, so no request meets a coordinator that is not started yet.
            _coordinator.Start();
            _pipeServer.Start();
            Logger.Info("Service started. Pipe=" + ServiceControlPipeServer.PipeName);
        }

        internal void StopCore()
        {
            Logger.Info("Service stopping.");
            if (_pipeServer != null)
            {
                _pipeServer.Dispose();
                _pipeServer = null;
            }
            if (_coordinator != null)
            {
                _coordinator.Dispose();
                _coordinator = null;
            }
            Logger.Info("Service stopped.");
        }

        private void ActivateWorkload(MqttRuntimeConfig mqttConfig)
        {
            lock (_workloadSync)
            {
                StopWorkloadLocked();
                mqttConfig.ApplyConfiguredOverrides(_config);
                mqttConfig.ApplyTo(_config);

                var listener = new MqttListener(_baseDir, _config);
                listener.AuthenticationFailed += ListenerAuthenticationFailed;
                _listener = listener;
                listener.Start();

                if (_config.WorkerEnabled)
                {
                    _worker = new WorkerProcess(_baseDir, _config);
                    _worker.Start();
                }
            }
        }

        private void DeactivateWorkload()
        {
            lock (_workloadSync)
            {
                StopWorkloadLocked();
            }
        }

        private void StopWorkloadLocked()
        {
            MqttListener listener = _listener;
            WorkerProcess worker = _worker;
            _listener = null;
            _worker = null;
            try
            {
                if (listener != null)
                {
                    listener.AuthenticationFailed -= ListenerAuthenticationFailed;
                    listener.Stop();
                }
            }
            finally
            {
                if (worker != null)
                {
                    worker.Stop();
                }
            }
        }

        private void ListenerAuthenticationFailed(object sender, EventArgs e)
        {
            AuthenticationCoordinator coordinator = _coordinator;
            if (coordinator != null)
            {
                coordinator.ReportMqttAuthenticationFailure();
            }
        }
    }
}
