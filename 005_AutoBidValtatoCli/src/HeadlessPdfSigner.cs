/*
 * Stamps company and legal seals onto a PDF through registered 32-bit COM signing components, then
 * checks the result before publishing it. Sign copies the source to a pending file, verifies the
 * PIN and reads the certificate's seals. It signs keyword-matched positions first and then
 * batch-stamps the remaining eligible pages at jittered positions. Finally it re-reads the
 * signature records and requires every new record to match the plan. When both seal types have
 * keyword matches, a throwaway probe copy is signed first to measure overlap and shift the legal
 * seal left. Only a file that passes the audit replaces the target; a written but rejected file is
 * kept under a .failed name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using Microsoft.Win32;

namespace AutoBidValtatoCli
{
    internal static class HeadlessPdfSigner
    {
        /// <summary>
        /// Gap added past the legal seal's right edge when computing the keyword shift. For
        /// example, with legal Right 300 and company X 250, the shift is 300 - 250 + 12 = 62,
        /// applied as -62.
        /// </summary>
        private const int KeywordOverlapPadding = 12;
        /// <summary>
        /// Largest jitter, in either direction, applied to each configured batch coordinate.
        /// Random.Next(-18, 19) yields -18 through 18 inclusive.
        /// </summary>
        private const int BatchStampRandomOffset = 18;
        /// <summary>
        /// Margin added on every side of both batch stamp boxes in the overlap test, and the gap
        /// MoveLegalAway leaves between the two seals.
        /// </summary>
        private const int BatchStampOverlapPadding = 8;

        /// <summary>
        /// Returns targetPdf once the signed copy has passed the audit and been moved into place.
        /// It throws before touching any file when the certificate is null, the source is missing
        /// or the PIN is empty. Any later failure propagates after cleanup.
        /// </summary>
        public static string Sign(string sourcePdf, string targetPdf, ESignResult certificate, string pin, CliOptions options)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException("certificate");
            }
            if (!File.Exists(sourcePdf))
            {
                throw new FileNotFoundException("待盖章 PDF 不存在。", sourcePdf);
            }
            if (string.IsNullOrEmpty(pin))
            {
                throw new InvalidOperationException("CA PIN 为空。");
            }

            // The target's directory is created up front because both the pending file and any
            // .failed artifact are written there.
            string targetDirectory = Path.GetDirectoryName(Path.GetFullPath(targetPdf));
            Directory.CreateDirectory(targetDirectory);
            // Every SignPDF call writes back into this uniquely named copy, so an existing target
            // is untouched until the audit passes.
            string pendingPdf = targetPdf + ".pending-" + Guid.NewGuid().ToString("N") + ".pdf";
            File.Copy(sourcePdf, pendingPdf, true);

            object cert = null;
            object pdfPlugin = null;
            object inspector = null;
            // Becomes true after the first stamp. The catch block keeps the pending file as a
            // diagnostic artifact only in that case; a failure before any stamp just lets finally
            // delete the unmodified copy.
            bool pendingWasWritten = false;
            try
            {
                Type certType = ComProgId.GetType("TGCertMgrPlugin");
                Type pdfType = ComProgId.GetType("TGPDFPluginV5");
                Type inspectorType = ComProgId.GetType("TGPDFSignLibV5.TGPDFSign");
                if (certType == null) throw new InvalidOperationException("未注册 TGCertMgrPlugin 32位 COM 控件。");
                if (pdfType == null) throw new InvalidOperationException("未注册 TGPDFPluginV5 32位 COM 控件。");
                if (inspectorType == null) throw new InvalidOperationException("未注册 TGPDFSignLibV5.TGPDFSign 32位 COM 控件，无法执行关键字定位和签后校验。");

                cert = Activator.CreateInstance(certType);
                pdfPlugin = Activator.CreateInstance(pdfType);
                inspector = Activator.CreateInstance(inspectorType);
                // An optional read: on failure the result is "", which gives a baseline of zero
                // records and forces GetTotalPages onto its fallbacks. The baseline count lets the
                // audit skip records that existed before this run.
                string initialSignInfo = InvokeOptional(inspectorType, inspector, "GetPDFSignInfo", new object[] { pendingPdf, "", 0, 0, 0 });
                int initialSignCount = CountSignRecords(initialSignInfo);
                int totalPages = GetTotalPages(pendingPdf, initialSignInfo);

                // The version result is ignored. The PIN check must succeed before seals are
                // listed or anything is signed.
                InvokeOptional(certType, cert, "GetVersionInfo");
                CaPinVerifier.Verify(certType, cert, certificate, pin);
                Logger.Info("Headless PDF CA PIN verified: cert_suffix=" + Suffix(certificate.Serial) +
                    ", ukey_suffix=" + Suffix(certificate.UKeySerial));

                List<SealData> seals = ReadSeals(certType, cert, certificate);
                // Each seal is null when not requested. MatchKeywordRules uses that null to skip
                // rules, and BuildRemainingPages uses it to plan no batch pages. SelectSeal throws
                // when a requested seal cannot be found.
                SealData companySeal = options.CompanySeal ? SelectSeal(seals, 1, "企业章") : null;
                SealData legalSeal = options.LegalSeal ? SelectSeal(seals, 2, "法人章") : null;

                List<MatchedRule> matchedRules = MatchKeywordRules(inspectorType, inspector, pendingPdf, options, companySeal, legalSeal);
                HashSet<int> keywordCompanyPages = new HashSet<int>();
                HashSet<int> keywordLegalPages = new HashSet<int>();
                HashSet<int> allKeywordPages = new HashSet<int>();
                List<ExpectedPlacement> expected = new List<ExpectedPlacement>();

                // Runs before the overlap probe and before any real stamp, so two rules aiming at
                // the same spot abort the run with the PDF unchanged.
                EnsureNoDuplicateKeywordTargets(matchedRules);
                matchedRules = ResolveKeywordRulesWithAvoidance(
                    pdfType,
                    pdfPlugin,
                    inspectorType,
                    inspector,
                    pendingPdf,
                    certificate,
                    matchedRules,
                    totalPages);

                // Each matched rule is one keyword-mode call (signType 4). The plan records one
                // expected placement per hit of that rule's keyword.
                foreach (MatchedRule match in matchedRules)
                {
                    SignOne(pdfType, pdfPlugin, pendingPdf, certificate, match.Seal, 4, "1",
                        match.Rule.ShiftX, match.Rule.ShiftY, match.Rule.Keyword);
                    pendingWasWritten = true;
                    foreach (KeywordHit hit in match.Hits)
                    {
                        allKeywordPages.Add(hit.Page);
                        if (match.Rule.SealType == 1) keywordCompanyPages.Add(hit.Page);
                        if (match.Rule.SealType == 2) keywordLegalPages.Add(hit.Page);
                        expected.Add(new ExpectedPlacement
                        {
                            SealType = match.Rule.SealType,
                            Page = hit.Page,
                            Source = "keyword:" + match.Rule.Keyword
                        });
                    }
                }

                // Pages the batch seals must cover. The same list is later handed to the audit as
                // the pages that must carry every requested seal.
                List<int> eligiblePages = ExpandPageSpec(options.SealPages, totalPages);
                // Pages that already received a seal of the same type from a keyword are excluded.
                // For example, SealPages "1-5" with a company keyword hit on page 3 leaves company
                // batch pages 1, 2, 4 and 5. These are sent as "1-2,4-5" in multi-page mode.
                List<int> companyPages = BuildRemainingPages(eligiblePages, keywordCompanyPages, companySeal != null);
                List<int> legalPages = BuildRemainingPages(eligiblePages, keywordLegalPages, legalSeal != null);

                StampPosition companyPosition;
                StampPosition legalPosition;
                CreateRandomBatchPositions(companySeal, legalSeal, options, out companyPosition, out legalPosition);
                if (companyPages.Count > 0)
                {
                    string pageSpec = FormatPageSpec(companyPages);
                    // A single page uses mode 1 and several pages use mode 2. The page string
                    // comes from FormatPageSpec, which is only called here on a non-empty list.
                    SignOne(pdfType, pdfPlugin, pendingPdf, certificate, companySeal,
                        companyPages.Count == 1 ? 1 : 2, pageSpec, companyPosition.X, companyPosition.Y, "");
                    pendingWasWritten = true;
                    AddBatchExpectations(expected, 1, companyPages);
                }
                if (legalPages.Count > 0)
                {
                    string pageSpec = FormatPageSpec(legalPages);
                    SignOne(pdfType, pdfPlugin, pendingPdf, certificate, legalSeal,
                        legalPages.Count == 1 ? 1 : 2, pageSpec, legalPosition.X, legalPosition.Y, "");
                    pendingWasWritten = true;
                    AddBatchExpectations(expected, 2, legalPages);
                }

                // Rejects a plan that has no placement at all for a requested seal type, before
                // the audit reads the file.
                EnsureRequestedSealPresent(expected, options);
                Logger.Info("Hybrid signing plan complete: total_pages=" + totalPages.ToString() +
                    ", keyword_pages=" + FormatPages(allKeywordPages) +
                    ", company_batch_pages=" + FormatPageSpec(companyPages) +
                    ", legal_batch_pages=" + FormatPageSpec(legalPages) +
                    ", expected_placements=" + expected.Count.ToString());
                // The audit reads the pending file. Any mismatch throws here, so the target is
                // never replaced by an unverified file.
                VerifySignedPdf(inspectorType, inspector, pendingPdf, certificate, companySeal, legalSeal, initialSignCount, totalPages, expected, eligiblePages);

                // File.Move does not overwrite, so the old target is deleted first.
                if (File.Exists(targetPdf)) File.Delete(targetPdf);
                File.Move(pendingPdf, targetPdf);
                Logger.Info("Headless PDF signing complete: output=" + targetPdf +
                    ", cert_suffix=" + Suffix(certificate.Serial) +
                    ", keyword_pages=" + allKeywordPages.Count.ToString() +
                    ", company_batch_pages=" + companyPages.Count.ToString() +
                    ", legal_batch_pages=" + legalPages.Count.ToString() +
                    ", company=" + options.CompanySeal.ToString() +
                    ", legal=" + options.LegalSeal.ToString());
                return targetPdf;
            }
            catch
            {
                // Only a file that has received at least one stamp is renamed for diagnosis. A
                // failure while renaming is logged, and the original exception is still rethrown.
                if (pendingWasWritten && File.Exists(pendingPdf))
                {
                    try
                    {
                        // The name is the target's base name plus a millisecond timestamp and
                        // eight GUID characters, placed in the target directory, so repeated
                        // failures do not collide.
                        string failedPath = Path.Combine(targetDirectory, Path.GetFileNameWithoutExtension(targetPdf) +
                            ".failed-" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + "-" +
                            Guid.NewGuid().ToString("N").Substring(0, 8) + ".pdf");
                        File.Move(pendingPdf, failedPath);
                        Logger.Warn("Signed PDF validation failed; diagnostic artifact retained: " + failedPath);
                    }
                    catch (Exception moveException)
                    {
                        Logger.Warn("Failed to retain signed diagnostic PDF: " + moveException.Message);
                    }
                }
                throw;
            }
            finally
            {
                pin = null;
                // COM objects are released in reverse order of creation. The pending file is
                // removed if it still exists, for example when nothing was stamped or the
                // diagnostic rename failed.
                ReleaseCom(inspector);
                ReleaseCom(pdfPlugin);
                ReleaseCom(cert);
                try { if (File.Exists(pendingPdf)) File.Delete(pendingPdf); }
                catch { }
            }
        }

        /// <summary>
        /// Pairs each configured rule with the seal it stamps and the keyword's locations in the
        /// PDF. A rule of type 1 uses the company seal and any other type uses the legal seal.
        /// Rules whose seal was not requested are skipped. Rules whose keyword is not found are
        /// logged with matches=0 and dropped.
        /// </summary>
        private static List<MatchedRule> MatchKeywordRules(Type type, object plugin, string pdf, CliOptions options, SealData company, SealData legal)
        {
            List<MatchedRule> matches = new List<MatchedRule>();
            foreach (SealKeywordRule rule in options.SignRules)
            {
                SealData seal = rule.SealType == 1 ? company : legal;
                if (seal == null) continue;

                List<KeywordHit> hits = SearchKeyword(type, plugin, pdf, rule.Keyword);
                Logger.Info("Keyword search: seal_type=" + rule.SealType.ToString() +
                    ", keyword=" + Sanitize(rule.Keyword) +
                    ", matches=" + hits.Count.ToString() +
                    ", pages=" + FormatHitPages(hits));
                if (hits.Count > 0)
                {
                    matches.Add(new MatchedRule { Rule = rule, Seal = seal, Hits = hits });
                }
            }
            return matches;
        }

        /// <summary>
        /// Does nothing unless both seal types have keyword matches and no legal rule carries its
        /// own offset. Otherwise it signs every rule onto a disposable probe copy and reads back
        /// the resulting rectangles. It returns new rule objects where only legal rules gain the
        /// computed X shift, and leaves the input list unchanged. The probe file is deleted in
        /// finally whether or not this succeeds.
        /// </summary>
        private static List<MatchedRule> ResolveKeywordRulesWithAvoidance(
            Type signType,
            object signer,
            Type inspectType,
            object inspector,
            string pdf,
            ESignResult certificate,
            List<MatchedRule> matches,
            int totalPages)
        {
            bool hasCompany = false;
            bool hasLegal = false;
            bool legalHasUserOffset = false;
            foreach (MatchedRule match in matches)
            {
                if (match.Rule.SealType == 1) hasCompany = true;
                if (match.Rule.SealType == 2)
                {
                    hasLegal = true;
                    if (match.Rule.ShiftX != 0 || match.Rule.ShiftY != 0)
                    {
                        legalHasUserOffset = true;
                    }
                }
            }
            if (!hasCompany || !hasLegal || legalHasUserOffset)
            {
                return matches;
            }

            string probePdf = pdf + ".keyword-overlap-probe-" + Guid.NewGuid().ToString("N") + ".pdf";
            File.Copy(pdf, probePdf, true);
            try
            {
                string initialInfo = InvokeOptional(inspectType, inspector, "GetPDFSignInfo",
                    new object[] { probePdf, "", 0, 0, 0 });
                int initialCount = CountSignRecords(initialInfo);
                Logger.Info("Keyword overlap probe start: rules=" + matches.Count.ToString() +
                    ", existing_records=" + initialCount.ToString());
                foreach (MatchedRule match in matches)
                {
                    SignOne(signType, signer, probePdf, certificate, match.Seal, 4, "1",
                        match.Rule.ShiftX, match.Rule.ShiftY, match.Rule.Keyword);
                }

                // A required call here, unlike the initial read, because the probe's rectangles
                // are the only input to the shift.
                string probeInfo = InvokeRequired(inspectType, inspector, "GetPDFSignInfo",
                    new object[] { probePdf, "", 0, 0, 0 });
                List<ExpectedPlacement> expected = BuildKeywordExpectations(matches);
                List<ActualPlacement> actual = ParseActualPlacements(probeInfo, initialCount);
                // A record count that differs from the number of keyword hits means the probe
                // cannot be trusted, and the whole signing run fails.
                if (actual.Count != expected.Count)
                {
                    throw new InvalidDataException("关键字重叠探针记录数异常：expected=" +
                        expected.Count.ToString() + ", actual=" + actual.Count.ToString());
                }
                // No seal data is passed, so records without a usable type fall back to name
                // heuristics and the index-aligned plan.
                ApplyPlannedTypeFallback(actual, expected, null, null, "overlap-probe");
                ValidatePlacementBasics(actual, certificate, totalPages, "overlap-probe");

                // Zero means no company and legal rectangles overlapped on any page. Otherwise the
                // value is negative and is added to every legal rule's ShiftX.
                int lawyerShiftX = CalculateUnifiedLegalShiftX(actual);
                if (lawyerShiftX == 0)
                {
                    Logger.Info("Keyword overlap probe complete: no adjustment required.");
                    return matches;
                }

                List<MatchedRule> adjusted = new List<MatchedRule>();
                foreach (MatchedRule match in matches)
                {
                    adjusted.Add(new MatchedRule
                    {
                        Rule = new SealKeywordRule
                        {
                            SealType = match.Rule.SealType,
                            Keyword = match.Rule.Keyword,
                            ShiftX = match.Rule.ShiftX + (match.Rule.SealType == 2 ? lawyerShiftX : 0),
                            ShiftY = match.Rule.ShiftY
                        },
                        Seal = match.Seal,
                        Hits = match.Hits
                    });
                }
                Logger.Info("Keyword overlap avoidance applied: legal_shift_x=" + lawyerShiftX.ToString() +
                    ", padding=" + KeywordOverlapPadding.ToString());
                return adjusted;
            }
            finally
            {
                try { if (File.Exists(probePdf)) File.Delete(probePdf); }
                catch { }
            }
        }

        private static List<ExpectedPlacement> BuildKeywordExpectations(IList<MatchedRule> matches)
        {
            List<ExpectedPlacement> expected = new List<ExpectedPlacement>();
            foreach (MatchedRule match in matches)
            {
                foreach (KeywordHit hit in match.Hits)
                {
                    expected.Add(new ExpectedPlacement
                    {
                        SealType = match.Rule.SealType,
                        Page = hit.Page,
                        Source = "keyword:" + match.Rule.Keyword
                    });
                }
            }
            return expected;
        }

        /// <summary>
        /// For each company/legal pair on the same page whose rectangles overlap, it computes how
        /// far the legal seal must move left so its right edge sits KeywordOverlapPadding left of
        /// the company's X. It keeps the largest distance and returns its negated ceiling. For
        /// example, company X 200 and legal X 180 with width 100 give 280 - 200 + 12 = 92, so the
        /// result is -92. With no overlap, or no positive requirement, it returns 0.
        /// </summary>
        private static int CalculateUnifiedLegalShiftX(IList<ActualPlacement> placements)
        {
            double requiredLeft = 0;
            for (int i = 0; i < placements.Count; i++)
            {
                ActualPlacement company = placements[i];
                if (company.SealType != 1) continue;
                for (int j = 0; j < placements.Count; j++)
                {
                    ActualPlacement lawyer = placements[j];
                    if (lawyer.SealType != 2 || lawyer.Page != company.Page) continue;
                    if (!RectanglesOverlap(company, lawyer)) continue;
                    double requiredPairLeft = lawyer.Right - company.X + KeywordOverlapPadding;
                    if (requiredPairLeft > requiredLeft) requiredLeft = requiredPairLeft;
                    Logger.Info("Keyword overlap probe pair: page=" + company.Page.ToString() +
                        ", company=" + FormatRectangle(company) +
                        ", legal=" + FormatRectangle(lawyer) +
                        ", required_left_shift=" + Math.Max(0, requiredPairLeft).ToString(
                            "0.##", CultureInfo.InvariantCulture));
                }
            }
            if (requiredLeft <= 0) return 0;
            return -(int)Math.Ceiling(requiredLeft);
        }

        /// <summary>
        /// Parses the component's result as '|'-separated records of "page,x,y" with extra fields
        /// ignored. For example, "2,100.5,300|3,90,120" yields two hits. An empty result means no
        /// hits. Any malformed record, or a page of zero or below, throws instead of being skipped.
        /// </summary>
        private static List<KeywordHit> SearchKeyword(Type type, object plugin, string pdf, string keyword)
        {
            string result = InvokeRequired(type, plugin, "SearchKeyword", pdf, "", keyword, 0);
            List<KeywordHit> hits = new List<KeywordHit>();
            if (string.IsNullOrWhiteSpace(result)) return hits;
            string[] records = result.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string record in records)
            {
                string[] parts = record.Split(',');
                int page;
                double x;
                double y;
                if (parts.Length < 3 ||
                    !int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out page) ||
                    !TryParseDouble(parts[1], out x) ||
                    !TryParseDouble(parts[2], out y) ||
                    page <= 0)
                {
                    throw new InvalidDataException("SearchKeyword 返回了无法解析的位置：" + Sanitize(record));
                }
                hits.Add(new KeywordHit { Page = page, X = x, Y = y });
            }
            return hits;
        }

        /// <summary>
        /// The key is seal type, page and coordinates rounded to two decimals, for example
        /// "1:3:120.5:400". Because type is part of the key, a company and a legal seal may share a
        /// spot; that overlap is handled by the probe instead.
        /// </summary>
        private static void EnsureNoDuplicateKeywordTargets(IList<MatchedRule> matches)
        {
            HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
            foreach (MatchedRule match in matches)
            {
                foreach (KeywordHit hit in match.Hits)
                {
                    string key = match.Rule.SealType.ToString() + ":" + hit.Page.ToString() + ":" +
                        Math.Round(hit.X, 2).ToString(CultureInfo.InvariantCulture) + ":" +
                        Math.Round(hit.Y, 2).ToString(CultureInfo.InvariantCulture);
                    if (!seen.Add(key))
                    {
                        throw new InvalidOperationException("多个关键字规则命中了同一印章位置，已停止以防重复盖章：" + key);
                    }
                }
            }
        }

        /// <summary>
        /// Adds one expected record per batch page, matching one record per page for single-page
        /// and multi-page calls.
        /// </summary>
        private static void AddBatchExpectations(List<ExpectedPlacement> expected, int sealType, IList<int> pages)
        {
            foreach (int page in pages)
            {
                expected.Add(new ExpectedPlacement { SealType = sealType, Page = page, Source = "batch" });
            }
        }

        /// <summary>
        /// Preserves the order of eligiblePages, which ExpandPageSpec returns sorted. When the seal
        /// was not requested, the result is empty and no batch call is made.
        /// </summary>
        private static List<int> BuildRemainingPages(IList<int> eligiblePages, HashSet<int> keywordPages, bool requested)
        {
            List<int> pages = new List<int>();
            if (!requested || eligiblePages == null) return pages;
            foreach (int page in eligiblePages)
            {
                if (keywordPages == null || !keywordPages.Contains(page)) pages.Add(page);
            }
            return pages;
        }

        /// <summary>
        /// The seed mixes the tick count with a GUID hash, so two runs within the same tick still
        /// differ. The company position is kept fixed. The legal position is redrawn up to 30 times
        /// while the padded boxes overlap, then moved aside as a last resort. Overlap is only
        /// tested when both seals are in use.
        /// </summary>
        private static void CreateRandomBatchPositions(SealData company, SealData legal, CliOptions options, out StampPosition companyPosition, out StampPosition legalPosition)
        {
            Random random = new Random(Environment.TickCount * 31 + Guid.NewGuid().GetHashCode());
            companyPosition = RandomPosition(random, options.CompanySealX, options.CompanySealY);
            legalPosition = RandomPosition(random, options.LegalSealX, options.LegalSealY);

            if (company != null && legal != null)
            {
                for (int attempt = 0; attempt < 30 && StampBoxesOverlap(companyPosition, company, legalPosition, legal); attempt++)
                {
                    legalPosition = RandomPosition(random, options.LegalSealX, options.LegalSealY);
                }
                if (StampBoxesOverlap(companyPosition, company, legalPosition, legal))
                {
                    legalPosition = MoveLegalAway(companyPosition, company, legalPosition, legal);
                }
            }
            Logger.Info("Random batch seal positions: company=(" + companyPosition.X.ToString() + "," + companyPosition.Y.ToString() +
                "), legal=(" + legalPosition.X.ToString() + "," + legalPosition.Y.ToString() +
                "), offset=" + BatchStampRandomOffset.ToString());
        }

        /// <summary>
        /// Each axis moves independently by -18 to 18 from the configured centre. For example,
        /// centre 400 yields 382 to 418.
        /// </summary>
        private static StampPosition RandomPosition(Random random, int centerX, int centerY)
        {
            return new StampPosition
            {
                X = centerX + random.Next(-BatchStampRandomOffset, BatchStampRandomOffset + 1),
                Y = centerY + random.Next(-BatchStampRandomOffset, BatchStampRandomOffset + 1)
            };
        }

        /// <summary>
        /// Places the legal seal to the left of the company seal with a BatchStampOverlapPadding
        /// gap, and keeps its Y. If that would make X negative, it goes to the right instead. For
        /// example, company X 50 with legal width 120 gives 50 - 8 - 120 = -78, so X becomes 50 +
        /// company width + 8.
        /// </summary>
        private static StampPosition MoveLegalAway(StampPosition companyPosition, SealData company, StampPosition legalPosition, SealData legal)
        {
            int x = companyPosition.X - BatchStampOverlapPadding - legal.Width;
            if (x < 0) x = companyPosition.X + company.Width + BatchStampOverlapPadding;
            return new StampPosition { X = x, Y = legalPosition.Y };
        }

        /// <summary>
        /// Both boxes grow by the padding on every side and are compared with strict inequalities,
        /// so boxes overlap only when their gap is under twice the padding. For example, a first
        /// box at X 100 with width 120 has a padded right edge of 228. A second box at X 236 has a
        /// padded left edge of 228, and 228 &lt; 228 is false, so they do not overlap.
        /// </summary>
        private static bool StampBoxesOverlap(StampPosition firstPosition, SealData first, StampPosition secondPosition, SealData second)
        {
            int firstLeft = firstPosition.X - BatchStampOverlapPadding;
            int firstRight = firstPosition.X + first.Width + BatchStampOverlapPadding;
            int firstTop = firstPosition.Y - BatchStampOverlapPadding;
            int firstBottom = firstPosition.Y + first.Height + BatchStampOverlapPadding;
            int secondLeft = secondPosition.X - BatchStampOverlapPadding;
            int secondRight = secondPosition.X + second.Width + BatchStampOverlapPadding;
            int secondTop = secondPosition.Y - BatchStampOverlapPadding;
            int secondBottom = secondPosition.Y + second.Height + BatchStampOverlapPadding;
            return firstLeft < secondRight && firstRight > secondLeft && firstTop < secondBottom && firstBottom > secondTop;
        }

        private static void EnsureRequestedSealPresent(IList<ExpectedPlacement> expected, CliOptions options)
        {
            bool hasCompany = false;
            bool hasLegal = false;
            foreach (ExpectedPlacement item in expected)
            {
                if (item.SealType == 1) hasCompany = true;
                if (item.SealType == 2) hasLegal = true;
            }
            if (options.CompanySeal && !hasCompany)
            {
                throw new InvalidOperationException("签章计划中没有企业章位置，已停止生成。");
            }
            if (options.LegalSeal && !hasLegal)
            {
                throw new InvalidOperationException("签章计划中没有法人章位置，已停止生成。");
            }
        }

        /// <summary>
        /// Tries four sources in order: totalPage from the signature info, the installed reader
        /// library, a raw count of page objects, and the largest /Count entry. It throws when all
        /// of them give zero, so batch pages are never expanded against an unknown length.
        /// </summary>
        private static int GetTotalPages(string pdf, string signInfo)
        {
            int value = ParseInt(XmlValue(signInfo, "totalPage"), 0);
            if (value > 0) return value;

            value = TryGetTotalPagesWithInstalledReader(pdf);
            if (value > 0) return value;

            // Code page 28591 maps every byte to exactly one character, so regexes can scan a
            // binary PDF without decoding errors.
            string raw = Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(pdf));
            // The negative lookahead keeps "/Type /Pages" tree nodes out of the count of leaf page
            // objects.
            value = Regex.Matches(raw, @"/Type\s*/Page(?!s)\b").Count;
            if (value > 0) return value;

            // The largest value is kept because the root of the page tree counts all pages beneath
            // it, while nested nodes report smaller counts.
            foreach (Match match in Regex.Matches(raw, @"/Count\s+(\d+)"))
            {
                int candidate = ParseInt(match.Groups[1].Value, 0);
                if (candidate > value) value = candidate;
            }
            if (value <= 0) throw new InvalidDataException("无法确定 PDF 总页数，拒绝盲目批量盖章。");
            return value;
        }

        /// <summary>
        /// Finds the signing component's CLSID through its ProgID key, then reads the
        /// InprocServer32 CodeBase. It loads TGiTextSharpV5.dll from that directory and reads
        /// PdfReader.NumberOfPages through reflection. Every failure is logged and returns 0, so
        /// GetTotalPages moves on to its raw scan. The reader is closed through reflection in
        /// finally.
        /// </summary>
        private static int TryGetTotalPagesWithInstalledReader(string pdf)
        {
            object reader = null;
            try
            {
                string clsid;
                using (RegistryKey progId = Registry.ClassesRoot.OpenSubKey(@"TGPDFSignLibV5.TGPDFSign\CLSID"))
                {
                    clsid = progId == null ? "" : Convert.ToString(progId.GetValue(null));
                }
                if (string.IsNullOrWhiteSpace(clsid)) return 0;

                string codeBase;
                using (RegistryKey server = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + clsid + @"\InprocServer32"))
                {
                    codeBase = server == null ? "" : Convert.ToString(server.GetValue("CodeBase"));
                }
                if (string.IsNullOrWhiteSpace(codeBase)) return 0;
                Uri codeUri;
                // CodeBase is normally a file URI. A value that does not parse as one is treated
                // as a plain path.
                string codeBasePath = Uri.TryCreate(codeBase, UriKind.Absolute, out codeUri) && codeUri.IsFile ? codeUri.LocalPath : codeBase;
                string libraryDirectory = Path.GetDirectoryName(codeBasePath);
                string libraryPath = Path.Combine(libraryDirectory, "TGiTextSharpV5.dll");
                if (!File.Exists(libraryPath)) return 0;

                var assembly = System.Reflection.Assembly.LoadFrom(libraryPath);
                Type readerType = assembly.GetType("iTextSharp.text.pdf.PdfReader", true);
                reader = Activator.CreateInstance(readerType, pdf);
                System.Reflection.PropertyInfo pages = readerType.GetProperty("NumberOfPages");
                int count = pages == null ? 0 : Convert.ToInt32(pages.GetValue(reader, null));
                Logger.Info("PDF page count read through installed TGiTextSharpV5: pages=" + count.ToString());
                return count;
            }
            catch (Exception exception)
            {
                Logger.Warn("Installed PDF reader page-count fallback failed: " + exception.Message);
                return 0;
            }
            finally
            {
                if (reader != null)
                {
                    try
                    {
                        System.Reflection.MethodInfo close = reader.GetType().GetMethod("Close", Type.EmptyTypes);
                        if (close != null) close.Invoke(reader, null);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Requests the seal list for the certificate's serial, and treats a missing or non-zero
        /// errorCode as failure. Each entry's payload is the first non-empty of three keys, and
        /// entries without any payload are skipped. Width and height fall back to posw/posh and
        /// then to 120 when no positive value is given. It throws when no seal remains.
        /// </summary>
        private static List<SealData> ReadSeals(Type type, object plugin, ESignResult certificate)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            string request = serializer.Serialize(new Dictionary<string, object>
            {
                {"providerName",certificate.ProviderName ?? ""},{"CAType",certificate.CAType},{"certSN",certificate.Serial},{"sealType",0},{"serverType",0}
            });
            string result = InvokeRequired(type, plugin, "TG_GetSealList", request);
            IDictionary<string, object> response = AsDictionary(serializer.DeserializeObject(result));
            int code = GetInt(response, "errorCode", -1);
            if (code != 0) throw new InvalidOperationException("TG_GetSealList 失败: " + code + " " + GetString(response, "errorMsg"));

            List<SealData> seals = new List<SealData>();
            object rawList;
            if (response.TryGetValue("sealList", out rawList))
            {
                foreach (object item in AsEnumerable(rawList))
                {
                    IDictionary<string, object> values = AsDictionary(item);
                    string data = FirstNonEmpty(GetString(values, "sealDataB64"), GetString(values, "sealData"), GetString(values, "imageData"));
                    if (!string.IsNullOrWhiteSpace(data))
                    {
                        string rawDataType = GetString(values, "sealDataType");
                        // The type comes from "sealType", or from "type" when the first is not
                        // positive.
                        int outerType = FirstPositive(GetInt(values, "sealType", 0), GetInt(values, "type", 0));
                        string outerName = FirstNonEmpty(GetString(values, "name"), GetString(values, "sealName"), "");
                        int sealType = outerType;
                        string sealName = outerName;

                        // The seal XML embedded in the payload, when present, overrides
                        // the type and name reported by the seal list.
                        ReadEmbeddedSealMetadata(data, ref sealType, ref sealName);

                        SealData seal = new SealData
                        {
                            Type = sealType,
                            Name = sealName,
                            Data = data,
                            DataType = ResolveSealDataType(data, rawDataType),
                            Width = FirstPositive(GetInt(values, "width", 0), GetInt(values, "posw", 120)),
                            Height = FirstPositive(GetInt(values, "height", 0), GetInt(values, "posh", 120)),
                            IsDefault = GetBool(values, "defaultFlag") || GetBool(values, "isDefault")
                        };
                        seals.Add(seal);
                        Logger.Info("Headless seal metadata: index=" + (seals.Count - 1).ToString() +
                            ", outer_type=" + outerType.ToString() +
                            ", type=" + seal.Type.ToString() +
                            ", outer_name=" + Sanitize(outerName) +
                            ", name=" + Sanitize(seal.Name) +
                            ", data_type=" + seal.DataType.ToString() +
                            ", payload_length=" + seal.Data.Length.ToString());
                    }
                }
            }
            Logger.Info("Headless seal discovery complete: count=" + seals.Count.ToString() + ", cert_suffix=" + Suffix(certificate.Serial));
            if (seals.Count == 0) throw new InvalidOperationException("当前可用证书没有返回任何可用于 PDF 签章的印章。");
            return seals;
        }

        /// <summary>
        /// Decodes the payload as Base64 after removing whitespace and reads it as UTF-8,
        /// continuing only if it contains "&lt;Seal". It searches inside PropertyInfo when present,
        /// otherwise the whole XML. It overrides the type only with a digit value and the name only
        /// with a non-blank decoded value. The decoded bytes are zeroed in finally.
        /// </summary>
        private static void ReadEmbeddedSealMetadata(string payload, ref int type, ref string name)
        {
            if (string.IsNullOrWhiteSpace(payload)) return;
            byte[] data = null;
            try
            {
                data = Convert.FromBase64String(Regex.Replace(payload, @"\s+", ""));
                string xml = Encoding.UTF8.GetString(data);
                if (xml.IndexOf("<Seal", StringComparison.OrdinalIgnoreCase) < 0) return;

                Match propertyMatch = Regex.Match(xml, @"<PropertyInfo(?:\s[^>]*)?>(.*?)</PropertyInfo>",
                    RegexOptions.IgnoreCase | RegexOptions.Singleline);
                string properties = propertyMatch.Success ? propertyMatch.Groups[1].Value : xml;

                Match typeMatch = Regex.Match(properties, @"<type(?:\s[^>]*)?>\s*([0-9]+)\s*</type>", RegexOptions.IgnoreCase);
                int parsedType;
                if (typeMatch.Success && int.TryParse(typeMatch.Groups[1].Value, out parsedType))
                {
                    type = parsedType;
                }

                Match nameMatch = Regex.Match(properties, @"<name(?:\s[^>]*)?>(.*?)</name>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (nameMatch.Success)
                {
                    string decoded = DecodeXmlText(nameMatch.Groups[1].Value.Trim());
                    if (!string.IsNullOrWhiteSpace(decoded)) name = decoded;
                }
            }
            catch (FormatException)
            {
                // Payload is not Base64; keep the list metadata.
            }
            finally
            {
                if (data != null) Array.Clear(data, 0, data.Length);
            }
        }

        /// <summary>
        /// "&amp;amp;" is replaced last, so "&amp;amp;lt;" becomes the literal "&amp;lt;" and not
        /// "&lt;". Numeric character references are left as they are.
        /// </summary>
        private static string DecodeXmlText(string value)
        {
            return (value ?? "")
                .Replace("&lt;", "<")
                .Replace("&gt;", ">")
                .Replace("&quot;", "\"")
                .Replace("&apos;", "'")
                .Replace("&amp;", "&");
        }

        /// <summary>
        /// A seal qualifies by its numeric type or by its name. The first candidate in list order
        /// wins, with a warning when there are several. With no candidate it throws instead of
        /// substituting another seal.
        /// </summary>
        private static SealData SelectSeal(IList<SealData> seals, int type, string label)
        {
            List<SealData> candidates = new List<SealData>();
            foreach (SealData seal in seals)
            {
                if (seal.Type == type || MatchesName(seal.Name, type)) candidates.Add(seal);
            }
            if (candidates.Count == 0) throw new InvalidOperationException("没有找到" + label + "，拒绝用其他印章替代。");
            if (candidates.Count > 1) Logger.Warn(label + "存在多个类型/名称匹配候选，按本地印章列表顺序选择第一个：" + Sanitize(candidates[0].Name));
            return candidates[0];
        }

        /// <summary>
        /// Type 2 checks the legal needle set and any other type checks the company set, as
        /// case-insensitive substrings. For example, "Company Seal" matches type 1.
        /// </summary>
        private static bool MatchesName(string name, int type)
        {
            name = name ?? "";
            string[] needles = type == 2
                ? new[] { "法人", "法定", "代表人", "个人", "legal" }
                : new[] { "公章", "企业", "单位", "公司", "company" };
            foreach (string needle in needles)
            {
                if (name.IndexOf(needle, StringComparison.OrdinalIgnoreCase) >= 0) return true;
            }
            return false;
        }

        /// <summary>
        /// Source and destination are the same file, so every call modifies the PDF in place. For
        /// data type 3 the payload is wrapped, with the seal's width and height, in a JSON object
        /// under "PictrueInfo". The error code and message are fetched only to build the exception
        /// text.
        /// </summary>
        private static void SignOne(Type type, object plugin, string pdf, ESignResult certificate, SealData seal, int signType, string pages, int x, int y, string keyword)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            string sealData = seal.Data;
            if (seal.DataType == 3)
            {
                sealData = serializer.Serialize(new Dictionary<string, object>
                {
                    { "PictrueInfo", new Dictionary<string, object> { { "data", seal.Data }, { "width", seal.Width }, { "height", seal.Height } } }
                });
            }
            string request = serializer.Serialize(new Dictionary<string, object>
            {
                {"srcFilePath",pdf},
                {"password",""},
                {"despFilePath",pdf},
                {"signType",signType},
                {"posPage",pages},
                {"posX",x},
                {"posY",y},
                {"keyWord",keyword ?? ""},
                {"ignoreCase",0},
                {"certSN",certificate.Serial},
                {"sealData",sealData},
                {"sealDataType",seal.DataType},
                {"isUseCachePin",1},
                {"uploadSignLogType",0}
            });
            string result = InvokeRequired(type, plugin, "SignPDF", request);
            if (LooksFailed(result))
            {
                string lastError = InvokeOptional(type, plugin, "TG_GetLastError");
                string message = "";
                int code;
                // A message is looked up only when the last error parses as an integer. Both calls
                // are optional, so a failing lookup still lets the exception be raised.
                if (int.TryParse(lastError, out code)) message = InvokeOptional(type, plugin, "TG_GetErrorMsg", code);
                throw new InvalidOperationException("TGPDFPluginV5.SignPDF 失败: " + result + ", lastError=" + lastError + " " + message);
            }
            Logger.Info("Headless seal applied: type=" + seal.Type.ToString() +
                ", name=" + Sanitize(seal.Name) +
                ", mode=" + (signType == 4 ? "keyword" : signType == 2 ? "multi-page" : "single-page") +
                ", pages=" + pages +
                ", keyword=" + Sanitize(keyword) +
                ", x=" + x.ToString() + ", y=" + y.ToString());
        }

        /// <summary>
        /// Rejects a missing file or one under 1024 bytes. The number of records after the baseline
        /// must equal the plan. Then types are recovered, basics validated, and each planned
        /// type/page claims the first unclaimed matching record. It fails on a missing planned
        /// record or a leftover record, then checks per-page coverage. Overlap only produces
        /// warnings.
        /// </summary>
        private static void VerifySignedPdf(Type type, object plugin, string pdf, ESignResult certificate, SealData company, SealData legal,
            int initialSignCount, int totalPages, IList<ExpectedPlacement> expected, IList<int> requiredPages)
        {
            if (!File.Exists(pdf) || new FileInfo(pdf).Length < 1024)
            {
                throw new InvalidDataException("签章输出 PDF 不存在或长度异常。");
            }

            string info = InvokeRequired(type, plugin, "GetPDFSignInfo", pdf, "", 0, 0, 0);
            if (string.IsNullOrWhiteSpace(info))
            {
                throw new InvalidDataException("签章后 GetPDFSignInfo 返回空。");
            }
            MatchCollection matches = Regex.Matches(info, @"<signinfo(?:\s|>).*?</signinfo>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // For example, 2 records before signing, a plan of 5 and 7 records now gives 5 new
            // records, which passes.
            int actualNewCount = matches.Count - initialSignCount;
            if (actualNewCount != expected.Count)
            {
                throw new InvalidDataException("PDF 新增签章记录数量不等于签章计划：before=" + initialSignCount.ToString() +
                    ", expected_new=" + expected.Count.ToString() + ", actual_new=" + actualNewCount.ToString());
            }

            List<ActualPlacement> actual = ParseActualPlacements(info, initialSignCount);
            ApplyPlannedTypeFallback(actual, expected, company, legal, "final-audit");
            ValidatePlacementBasics(actual, certificate, totalPages, "final-audit");

            // Match every planned placement (seal type and page) to exactly one
            // newly added record; any record left over is unplanned.
            bool[] matched = new bool[actual.Count];
            foreach (ExpectedPlacement item in expected)
            {
                int foundIndex = -1;
                for (int i = 0; i < actual.Count; i++)
                {
                    if (matched[i] || actual[i].SealType != item.SealType || actual[i].Page != item.Page) continue;
                    foundIndex = i;
                    break;
                }
                if (foundIndex < 0)
                {
                    throw new InvalidDataException("PDF 缺少计划中的签章：type=" + item.SealType.ToString() +
                        ", page=" + item.Page.ToString() + ", source=" + item.Source);
                }
                matched[foundIndex] = true;
            }
            for (int i = 0; i < matched.Length; i++)
            {
                if (!matched[i])
                {
                    throw new InvalidDataException("PDF 出现计划外的新增签章，已停止发布。");
                }
            }
            EnsureEveryTargetPageHasRequestedSeals(actual, requiredPages, company != null, legal != null);
            WarnCompanyLegalOverlap(actual);
            Logger.Info("Headless PDF signature audit passed: total_pages=" + totalPages.ToString() +
                ", new_placements=" + actual.Count.ToString() + ", cert_suffix=" + Suffix(certificate.Serial));
        }

        /// <summary>
        /// Returns the records after the first startIndex matches, which are taken as pre-existing.
        /// A start beyond the record count throws. Missing fields become 0 or "", which
        /// ValidatePlacementBasics later rejects. isMultiSeal counts as set for any non-zero
        /// integer or "true".
        /// </summary>
        private static List<ActualPlacement> ParseActualPlacements(string info, int startIndex)
        {
            MatchCollection matches = Regex.Matches(info ?? "", @"<signinfo(?:\s|>).*?</signinfo>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (startIndex < 0 || startIndex > matches.Count)
            {
                throw new InvalidDataException("签章记录起始位置无效：" + startIndex.ToString());
            }

            List<ActualPlacement> results = new List<ActualPlacement>();
            for (int i = startIndex; i < matches.Count; i++)
            {
                string block = matches[i].Value;
                ActualPlacement placement = new ActualPlacement
                {
                    Name = DecodeXmlText(XmlValue(block, "name")),
                    RealSignName = DecodeXmlText(XmlValue(block, "realSignName")),
                    IsMultiSeal = ParseInt(XmlValue(block, "isMultiSeal"), 0) != 0 ||
                        string.Equals(XmlValue(block, "isMultiSeal"), "true", StringComparison.OrdinalIgnoreCase),
                    SealType = ParseInt(XmlValue(block, "sealType"), 0),
                    SealName = DecodeXmlText(XmlValue(block, "sealName")),
                    CertSerial = XmlValue(block, "certsn"),
                    Page = ParseInt(FirstNonEmpty(XmlValue(block, "pageNo"), XmlValue(block, "pageno")), 0),
                    X = ParseDouble(XmlValue(block, "posx"), 0),
                    Y = ParseDouble(XmlValue(block, "posy"), 0),
                    Width = ParseDouble(XmlValue(block, "posw"), 0),
                    Height = ParseDouble(XmlValue(block, "posh"), 0)
                };
                results.Add(placement);
            }
            return results;
        }

        /// <summary>
        /// Mutates the placements in place. Multi-seal records first inherit from their main
        /// record. A record still lacking type 1 or 2 is matched by exact seal name against the
        /// selected seals, then by name heuristics. As a last step it takes the planned type at the
        /// same index, if the pages agree.
        /// </summary>
        private static void ApplyPlannedTypeFallback(IList<ActualPlacement> placements, IList<ExpectedPlacement> expected,
            SealData company, SealData legal, string context)
        {
            // Multi-page records reference their main record through
            // realSignName; copy its certificate and seal identity first.
            ResolveMultiSealMetadata(placements);

            for (int i = 0; i < placements.Count; i++)
            {
                ActualPlacement placement = placements[i];
                if (placement.SealType != 1 && placement.SealType != 2)
                {
                    if (company != null && string.Equals(placement.SealName, company.Name, StringComparison.Ordinal))
                    {
                        placement.SealType = 1;
                    }
                    else if (legal != null && string.Equals(placement.SealName, legal.Name, StringComparison.Ordinal))
                    {
                        placement.SealType = 2;
                    }
                    else if (MatchesName(placement.SealName, 2))
                    {
                        placement.SealType = 2;
                    }
                    else if (MatchesName(placement.SealName, 1))
                    {
                        placement.SealType = 1;
                    }
                }

                // Fall back to the planned type when the record carries no usable
                // seal metadata and its page matches the plan at the same index.
                if (placement.SealType != 1 && placement.SealType != 2 &&
                    expected != null && i < expected.Count && placement.Page == expected[i].Page)
                {
                    placement.SealType = expected[i].SealType;
                    Logger.Warn("V5 omitted usable seal metadata; type recovered from the exact signed-call plan: context=" + context +
                        ", field=" + Sanitize(placement.Name) + ", page=" + placement.Page.ToString() +
                        ", type=" + placement.SealType.ToString());
                }
            }
        }

        /// <summary>
        /// Serials are compared after removing non-alphanumerics and upper-casing, so "0a:1b"
        /// equals "0A1B". Each record must also have type 1 or 2, a page from 1 to totalPages, and
        /// positive width and height.
        /// </summary>
        private static void ValidatePlacementBasics(IList<ActualPlacement> placements, ESignResult certificate, int totalPages, string context)
        {
            string expectedSerial = NormalizeSerial(certificate.Serial);
            foreach (ActualPlacement placement in placements)
            {
                if (!string.Equals(NormalizeSerial(placement.CertSerial), expectedSerial, StringComparison.Ordinal))
                {
                    throw new InvalidDataException("PDF 新增签章使用的证书序列号与已锁定证书不一致。context=" + context +
                        ", field=" + Sanitize(placement.Name));
                }
                if ((placement.SealType != 1 && placement.SealType != 2) ||
                    placement.Page <= 0 || placement.Page > totalPages ||
                    placement.Width <= 0 || placement.Height <= 0)
                {
                    throw new InvalidDataException("PDF 新增签章记录无效：context=" + context +
                        ", field=" + Sanitize(placement.Name) +
                        ", real=" + Sanitize(placement.RealSignName) +
                        ", multi=" + placement.IsMultiSeal.ToString() +
                        ", seal_type=" + placement.SealType.ToString() +
                        ", seal_name=" + Sanitize(placement.SealName) +
                        ", page=" + placement.Page.ToString() +
                        ", rect=" + FormatRectangle(placement) +
                        ", cert_suffix=" + Suffix(placement.CertSerial));
                }
            }
        }

        /// <summary>
        /// Indexes records by Name, keeping the first on duplicates. For each multi-seal record it
        /// follows realSignName links while the current record lacks a serial or a type. A repeated
        /// name (cycle) or an unknown name throws. Only blank fields are then filled. For example,
        /// a record B pointing to A gains A's serial, type and seal name.
        /// </summary>
        private static void ResolveMultiSealMetadata(IList<ActualPlacement> placements)
        {
            Dictionary<string, ActualPlacement> byName = new Dictionary<string, ActualPlacement>(StringComparer.Ordinal);
            foreach (ActualPlacement placement in placements)
            {
                if (!string.IsNullOrWhiteSpace(placement.Name) && !byName.ContainsKey(placement.Name))
                {
                    byName.Add(placement.Name, placement);
                }
            }

            foreach (ActualPlacement placement in placements)
            {
                if (!placement.IsMultiSeal) continue;
                ActualPlacement source = placement;
                HashSet<string> visited = new HashSet<string>(StringComparer.Ordinal);
                while ((string.IsNullOrWhiteSpace(source.CertSerial) || source.SealType <= 0) &&
                    !string.IsNullOrWhiteSpace(source.RealSignName))
                {
                    if (!visited.Add(source.RealSignName))
                    {
                        throw new InvalidDataException("多页签章记录的 realSignName 形成循环引用。");
                    }
                    ActualPlacement next;
                    if (!byName.TryGetValue(source.RealSignName, out next))
                    {
                        throw new InvalidDataException("多页签章记录找不到主签名字段：" + Sanitize(source.RealSignName));
                    }
                    source = next;
                }
                if (string.IsNullOrWhiteSpace(placement.CertSerial)) placement.CertSerial = source.CertSerial;
                if (placement.SealType <= 0) placement.SealType = source.SealType;
                if (string.IsNullOrWhiteSpace(placement.SealName)) placement.SealName = source.SealName;
            }
        }

        /// <summary>
        /// Every required page must carry each requested seal type from either keyword or batch
        /// stamping. Keyword pages outside the required list are not checked here.
        /// </summary>
        private static void EnsureEveryTargetPageHasRequestedSeals(IList<ActualPlacement> placements, IList<int> requiredPages, bool requireCompany, bool requireLegal)
        {
            foreach (int page in requiredPages)
            {
                bool hasCompany = false;
                bool hasLegal = false;
                foreach (ActualPlacement item in placements)
                {
                    if (item.Page != page) continue;
                    if (item.SealType == 1) hasCompany = true;
                    if (item.SealType == 2) hasLegal = true;
                }
                if (requireCompany && !hasCompany)
                {
                    throw new InvalidDataException("PDF 第 " + page.ToString() + " 页缺少企业章，已停止发布。");
                }
                if (requireLegal && !hasLegal)
                {
                    throw new InvalidDataException("PDF 第 " + page.ToString() + " 页缺少法人章，已停止发布。");
                }
            }
            Logger.Info("Per-page seal coverage audit passed: pages=" + FormatPageSpec(requiredPages) +
                ", company=" + requireCompany.ToString() + ", legal=" + requireLegal.ToString());
        }

        /// <summary>
        /// Each company/legal pair on a page counts once, because the roles are fixed. Overlap is
        /// logged as a warning and never stops publishing.
        /// </summary>
        private static void WarnCompanyLegalOverlap(IList<ActualPlacement> placements)
        {
            int overlapCount = 0;
            for (int i = 0; i < placements.Count; i++)
            {
                ActualPlacement company = placements[i];
                if (company.SealType != 1) continue;
                for (int j = 0; j < placements.Count; j++)
                {
                    ActualPlacement legal = placements[j];
                    if (legal.SealType != 2 || legal.Page != company.Page) continue;
                    if (RectanglesOverlap(company, legal))
                    {
                        overlapCount++;
                        Logger.Warn("企业章与法人章发生重叠但按配置继续输出：page=" + company.Page.ToString() +
                            ", company=" + FormatRectangle(company) +
                            ", legal=" + FormatRectangle(legal));
                    }
                }
            }

            if (overlapCount == 0)
            {
                Logger.Info("Company/legal seal overlap check passed.");
                return;
            }
            Logger.Warn("Company/legal seal overlap check completed with warnings: count=" + overlapCount.ToString());
        }

        /// <summary>
        /// Uses the intersection of both rectangles with strict inequalities, so rectangles that
        /// only touch do not overlap. The test is the same whichever way the Y axis runs.
        /// </summary>
        private static bool RectanglesOverlap(ActualPlacement first, ActualPlacement second)
        {
            double left = Math.Max(first.X, second.X);
            double right = Math.Min(first.Right, second.Right);
            double top = Math.Max(first.Y, second.Y);
            double bottom = Math.Min(first.Bottom, second.Bottom);
            return right > left && bottom > top;
        }

        private static string FormatRectangle(ActualPlacement placement)
        {
            return "(" + placement.X.ToString("0.##", CultureInfo.InvariantCulture) +
                "," + placement.Y.ToString("0.##", CultureInfo.InvariantCulture) +
                "," + placement.Width.ToString("0.##", CultureInfo.InvariantCulture) +
                "," + placement.Height.ToString("0.##", CultureInfo.InvariantCulture) + ")";
        }

        /// <summary>
        /// Sorts a copy and collapses consecutive runs. For example, 5, 1, 2, 3, 7 becomes
        /// "1-3,5,7". An empty or null list gives "(none)".
        /// </summary>
        private static string FormatPageSpec(IList<int> pages)
        {
            if (pages == null || pages.Count == 0) return "(none)";
            List<int> copy = new List<int>(pages);
            copy.Sort();
            List<string> parts = new List<string>();
            int start = copy[0];
            int previous = start;
            for (int i = 1; i < copy.Count; i++)
            {
                if (copy[i] == previous + 1)
                {
                    previous = copy[i];
                    continue;
                }
                parts.Add(start == previous ? start.ToString() : start.ToString() + "-" + previous.ToString());
                start = previous = copy[i];
            }
            parts.Add(start == previous ? start.ToString() : start.ToString() + "-" + previous.ToString());
            return string.Join(",", parts.ToArray());
        }

        /// <summary>
        /// "0" selects every page. Otherwise it accepts a comma list of "n" or "a-b" items, using
        /// the first and last numbers of each item. Any item with a start below 1, an end before
        /// its start or an end past totalPages throws; this includes blank items such as a trailing
        /// comma or an empty specification. Results are de-duplicated and sorted, so "3,1-2,2"
        /// gives 1, 2, 3.
        /// </summary>
        private static List<int> ExpandPageSpec(string specification, int totalPages)
        {
            if (totalPages <= 0) throw new ArgumentOutOfRangeException("totalPages");
            List<int> pages = new List<int>();
            if (string.Equals(specification, "0", StringComparison.Ordinal))
            {
                for (int page = 1; page <= totalPages; page++) pages.Add(page);
                return pages;
            }

            HashSet<int> selected = new HashSet<int>();
            foreach (string part in (specification ?? "").Split(','))
            {
                string[] bounds = part.Split('-');
                int start = ParseInt(bounds[0], 0);
                int end = bounds.Length == 1 ? start : ParseInt(bounds[bounds.Length - 1], 0);
                if (start <= 0 || end < start || end > totalPages)
                {
                    throw new ArgumentException("--seal-pages 超出 PDF 页码范围：" + specification + "，PDF 共 " + totalPages.ToString() + " 页。");
                }
                for (int page = start; page <= end; page++) selected.Add(page);
            }
            pages.AddRange(selected);
            pages.Sort();
            return pages;
        }

        private static string FormatPages(HashSet<int> pages)
        {
            if (pages == null || pages.Count == 0) return "(none)";
            return FormatPageSpec(new List<int>(pages));
        }

        private static string FormatHitPages(IList<KeywordHit> hits)
        {
            HashSet<int> pages = new HashSet<int>();
            foreach (KeywordHit hit in hits) pages.Add(hit.Page);
            return FormatPages(pages);
        }

        /// <summary>
        /// Counts opening signinfo tags only. The audit's record parsing also needs the closing
        /// tag.
        /// </summary>
        private static int CountSignRecords(string value)
        {
            return Regex.Matches(value ?? "", @"<signinfo(?:\s|>)", RegexOptions.IgnoreCase).Count;
        }

        /// <summary>
        /// Returns the trimmed text of the first element with that name, case-insensitive and
        /// attributes allowed. It stops at the first closing tag, and returns "" when the XML is
        /// blank or the element is absent.
        /// </summary>
        private static string XmlValue(string xml, string name)
        {
            if (string.IsNullOrWhiteSpace(xml)) return "";
            Match match = Regex.Match(xml, "<" + Regex.Escape(name) + @"(?:\s[^>]*)?>(.*?)</" + Regex.Escape(name) + ">", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return match.Success ? match.Groups[1].Value.Trim() : "";
        }

        private static int ParseInt(string value, int fallback)
        {
            int parsed;
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed) ? parsed : fallback;
        }

        private static double ParseDouble(string value, double fallback)
        {
            double parsed;
            return TryParseDouble(value, out parsed) ? parsed : fallback;
        }

        private static bool TryParseDouble(string value, out double parsed)
        {
            // Invariant culture is tried first, then the current culture, so a comma-decimal value
            // such as "12,5" can still parse on such systems.
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed) || double.TryParse(value, out parsed);
        }

        private static string NormalizeSerial(string value)
        {
            return Regex.Replace(value ?? "", @"[^0-9A-Za-z]", "").ToUpperInvariant();
        }

        /// <summary>
        /// A late-bound call. TargetInvocationException is unwrapped so callers and logs see the
        /// component's own exception.
        /// </summary>
        private static object InvokeObject(Type type, object instance, string method, params object[] args)
        {
            try { return type.InvokeMember(method, System.Reflection.BindingFlags.InvokeMethod, null, instance, args); }
            catch (System.Reflection.TargetInvocationException exception) { throw exception.InnerException ?? exception; }
        }

        private static string InvokeRequired(Type type, object instance, string method, params object[] args)
        {
            object value = InvokeObject(type, instance, method, args);
            return value == null ? "" : Convert.ToString(value);
        }

        /// <summary>
        /// Any failure is logged and turned into "", so callers must treat an empty string as "no
        /// data".
        /// </summary>
        private static string InvokeOptional(Type type, object instance, string method, params object[] args)
        {
            try { return InvokeRequired(type, instance, method, args); }
            catch (Exception exception)
            {
                Logger.Warn("Optional COM call failed: " + method + ", " + exception.Message);
                return "";
            }
        }

        /// <summary>
        /// Decides in order. Blank is a failure. An integer means success only when it is 0, and a
        /// boolean means its own value. JSON uses errorCode, then code. Other text must contain a
        /// success word and no negated form. The explicit "unsuccess" check is needed because that
        /// text also contains "success".
        /// </summary>
        private static bool LooksFailed(string result)
        {
            if (string.IsNullOrWhiteSpace(result)) return true;
            int code;
            if (int.TryParse(result, out code)) return code != 0;
            bool boolean;
            if (bool.TryParse(result, out boolean)) return !boolean;
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            try
            {
                IDictionary<string, object> response = AsDictionary(serializer.DeserializeObject(result));
                if (response.ContainsKey("errorCode")) return GetInt(response, "errorCode", -1) != 0;
                if (response.ContainsKey("code")) return GetInt(response, "code", -1) != 0;
            }
            catch { }
            return (result.IndexOf("success", StringComparison.OrdinalIgnoreCase) < 0 && result.IndexOf("成功", StringComparison.OrdinalIgnoreCase) < 0) ||
                result.IndexOf("unsuccess", StringComparison.OrdinalIgnoreCase) >= 0 ||
                result.IndexOf("not success", StringComparison.OrdinalIgnoreCase) >= 0 ||
                result.IndexOf("不成功", StringComparison.Ordinal) >= 0 ||
                result.IndexOf("未成功", StringComparison.Ordinal) >= 0;
        }

        private static IDictionary<string, object> AsDictionary(object value)
        {
            IDictionary<string, object> dictionary = value as IDictionary<string, object>;
            if (dictionary == null) throw new InvalidDataException("天谷接口返回的 JSON 对象结构无效。");
            return dictionary;
        }

        private static IEnumerable AsEnumerable(object value)
        {
            IEnumerable values = value as IEnumerable;
            // A string is itself IEnumerable, so it is rejected explicitly to avoid iterating
            // characters.
            if (values == null || value is string) throw new InvalidDataException("天谷接口返回的 JSON 数组结构无效。");
            return values;
        }

        private static string GetString(IDictionary<string, object> data, string key)
        {
            object value;
            if (!data.TryGetValue(key, out value) || value == null) return "";
            return Convert.ToString(value);
        }

        private static int GetInt(IDictionary<string, object> data, string key, int fallback)
        {
            return ParseInt(GetString(data, key), fallback);
        }

        private static bool GetBool(IDictionary<string, object> data, string key)
        {
            string value = GetString(data, key);
            // Only "true", in any case, or "1" counts as true. A missing key reads as false.
            return string.Equals(value, "true", StringComparison.OrdinalIgnoreCase) || value == "1";
        }

        private static int FirstPositive(int first, int second)
        {
            // The second value is returned even when it is not positive.
            return first > 0 ? first : second;
        }

        /// <summary>
        /// An explicit "PNG" label or the given payload prefix maps to type 3. Otherwise a numeric
        /// label is used as is, and anything else gives 0.
        /// </summary>
        private static int ResolveSealDataType(string data, string value)
        {
            if (string.Equals(value, "PNG", StringComparison.OrdinalIgnoreCase) ||
                (!string.IsNullOrWhiteSpace(data) && data.StartsWith("iVBORw0KGgo", StringComparison.Ordinal)))
            {
                return 3;
            }
            int parsed;
            return int.TryParse(value, out parsed) ? parsed : 0;
        }

        private static string FirstNonEmpty(params string[] values)
        {
            foreach (string value in values)
            {
                if (!string.IsNullOrWhiteSpace(value)) return value;
            }
            return "";
        }

        private static string Suffix(string value)
        {
            value = value ?? "";
            // Logs at most the last six characters, for example "...A1B2C3". Shorter values appear
            // whole.
            return value.Length <= 6 ? value : "..." + value.Substring(value.Length - 6);
        }

        private static string Sanitize(string value)
        {
            // Keeps each logged value on a single log line.
            return (value ?? "").Replace("\r", " ").Replace("\n", " ").Replace("\t", " ");
        }

        private static void ReleaseCom(object instance)
        {
            // Non-COM objects and nulls are ignored. Release errors are swallowed so cleanup in
            // finally never masks the original exception.
            if (instance == null || !Marshal.IsComObject(instance)) return;
            try { Marshal.FinalReleaseComObject(instance); }
            catch { }
        }

        /// <summary>
        /// One entry from the seal list. Data is the payload string sent to SignPDF, and Width and
        /// Height are sent with type-3 images.
        /// </summary>
        private sealed class SealData
        {
            public int Type;
            public string Name;
            public string Data;
            public int DataType;
            public int Width;
            public int Height;
            public bool IsDefault;
        }

        /// <summary>
        /// One keyword location from SearchKeyword. Page is always 1 or higher.
        /// </summary>
        private sealed class KeywordHit
        {
            public int Page;
            public double X;
            public double Y;
        }

        private sealed class MatchedRule
        {
            public SealKeywordRule Rule;
            public SealData Seal;
            public List<KeywordHit> Hits;
        }

        /// <summary>
        /// One record the audit must find, identified only by seal type and page. Source appears in
        /// error messages.
        /// </summary>
        private sealed class ExpectedPlacement
        {
            public int SealType;
            public int Page;
            public string Source;
        }

        /// <summary>
        /// One signature record parsed from GetPDFSignInfo. SealType, CertSerial and SealName may
        /// be filled in later from a main record or the plan.
        /// </summary>
        private sealed class ActualPlacement
        {
            public string Name;
            public string RealSignName;
            public bool IsMultiSeal;
            public int SealType;
            public string SealName;
            public string CertSerial;
            public int Page;
            public double X;
            public double Y;
            public double Width;
            public double Height;

            public double Right { get { return X + Width; } }
            public double Bottom { get { return Y + Height; } }
        }

        /// <summary>
        /// Top-left position of a batch stamp, in the same units SignPDF receives as posX and posY.
        /// </summary>
        private struct StampPosition
        {
            public int X;
            public int Y;
        }
    }
}
