/*
 * Logs into the trading site for one project with a CA certificate and reads or moves the
 * project's process node. LoginProject either calls an injected login factory or uses the CA
 * client. On the CA path it filters the company's certificates and picks one, finds the project on
 * a throwaway transport, and rechecks the certificate and PIN. It then logs in again on a
 * transport kept inside a NorravikProjectSession together with the current CSRF token. Both paths
 * require the project to be marked as participated. CheckClarification and AdvanceToResponseFile
 * each open their own session and dispose it, and with it the transport, when they return.
 */
using System;
using System.Collections.Generic;

namespace AutoBidTool.Norravik {
    internal sealed class NorravikProcessState {
        public string ProjectId;
        public string NodeId;
        public string Path;
        public string NodeKey;
        public string NodeName;
    }

    internal sealed class NorravikClarificationResult {
        public string ProjectNumber;
        public string ProjectName;
        public string ProjectId;
        public string SectionId;
        public bool HasClarification;
        public bool HasClarificationFile;
        public int ClarificationCount;
        public string[] FileNames = new string[0];
        public bool Advanced;
        public string CurrentNode;
    }

    internal sealed class NorravikAdvanceResult {
        public string ProjectNumber;
        public string ProjectName;
        public string ProjectId;
        public string SectionId;
        public string PreviousNode;
        public string CurrentNode;
        public bool Advanced;
        public bool Idempotent;
    }

    /// <summary>
    /// The session owns its transport, and disposing the session disposes that transport.
    /// </summary>
    internal sealed class NorravikProjectSession : IDisposable {
        public INorravikHttpTransport Transport;
        public NorravikProjectReference Project;
        public NorravikCaCertificate Certificate;
        public string Csrf;
        public void Dispose() { if (Transport != null) Transport.Dispose(); }
    }

    internal sealed class NorravikTradingWorkflow {
        internal const string BaseUrl = "https://xejy.norravik.gov.cn:18088";
        private readonly NorravikCaClient _ca;
        private readonly Func<INorravikHttpTransport> _transportFactory;
        private readonly Func<string, string, string, string, NorravikProjectSession> _loginFactory;

        public NorravikTradingWorkflow(string baseDir) : this(new NorravikCaClient(baseDir), () => new NorravikWebRequestTransport(BaseUrl)) { }
        /// <summary>
        /// This mode sets the CA client and transport factory and leaves _loginFactory null, so
        /// LoginProject takes the certificate path.
        /// </summary>
        internal NorravikTradingWorkflow(NorravikCaClient ca, Func<INorravikHttpTransport> transportFactory) {
            if (ca == null) throw new ArgumentNullException("ca");
            if (transportFactory == null) throw new ArgumentNullException("transportFactory");
            _ca = ca;
            _transportFactory = transportFactory;
        }

        /// <summary>
        /// This mode sets only _loginFactory, leaving _ca and _transportFactory null; LoginProject
        /// then never reaches the code that uses them.
        /// </summary>
        internal NorravikTradingWorkflow(Func<string, string, string, string, NorravikProjectSession> loginFactory) {
            if (loginFactory == null) throw new ArgumentNullException("loginFactory");
            _loginFactory = loginFactory;
        }

        public NorravikProjectSession LoginProject(string projectNumber, string companyName, string orgCode, string pin) {
            if (_loginFactory != null) {
                // A null injected session reaches RequireParticipatedProject as a null project and
                // throws; a session that fails the check is disposed before rethrowing.
                NorravikProjectSession injected = _loginFactory(projectNumber, companyName, orgCode, pin);
                try {
                    RequireParticipatedProject(injected == null ? null : injected.Project);
                    return injected;
                } catch {
                    if (injected != null) injected.Dispose();
                    throw;
                }
            }
            IList<NorravikCaCertificate> complete = NorravikCaClient.FilterCompleteCompanyCertificates(_ca.Inventory(), companyName, orgCode);
            if (complete.Count == 0) throw new NorravikBidException("web_login", "YH_CA_NOT_FOUND", "No Norravik CA certificate matches the task company.");
            NorravikCaCertificate initial = _ca.SelectForLogin(companyName, orgCode, complete);
            // Only the initially selected certificate is a candidate, so discovery and the later
            // per-section selection both choose from that one entry.
            IList<NorravikCaCertificate> ownerCandidates = new[] { initial };
            // Discovery logs in on its own transport and disposes it after the search, so no login
            // state carries into the session built below.
            NorravikProjectReference discovered = NorravikCaClient.DiscoverProject(ownerCandidates, pin, _ca.VerifyPin, candidate => {
                using (INorravikHttpTransport transport = _transportFactory()) {
                    NorravikTenderFileDownloader.Login(transport, candidate);
                    return NorravikTenderFileDownloader.Search(transport, projectNumber);
                }
            });
            RequireParticipatedProject(discovered);
            // The certificate is selected again for the discovered section, revalidated and its
            // PIN checked before the long-lived login.
            NorravikCaCertificate selected = _ca.SelectForProject(companyName, orgCode, discovered.SectionId, ownerCandidates);
            _ca.RevalidateSelected(selected);
            _ca.VerifyPin(selected, pin);
            INorravikHttpTransport transportAndSession = _transportFactory();
            try {
                NorravikTenderFileDownloader.Login(transportAndSession, selected);
                NorravikProjectReference project = NorravikTenderFileDownloader.Search(transportAndSession, projectNumber);
                // The project found on the kept transport must be the same one discovery found.
                NorravikCaClient.EnsureSameDiscoveredProject(discovered, project);
                RequireParticipatedProject(project);
                // The CSRF token is read after login and search on the same transport that the
                // later protocol calls use.
                string csrf = NorravikTradingProtocol.CurrentCsrf(transportAndSession);
                return new NorravikProjectSession { Transport = transportAndSession, Project = project, Certificate = selected, Csrf = csrf };
            } catch {
                transportAndSession.Dispose();
                throw;
            }
        }

        internal static void RequireParticipatedProject(NorravikProjectReference project) {
            if (project == null || !project.Participated) {
                throw new NorravikBidException("web_login", "YH_PROJECT_NOT_PARTICIPATED", "余杭澄清、响应文件和后续开标任务要求项目已完成报名参与。");
            }
        }

        /// <summary>
        /// Works only when the process is already at the response_file node, and never advances it,
        /// so Advanced is always false.
        /// </summary>
        public NorravikClarificationResult CheckClarification(string projectNumber, string companyName, string orgCode, string pin) {
            using (NorravikProjectSession session = LoginProject(projectNumber, companyName, orgCode, pin)) {
                NorravikProcessState process = NorravikTradingProtocol.OpenProcess(session.Transport, session.Project, session.Csrf);
                if (process.NodeKey != "response_file") {
                    throw new NorravikBidException("clarification_check", "YH_WRONG_PROCESS_NODE", "Historical clarification lookup requires the response-file node; current=" + process.NodeKey);
                }
                NorravikClarificationResult result = NorravikTradingProtocol.QueryClarifications(session.Transport, session.Project, session.Csrf);
                result.CurrentNode = process.NodeKey;
                result.Advanced = false;
                return result;
            }
        }

        /// <summary>
        /// Starts from clarifications or response_file and asks to advance from "clarifications" in
        /// both cases. The node is then read again and must be response_file. When Advance reports
        /// no move but the node is response_file, the result has Advanced false and Idempotent
        /// true.
        /// </summary>
        public NorravikAdvanceResult AdvanceToResponseFile(string projectNumber, string companyName, string orgCode, string pin) {
            using (NorravikProjectSession session = LoginProject(projectNumber, companyName, orgCode, pin)) {
                NorravikProcessState before = NorravikTradingProtocol.OpenProcess(session.Transport, session.Project, session.Csrf);
                if (before.NodeKey != "clarifications" && before.NodeKey != "response_file") {
                    throw new NorravikBidException("web_state", "YH_WRONG_PROCESS_NODE", "Advancing to response-file requires the clarification or response-file node; current=" + before.NodeKey);
                }
                bool moved = NorravikTradingProtocol.Advance(session.Transport, session.Project, session.Csrf, "clarifications");
                NorravikProcessState after = NorravikTradingProtocol.OpenProcess(session.Transport, session.Project, session.Csrf);
                if (after.NodeKey != "response_file") {
                    throw new NorravikBidException("web_state", "YH_RESPONSE_NODE_NOT_CONFIRMED", "The platform did not confirm the response-file node after advancement.");
                }
                return new NorravikAdvanceResult {
                    ProjectNumber = session.Project.ProjectNumber,
                    ProjectName = session.Project.ProjectName,
                    ProjectId = session.Project.ProjectId,
                    SectionId = session.Project.SectionId,
                    PreviousNode = before.NodeKey,
                    CurrentNode = after.NodeKey,
                    Advanced = moved,
                    Idempotent = !moved
                };
            }
        }
    }
}
