/*
 * Runs one bid-generation pass for a task payload: it reads required company and project values,
 * downloads and checks the tender file, then fixes a quote and personnel choice, resolves field
 * values, signs the generated documents and builds the package. Quote and personnel choices go to
 * JSON state files in the workspace artifacts directory, and a later run reuses them rather than
 * choosing again, provided its inputs still agree. Calls within Generate run in a set order: the
 * tender comes first, because the quote, personnel and fields all read from it. The certificate
 * must be chosen and its PIN checked before signing, and it is revalidated before packaging. If
 * any step fails, the workspace keeps its temporary directory and the exception is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using AutoBidShared;

namespace AutoBidTool.Selsarix
{
    /// <summary>临平区域生成与校验事务。</summary>
    internal sealed class SelsarixBidGenerator
    {
        /// <summary>
        /// Root directory passed to the runtime paths, the workspace, the logger and each client
        /// built here.
        /// </summary>
        private readonly string _baseDir;
        /// <summary>
        /// Lifting the length limit lets large payload inputs be stored in quote state and read
        /// back without the serializer rejecting them.
        /// </summary>
        private readonly JavaScriptSerializer _serializer = new JavaScriptSerializer {MaxJsonLength = int.MaxValue};

        /// <summary>
        /// Initialises the logger with the same base directory before any Generate call writes a
        /// log line.
        /// </summary>
        internal SelsarixBidGenerator(string baseDir)
        {
            _baseDir = baseDir;
            SelsarixLogger.Init(baseDir);
        }

        /// <summary>
        /// Same as the three-argument overload, with no tender-prepared callback.
        /// </summary>
        internal SelsarixGenerationResult Generate(IDictionary<string, object> payload, string generationId)
        {
            return Generate(payload, generationId, null);
        }

        /// <summary>
        /// Returns a result filled from the download, tender, quote and package; any failure is
        /// thrown instead of being returned as a partial result.
        /// </summary>
        internal SelsarixGenerationResult Generate(
            IDictionary<string, object> payload, string generationId, Action<bool> tenderPrepared)
        {
            // These Require checks and the PIN load run before the workspace is created, so
            // missing input fails without opening a workspace.
            string taskId = SelsarixValues.Require(SelsarixValues.String(payload, "task_id"), "task_id");
            string projectNumber = SelsarixValues.Require(ProjectNumber(payload), "bid_data.project_info.source_project_id");
            IDictionary<string, object> bidData = SelsarixValues.Dictionary(payload, "bid_data");
            IDictionary<string, object> company = SelsarixValues.Dictionary(bidData, "company");
            IDictionary<string, object> projectInfo = SelsarixValues.Dictionary(bidData, "project_info");
            IDictionary<string, object> personnel = SelsarixValues.Dictionary(bidData, "personnel");
            // The company name falls back from company_name to name, and the code from
            // unified_social_credit_code to org_code; the error names only the first key.
            string companyName = SelsarixValues.Require(
                SelsarixValues.First(SelsarixValues.String(company, "company_name"), SelsarixValues.String(company, "name")),
                "bid_data.company.company_name");
            string orgCode = SelsarixValues.Require(
                SelsarixValues.First(
                    SelsarixValues.String(company, "unified_social_credit_code"),
                    SelsarixValues.String(company, "org_code")),
                "bid_data.company.unified_social_credit_code");
            // The stored PIN is used twice, once to log in to the platform and once to verify the
            // selected certificate.
            string pin = SelsarixValues.Require(
                new RegionalCaCredentialStore(RuntimePaths.GetDataDirectory(_baseDir)).LoadPin("selsarix_ca"),
                "selsarix_ca.Pin");
            // Output directory comes from output_dir, else output_directory; disposing the
            // workspace at the end of the using block handles its cleanup.
            using (SelsarixWorkspace workspace = new SelsarixWorkspace(_baseDir, taskId,
                generationId, SelsarixValues.First(
                    SelsarixValues.String(payload, "output_dir"),
                    SelsarixValues.String(payload, "output_directory"))))
            {
                try
                {
                    SelsarixLogger.Info("临平生成开始。task_id=" + taskId + ", generation_id=" + generationId +
                        ", project=" + projectNumber);
                    // Login and download happen in one platform session, and their errors come
                    // back rethrown under the tender_preparation stage.
                    SelsarixTenderDownload download = PrepareTender(pin, companyName, orgCode,
                        projectNumber, workspace.Downloads);
                    SelsarixTenderModel tender = SelsarixTenderReader.Read(download.FilePath);
                    // The downloaded tender's block ID must equal the platform project's section
                    // ID, compared case-insensitively, before anything is built on it.
                    if (!string.Equals(tender.BlockId, download.Project.SectionId, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new SelsarixException("tender", "LP_TENDER_SECTION_MISMATCH",
                            "下载的临平发包文件标段 ID 与平台唯一项目不一致。");
                    }
                    // The tender copy in the artifacts directory becomes TenderPath, so it stays
                    // after temporary files are removed.
                    tender.TenderPath = PersistTenderArtifact(download.FilePath, workspace.Artifacts);
                    // The caller is told the tender is ready, and whether participation changed,
                    // before any later step can fail.
                    if (tenderPrepared != null) tenderPrepared(download.ParticipationChanged);

                    // The quote and personnel are fixed before field resolution, because
                    // ResolveValues writes their values into tender fields.
                    SelsarixQuoteResult quote = SelectQuote(projectInfo, tender, workspace.Artifacts);
                    SelsarixPersonnelSelection selectedPeople = SelectPersonnel(tender, personnel,
                        companyName, orgCode, workspace.Artifacts);
                    IDictionary<string, string> fieldValues = ResolveValues(tender, projectInfo,
                        companyName, orgCode, quote, selectedPeople);
                    // Only the first entry of bid_opening_contacts that is a dictionary is used; a
                    // missing list yields an empty dictionary, and the Require checks below then
                    // reject it.
                    IDictionary<string, object> opening = SelsarixValues.Array(personnel, "bid_opening_contacts")
                        .Select(SelsarixValues.AsDictionary).FirstOrDefault(item => item != null)
                        ?? new Dictionary<string, object>();
                    string contactName = SelsarixValues.Require(SelsarixValues.String(opening, "name"),
                        "bid_data.personnel.bid_opening_contacts[0].name");
                    string contactPhone = SelsarixValues.Require(
                        SelsarixValues.First(SelsarixValues.String(opening, "phone"), SelsarixValues.String(opening, "mobile")),
                        "bid_data.personnel.bid_opening_contacts[0].phone");
                    // The certificate is matched to company, code and block ID, and the PIN is
                    // checked before any signing starts.
                    SelsarixCaClient ca = new SelsarixCaClient(_baseDir);
                    SelsarixCaCertificate certificate = ca.SelectForProject(companyName, orgCode, tender.BlockId);
                    ca.VerifyPin(certificate, pin);

                    using (SelsarixTgClient tg = new SelsarixTgClient())
                    {
                        SelsarixTgSelection tgSelection = tg.Select(certificate);
                        IList<SelsarixGeneratedDocument> documents =
                            new SelsarixDocumentGenerator(_baseDir).Generate(
                                workspace, tender, fieldValues, payload);
                        // Documents are signed in place, and the certificate is then checked again
                        // and tested for signing eligibility on this block before the package is
                        // built.
                        tg.WatermarkAndSign(documents, tgSelection);
                        ca.Revalidate(certificate);
                        ca.VerifySignatureEligibility(tender.BlockId, certificate);
                        // The package builder gets the TG client as well as the signed documents,
                        // which is why the using block stays open until the result is returned.
                        SelsarixPackageResult package = new SelsarixPackageBuilder().Build(workspace,
                            tender, documents, fieldValues, selectedPeople, companyName, orgCode, certificate, tg);
                        // The audit file is written only after the package exists, because it
                        // records the package paths and MD5.
                        string auditPath = WriteAudit(workspace.Artifacts, taskId, generationId,
                            tender, quote, selectedPeople, package);

                        SelsarixLogger.Info("临平生成完成。task_id=" + taskId + ", formal=" +
                            Path.GetFileName(package.FormalPath) + ", md5=" + package.FormalMd5 +
                            ", temporary_cleaned=true");
                        return new SelsarixGenerationResult
                        {
                            ProjectName = download.Project.ProjectName,
                            ProjectNumber = projectNumber,
                            SectionId = download.Project.SectionId,
                            TenderPath = tender.TenderPath,
                            EditablePath = package.EditablePath,
                            RescuePath = package.RescuePath,
                            FormalPath = package.FormalPath,
                            ValidationReportPath = auditPath,
                            FormalMd5 = package.FormalMd5,
                            Quote = quote.Amount,
                            QuoteReused = quote.Reused,
                            Participated = download.ParticipationChanged,
                            AdvancedToClarification = download.AdvancedToClarification,
                            ContactName = contactName,
                            ContactPhone = contactPhone
                        };
                    }
                }
                catch
                {
                    // 任何运行中止都必须保留事务目录。
                    workspace.PreserveTemporaryForFailure();
                    // A bare throw rethrows the original exception with its stack.
                    throw;
                }
            }
        }

        /// <summary>
        /// Copies the downloaded tender into the artifacts directory and returns the copy's path
        /// only once size and SHA-256 match the source.
        /// </summary>
        internal static string PersistTenderArtifact(string sourcePath, string artifactsDirectory)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(sourcePath) || !File.Exists(sourcePath))
                {
                    throw new FileNotFoundException("Downloaded Selsarix tender file does not exist.", sourcePath);
                }
                if (string.IsNullOrWhiteSpace(artifactsDirectory))
                {
                    throw new ArgumentException("Artifacts directory is required.", "artifactsDirectory");
                }
                Directory.CreateDirectory(artifactsDirectory);
                string fileName = Path.GetFileName(sourcePath);
                // Fallback name used only if the source path yields no file name.
                if (string.IsNullOrWhiteSpace(fileName)) fileName = "selsarix-tender.zbwj";
                string destination = Path.Combine(artifactsDirectory, SelsarixValues.SafeFileName(fileName));
                // Overwrite is allowed, so a rerun replaces an earlier copy of the same name.
                File.Copy(sourcePath, destination, true);
                FileInfo source = new FileInfo(sourcePath);
                FileInfo copy = new FileInfo(destination);
                // Size and hash are both compared; a copy of equal length but different content
                // still fails.
                string sourceHash = SelsarixValues.HashFile(sourcePath, SHA256.Create());
                string copyHash = SelsarixValues.HashFile(destination, SHA256.Create());
                if (source.Length != copy.Length || !string.Equals(sourceHash, copyHash, StringComparison.OrdinalIgnoreCase))
                {
                    throw new IOException("Copied Selsarix tender artifact failed size or hash verification.");
                }
                return destination;
            }
            catch (SelsarixException)
            {
                // A SelsarixException is passed on unchanged, while every other error, including
                // the not-found and argument checks above, is wrapped with code
                // LP_TENDER_ARTIFACT_COPY_FAILED.
                throw;
            }
            catch (Exception ex)
            {
                throw new SelsarixException("artifact", "LP_TENDER_ARTIFACT_COPY_FAILED",
                    "临平发包文件无法固化到任务产物目录。", ex);
            }
        }

        /// <summary>
        /// The platform client is disposed as soon as the download returns or fails.
        /// </summary>
        private SelsarixTenderDownload PrepareTender(string pin, string companyName,
            string orgCode, string projectNumber, string downloads)
        {
            try
            {
                using (SelsarixPlatformClient platform = new SelsarixPlatformClient(_baseDir, pin))
                {
                    platform.Login(companyName, orgCode);
                    return platform.DownloadTender(projectNumber, downloads);
                }
            }
            catch (SelsarixException ex)
            {
                // Keeps the inner code and message but relabels the stage as tender_preparation;
                // other exception types pass through unwrapped.
                throw new SelsarixException("tender_preparation", ex.Code, ex.Message, ex);
            }
        }

        /// <summary>
        /// Chooses the quote through SelsarixQuoteCalculator and pins the first result to
        /// quote-selection.json, so reruns get the saved amount handed back as the previous amount.
        /// </summary>
        private SelsarixQuoteResult SelectQuote(IDictionary<string, object> projectInfo,
            SelsarixTenderModel tender, string artifacts)
        {
            string quoteFile = Path.Combine(artifacts, "quote-selection.json");
            decimal persisted;
            decimal? previous = null;
            // The contract hash ties saved state to the tender budget and the quote inputs; any
            // change to them makes it differ from the saved one.
            string contract = QuoteContract(projectInfo, tender.Budget);
            // Saved state with a different contract is refused with LP_QUOTE_STATE_CONFLICT rather
            // than being recomputed; unreadable JSON raises LP_QUOTE_STATE_INVALID.
            if (File.Exists(quoteFile))
            {
                try
                {
                    IDictionary<string, object> saved = _serializer.DeserializeObject(
                        File.ReadAllText(quoteFile, Encoding.UTF8)) as IDictionary<string, object>;
                    if (!string.Equals(SelsarixValues.String(saved, "contract"), contract, StringComparison.Ordinal))
                    {
                        throw new SelsarixException("quote", "LP_QUOTE_STATE_CONFLICT",
                            "已保存的临平报价输入与本次任务不一致，拒绝重新随机或复用旧价格。");
                    }
                    // An amount that does not parse with invariant culture leaves previous as
                    // null.
                    if (decimal.TryParse(SelsarixValues.String(saved, "amount"), NumberStyles.Number,
                        CultureInfo.InvariantCulture, out persisted)) previous = persisted;
                }
                catch (SelsarixException) { throw; }
                catch (Exception ex)
                {
                    throw new SelsarixException("quote", "LP_QUOTE_STATE_INVALID",
                        "已保存的临平报价状态无法读取。", ex);
                }
            }
            SelsarixQuoteResult result = SelsarixQuoteCalculator.Calculate(projectInfo, tender.Budget, previous, null);
            // State is written only when the file is absent, so the first run's quote and inputs
            // are never overwritten.
            if (!File.Exists(quoteFile))
            {
                WriteJsonAtomic(quoteFile, new Dictionary<string, object>
                {
                    {"source_type", "LPXEJY"},
                    {"amount", result.Amount.ToString(CultureInfo.InvariantCulture)},
                    {"base_amount", result.BaseAmount.ToString(CultureInfo.InvariantCulture)},
                    {"mode", result.Mode},
                    {"minimum", result.MinimumIntegerAmount},
                    {"maximum", result.MaximumIntegerAmount},
                    {"source", result.Source},
                    {"contract", contract},
                    {"inputs", new Dictionary<string, object>(projectInfo, StringComparer.OrdinalIgnoreCase)}
                });
            }
            return result;
        }

        /// <summary>
        /// Builds a lowercase hex SHA-256 of the budget and eight named quote inputs. For example,
        /// a budget of 500000 and a quote_method of X give material beginning
        /// 500000|quote_method=X|quote_base_amount=, with one entry for each key in order.
        /// </summary>
        private static string QuoteContract(IDictionary<string, object> values, decimal tenderBudget)
        {
            string[] keys = {
                "quote_method", "quote_base_amount", "fixed_quote_amount",
                "fixed_discount_rate", "maximum_discount_rate_min", "maximum_discount_rate_max",
                "risk_discount_rate_min", "risk_discount_rate_max"};
            // Values are trimmed, so surrounding spaces do not change the hash; the decimal keeps
            // its scale, so 500000 and 500000.00 hash differently.
            string material = tenderBudget.ToString(CultureInfo.InvariantCulture) + "|" +
                string.Join("|", keys.Select(key => key + "=" + SelsarixValues.String(values, key).Trim()));
            using (SHA256 sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(material)))
                    .Replace("-", "").ToLowerInvariant();
        }

        /// <summary>
        /// Looks up only the roles whose field names appear in the tender, and matches platform
        /// candidates against payload people by name and ID.
        /// </summary>
        private SelsarixPersonnelSelection SelectPersonnel(SelsarixTenderModel tender,
            IDictionary<string, object> personnel, string company, string orgCode, string artifacts)
        {
            bool needsManager = tender.HasFieldName("项目负责人");
            bool needsWorker = tender.HasFieldName("项目施工员");
            bool needsSafety = tender.HasFieldName("项目安全员");
            SelsarixPersonnelSelection selected = new SelsarixPersonnelSelection();
            string personFile = Path.Combine(artifacts, "personnel-selection.json");
            IDictionary<string, object> saved = null;
            // The saved selection is read once; each role's part is then checked in Persisted
            // instead of choosing again.
            if (File.Exists(personFile))
            {
                try { saved = _serializer.DeserializeObject(File.ReadAllText(personFile, Encoding.UTF8)) as IDictionary<string, object>; }
                catch (Exception ex) { throw new SelsarixException("personnel", "LP_PERSONNEL_STATE_INVALID",
                    "已保存的临平人员选择状态无法读取。", ex); }
            }
            using (SelsarixPersonnelClient client = new SelsarixPersonnelClient())
            {
                // The manager list is fetched only when the tender has the project-manager field;
                // unused roles stay null and are left out of the state file.
                if (needsManager)
                {
                    selected.ManagerCandidates = client.Managers(company, orgCode, tender.BlockId);
                    selected.Manager = SelectManager(selected.ManagerCandidates,
                        MqttPeople(personnel, "project_manager", "project_manager"),
                        SelsarixValues.Dictionary(saved, "project_manager"));
                }
                if (needsWorker || needsSafety)
                {
                    IList<SelsarixPerson> candidates = client.Staff(company, orgCode, tender.BlockId);
                    selected.StaffCandidates = candidates;
                    // Staff come from one list, split by the type codes shown, and each role must
                    // match exactly one person.
                    if (needsWorker) selected.Worker = SelectExact(
                        candidates.Where(item => item.TypeCode == "10"),
                        MqttPeople(personnel, "construction_workers", "construction_worker"),
                        SelsarixValues.Dictionary(saved, "construction_worker"), "施工员");
                    if (needsSafety) selected.Safety = SelectExact(
                        candidates.Where(item => item.TypeCode == "8"),
                        MqttPeople(personnel, "safety_officers", "safety_officer"),
                        SelsarixValues.Dictionary(saved, "safety_officer"), "安全员");
                }
            }
            // As with the quote, the first run's selection is written once and never replaced.
            if (!File.Exists(personFile)) WriteJsonAtomic(personFile, selected.ToDictionary());
            return selected;
        }

        /// <summary>
        /// With no saved manager, picks uniformly at random among selectable candidates that match
        /// a payload person; an empty intersection throws LP_MANAGER_INTERSECTION_EMPTY.
        /// </summary>
        private static SelsarixPerson SelectManager(IList<SelsarixPerson> api,
            IList<IDictionary<string, object>> mqtt, IDictionary<string, object> saved)
        {
            // Non-selectable candidates are dropped before matching, so a saved manager who became
            // non-selectable fails in Persisted.
            IList<SelsarixPerson> matches = Match(api.Where(item => item.Selectable), mqtt).ToList();
            if (saved != null) return Persisted(matches, saved, "项目负责人");
            if (matches.Count == 0)
                throw new SelsarixException("personnel", "LP_MANAGER_INTERSECTION_EMPTY",
                    "临平项目负责人候选与平台可选人员没有交集。");
            // SecureIndex is reached only with a count of at least one, since zero has thrown
            // above.
            return matches[SecureIndex(matches.Count)];
        }

        /// <summary>
        /// Unlike the manager, these roles allow no choice: zero or several matches throw
        /// LP_STAFF_MATCH_NOT_UNIQUE with the count.
        /// </summary>
        private static SelsarixPerson SelectExact(IEnumerable<SelsarixPerson> api,
            IList<IDictionary<string, object>> mqtt, IDictionary<string, object> saved, string role)
        {
            IList<SelsarixPerson> matches = Match(api, mqtt).ToList();
            if (saved != null) return Persisted(matches, saved, role);
            if (matches.Count != 1)
                throw new SelsarixException("personnel", "LP_STAFF_MATCH_NOT_UNIQUE",
                    "临平" + role + "必须由 MQTT 姓名、身份证与人员接口唯一匹配，实际为 " +
                        matches.Count + " 人。");
            return matches[0];
        }

        /// <summary>
        /// Keeps API people whose name|ID key appears among the payload keys, comparing
        /// case-insensitively.
        /// </summary>
        private static IEnumerable<SelsarixPerson> Match(IEnumerable<SelsarixPerson> api,
            IEnumerable<IDictionary<string, object>> mqtt)
        {
            // Keys of length one or less are dropped, so an entry with both name and ID empty
            // (just "|") matches nobody.
            HashSet<string> keys = new HashSet<string>(mqtt.Select(PersonKey)
                .Where(value => value.Length > 1), StringComparer.OrdinalIgnoreCase);
            // Grouping by key then calling Single throws if two API people share one name|ID key.
            return api.Where(item => keys.Contains(item.Name + "|" + item.IdNumber))
                .GroupBy(item => item.Name + "|" + item.IdNumber, StringComparer.OrdinalIgnoreCase)
                .Select(group => group.Single());
        }

        /// <summary>
        /// A saved person is accepted only if exactly one current match has the same name|ID key;
        /// otherwise LP_PERSISTED_PERSON_INVALID.
        /// </summary>
        private static SelsarixPerson Persisted(IList<SelsarixPerson> matches,
            IDictionary<string, object> saved, string role)
        {
            // ID comes from id_number, else id_card_no, upper-cased to line up with the
            // case-insensitive match.
            string key = SelsarixValues.String(saved, "name") + "|" +
                SelsarixValues.First(SelsarixValues.String(saved, "id_number"), SelsarixValues.String(saved, "id_card_no")).ToUpperInvariant();
            List<SelsarixPerson> exact = matches.Where(item => (item.Name + "|" + item.IdNumber)
                .Equals(key, StringComparison.OrdinalIgnoreCase)).ToList();
            if (exact.Count != 1) throw new SelsarixException("personnel", "LP_PERSISTED_PERSON_INVALID",
                "已保存的临平" + role + "不再是平台唯一可用人员。");
            return exact[0];
        }

        /// <summary>
        /// Reads payload people from the plural array, then the singular key as an array, then the
        /// singular key as one dictionary, stopping at the first that yields entries.
        /// </summary>
        private static IList<IDictionary<string, object>> MqttPeople(IDictionary<string, object> personnel,
            string plural, string singular)
        {
            IList<IDictionary<string, object>> values = SelsarixValues.Array(personnel, plural)
                .Select(SelsarixValues.AsDictionary).Where(item => item != null).ToList();
            if (values.Count == 0)
                values = SelsarixValues.Array(personnel, singular).Select(SelsarixValues.AsDictionary)
                    .Where(item => item != null).ToList();
            if (values.Count == 0)
            {
                IDictionary<string, object> one = SelsarixValues.Dictionary(personnel, singular);
                if (one != null) values.Add(one);
            }
            return values;
        }

        /// <summary>
        /// Builds the code-to-value map used to fill documents: built-in values first, then every
        /// tender field, with response_fields overrides checked against tender rules.
        /// </summary>
        internal static IDictionary<string, string> ResolveValues(SelsarixTenderModel tender,
            IDictionary<string, object> projectInfo, string company, string orgCode,
            SelsarixQuoteResult quote, SelsarixPersonnelSelection selected)
        {
            IDictionary<string, object> responses = SelsarixValues.Dictionary(projectInfo, "response_fields");
            string duration = Duration(tender.Duration);
            // Amount text uses up to two decimals (12345.678 gives 12345.68; 12345.00 gives
            // 12345), while the uppercase form rounds away from zero to a whole number (12345.5
            // gives 12346); dates come from the local date at call time.
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.Ordinal)
            {
                {"tbrmc", company}, {"tbdwmc", company}, {"company_name", company},
                {"zzjgdm", orgCode}, {"unified_social_credit_code", orgCode},
                {"zbrmc", tender.OwnerName}, {"zbbh", tender.SectionNumber}, {"tbbh", tender.SectionNumber},
                {"gcmc", tender.ProjectName},
                {"xx", quote.Amount.ToString("0.##", CultureInfo.InvariantCulture)},
                {"dx", UpperAmount((long)decimal.Round(quote.Amount, 0, MidpointRounding.AwayFromZero))},
                {"gq", duration}, {"gzr", duration}, {"zlmb", tender.Quality},
                {"year", DateTime.Today.Year.ToString()}, {"month", DateTime.Today.Month.ToString()},
                {"day", DateTime.Today.Day.ToString()}
            };
            // Manager, worker and safety codes are filled only for roles that were selected.
            if (selected.Manager != null)
            {
                values["xmjl"] = selected.Manager.Name; values["xmfzr"] = selected.Manager.Name; values["fzrmc"] = selected.Manager.Name;
                values["sfzh"] = selected.Manager.IdNumber; values["id"] = selected.Manager.IdNumber;
                values["fzrsfzh"] = selected.Manager.IdNumber; values["xmjlsjh"] = selected.Manager.Phone;
                values["fzrsjh"] = selected.Manager.Phone; values["qyryid"] = selected.Manager.ApiId;
            }
            if (selected.Worker != null) { values["sgy"] = selected.Worker.Name; values["sgysfz"] = selected.Worker.IdNumber; }
            if (selected.Safety != null) { values["aqy"] = selected.Safety.Name; values["aqysfz"] = selected.Safety.IdNumber; }
            // Each tender field's value is chosen by priority: code tb takes the amount, the
            // duration type takes the tender duration, the quality type takes tender quality,
            // known codes take the built map, and anything else keeps the tender's own value.
            foreach (SelsarixTenderField field in tender.Fields)
            {
                string final = field.Value;
                if (field.Code == "tb") final = values["xx"];
                else if (field.Type == "gqyq") final = duration;
                else if (field.Type == "zlyq") final = tender.Quality;
                else if (values.ContainsKey(field.Code)) final = values[field.Code];
                object rawResponse;
                // A response for the field's code may replace the value, but only after passing
                // the checks below.
                if (SelsarixValues.TryGet(responses, field.Code, out rawResponse))
                {
                    string response = Convert.ToString(rawResponse, CultureInfo.InvariantCulture) ?? "";
                    // Duration responses are normalised first, so 90 with a trailing unit word
                    // still equals a tender duration of 90.
                    if (field.Type == "gqyq")
                    {
                        response = Duration(response);
                        if (response != duration)
                            throw new SelsarixException("fields", "LP_DURATION_MISMATCH", "临平工期必须与发包文件一致。");
                    }
                    // Fields whose Editable flag is not 1 accept a response only when it equals
                    // the value already resolved.
                    if (field.Editable != "1" && response != final)
                        throw new SelsarixException("fields", "LP_READONLY_FIELD_OVERRIDE",
                            "临平只读字段不能由 MQTT 覆盖：" + field.Name + "。");
                    // Quality must match the tender text exactly, with no normalisation.
                    if (field.Type == "zlyq" && response != tender.Quality)
                        throw new SelsarixException("fields", "LP_QUALITY_MISMATCH", "临平质量要求必须原文复制发包文件。");
                    final = response;
                }
                // Writing back under the field code lets a tender field override a built-in value
                // that has the same code.
                values[field.Code] = final;
            }
            return values;
        }

        /// <summary>
        /// Writes the audit JSON beside the other artifacts and returns its path for
        /// ValidationReportPath.
        /// </summary>
        private string WriteAudit(string directory, string task, string generation,
            SelsarixTenderModel tender, SelsarixQuoteResult quote, SelsarixPersonnelSelection people,
            SelsarixPackageResult package)
        {
            string path = Path.Combine(directory, "selsarix-generation-audit.json");
            WriteJsonAtomic(path, new Dictionary<string, object>
            {
                {"source_type", "LPXEJY"}, {"task_id", task}, {"generation_id", generation},
                {"project_name", tender.ProjectName}, {"section_number", tender.SectionNumber},
                {"block_id", tender.BlockId}, {"actual_fields", tender.Fields.Select(item => item.Name).ToArray()},
                {"quote", quote.Amount}, {"quote_source", quote.Source},
                {"personnel", people.ToDictionary()}, {"editable", package.EditablePath},
                {"rescue", package.RescuePath}, {"formal", package.FormalPath}, {"formal_md5", package.FormalMd5}
            });
            return path;
        }

        /// <summary>
        /// Writes to a uniquely named temp file, then replaces or moves it into place, so a reader
        /// sees only a whole file; the finally block deletes any leftover temp.
        /// </summary>
        private void WriteJsonAtomic(string path, object value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string temp = path + ".tmp." + Guid.NewGuid().ToString("N");
            try
            {
                // Output is UTF-8 without a byte-order mark, with a trailing newline.
                File.WriteAllText(temp, _serializer.Serialize(value) + Environment.NewLine, new UTF8Encoding(false));
                if (File.Exists(path)) File.Replace(temp, path, null); else File.Move(temp, path);
            }
            finally { try { if (File.Exists(temp)) File.Delete(temp); } catch { } }
        }

        /// <summary>
        /// Returns a uniform index in [0, count) from a cryptographic generator by rejection
        /// sampling.
        /// </summary>
        private static int SecureIndex(int count)
        {
            byte[] bytes = new byte[4];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                // Values at or above the largest multiple of count are redrawn. For count 10,
                // 4294967295 % 10 is 5, so the limit is 4294967290 and the six values above it are
                // rejected, leaving each residue 429496729 values.
                uint limit = uint.MaxValue - (uint.MaxValue % (uint)count);
                uint value;
                do { random.GetBytes(bytes); value = BitConverter.ToUInt32(bytes, 0); }
                while (value >= limit);
                return (int)(value % (uint)count);
            }
        }

        /// <summary>
        /// Forms the name|ID key for a payload person; ID falls back through id_number, id_card_no
        /// and id_card and is upper-cased.
        /// </summary>
        private static string PersonKey(IDictionary<string, object> item)
        {
            return SelsarixValues.String(item, "name") + "|" +
                SelsarixValues.First(SelsarixValues.String(item, "id_number"), SelsarixValues.String(item, "id_card_no"),
                    SelsarixValues.String(item, "id_card")).ToUpperInvariant();
        }

        /// <summary>
        /// Project number is taken from transaction_code, then project_code, then
        /// project_info.source_project_id.
        /// </summary>
        private static string ProjectNumber(IDictionary<string, object> payload)
        {
            IDictionary<string, object> project = SelsarixValues.Dictionary(SelsarixValues.Dictionary(payload, "bid_data"), "project_info");
            return SelsarixValues.First(SelsarixValues.String(payload, "transaction_code"),
                SelsarixValues.String(payload, "project_code"), SelsarixValues.String(project, "source_project_id"));
        }

        /// <summary>
        /// Strips one trailing unit word from the listed pattern and trims: "365 日历天" gives "365",
        /// and "12个月" gives "12".
        /// </summary>
        private static string Duration(string value) { return Regex.Replace((value ?? "").Trim(), "\\s*(?:日历天|天|日|个月|月)$", "").Trim(); }
        /// <summary>将最终整数报价转换为中文大写。</summary>
        internal static string UpperAmount(long value)
        {
            // Values from 0 up to 16 digits are accepted, which fits four groups of four digits;
            // negative or larger values throw.
            if (value < 0L || value >= 10000000000000000L)
                throw new SelsarixException("quote", "LP_QUOTE_UPPERCASE_RANGE_INVALID", "临平报价超出大写金额支持范围。");
            if (value == 0L) return "零";
            string[] digits = { "零", "壹", "贰", "叁", "肆", "伍", "陆", "柒", "捌", "玖" };
            string[] units = { "", "拾", "佰", "仟" };
            string[] groups = { "", "万", "亿", "万亿" };
            List<int> chunks = new List<int>();
            // Splits into four-digit chunks, lowest first: 10005 gives [5, 1].
            for (long remaining = value; remaining > 0; remaining /= 10000)
                chunks.Add((int)(remaining % 10000));
            StringBuilder result = new StringBuilder();
            bool pendingZero = false;
            // Walks chunks from the highest. Tracing 10005: chunk 1 writes 壹 plus 万; chunk 5 is
            // below 1000 with text already written, so 零 comes first, giving 壹万零伍.
            for (int group = chunks.Count - 1; group >= 0; group--)
            {
                int chunk = chunks[group];
                // An all-zero chunk adds nothing but marks a zero, which is written only if a
                // later non-zero chunk follows; 100000000 ends as 壹亿 with no trailing zero.
                if (chunk == 0)
                {
                    if (result.Length > 0) pendingZero = true;
                    continue;
                }
                // One zero joins chunks when a zero chunk was skipped or the current chunk has
                // fewer than four digits.
                if (result.Length > 0 && (pendingZero || chunk < 1000)) result.Append(digits[0]);
                bool omittedZero = false;
                bool emitted = false;
                for (int position = 3; position >= 0; position--)
                {
                    // Digits inside a chunk go from thousands down; a zero after a written digit
                    // sets a flag that adds one 零 before the next non-zero digit, so 1010 gives
                    // 壹仟零壹拾.
                    int digit = (int)(chunk / Math.Pow(10, position)) % 10;
                    if (digit == 0)
                    {
                        if (emitted) omittedZero = true;
                        continue;
                    }
                    if (omittedZero && result.Length > 0) result.Append(digits[0]);
                    result.Append(digits[digit]).Append(units[position]);
                    omittedZero = false;
                    emitted = true;
                }
                // The group unit comes after each non-zero chunk; zero chunks never reach this
                // line.
                result.Append(groups[group]);
                pendingZero = false;
            }
            return result.ToString();
        }
    }

    /// <summary>
    /// Holds the roles chosen by SelectPersonnel along with the candidate lists fetched for them.
    /// </summary>
    internal sealed class SelsarixPersonnelSelection
    {
        /// <summary>
        /// Lists start empty, so a role the tender does not need leaves an empty list, not null.
        /// </summary>
        internal IList<SelsarixPerson> ManagerCandidates = new List<SelsarixPerson>();
        internal IList<SelsarixPerson> StaffCandidates = new List<SelsarixPerson>();
        internal SelsarixPerson Manager, Worker, Safety;
        /// <summary>
        /// Produces the shape that SelectPersonnel saves to personnel-selection.json and reads back
        /// by the same role keys; roles left null are omitted.
        /// </summary>
        internal IDictionary<string, object> ToDictionary()
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            if (Manager != null) result["project_manager"] = Person(Manager);
            if (Worker != null) result["construction_worker"] = Person(Worker);
            if (Safety != null) result["safety_officer"] = Person(Safety);
            return result;
        }
        /// <summary>
        /// The name and id_number keys are the ones Persisted reads when it checks a saved person.
        /// </summary>
        private static IDictionary<string, object> Person(SelsarixPerson value)
        {
            return new Dictionary<string, object>
            {
                {"name", value.Name}, {"id_number", value.IdNumber}, {"phone", value.Phone},
                {"api_id", value.ApiId}, {"type_code", value.TypeCode}
            };
        }
    }

    /// <summary>
    /// Carries certificate data that Generate passes from SelsarixCaClient through PIN checking,
    /// revalidation, eligibility checking and package building.
    /// </summary>
    internal sealed class SelsarixCaCertificate
    {
        internal string OptionId, Serial, ExchangeSerial, Company, OrgCode, ValidTo, SignCertificate, ExchangeCertificate;
        /// <summary>
        /// CaType starts as "B" unless the code that fills the certificate sets it.
        /// </summary>
        internal string CaType = "B";
    }
}
