/*
 * Handles clarification checks for one regional source through the Valtato platform client. It
 * binds the company identity and asks whether the project has a clarification. If one exists, it
 * withdraws the exact response record and cancels the plan's generation-scoped follow-up jobs.
 * Every return goes through ClarificationCheckJobHandler.AddDetectionMetadata. The detection flags
 * are set as soon as HasClarification answers, so a later failure still reports detection as
 * completed, with the detected value.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using AutoBidShared;
using AutoBidTool.Valtato;

namespace AutoBidWorker.Api
{
    internal sealed class ValtatoClarificationJobHandler
    {
        private readonly string _baseDir;

        internal ValtatoClarificationJobHandler(string baseDir)
        {
            _baseDir = baseDir;
        }

        internal string Handle(IDictionary<string, object> payload, JobRecord currentJob, string dataDirectory)
        {
            // These flags carry the detection progress into the catch blocks. If a failure happens
            // before HasClarification returns, both flags stay false.
            bool detectionCompleted = false;
            bool detected = false;
            ValtatoLogger.Init(_baseDir);
            ValtatoLogger.Info("Mode: service clarification-check. project_code=" + ValtatoJobSupport.ProjectCode(payload));
            try
            {
                // All identifiers are read through Require before any platform call is made.
                string projectCode = ValtatoValues.Require(ValtatoJobSupport.ProjectCode(payload), "projectCode");
                string bidfinancingId = ValtatoValues.Require(ValtatoValues.String(payload, "bidfinancingId"), "bidfinancingId");
                string artifactSha256 = ValtatoValues.Require(ValtatoValues.String(payload, "artifact_sha256"), "artifact_sha256");
                IValtatoPlatformClient client = ValtatoRuntime.CreatePlatformClient(_baseDir);
                client.BindIdentity(
                    ValtatoValues.Require(ValtatoJobSupport.CompanyName(payload), "company_name"),
                    ValtatoValues.Require(ValtatoJobSupport.CreditCode(payload), "unified_social_credit_code"));
                bool hasClarification = client.HasClarification(projectCode);
                detectionCompleted = true;
                detected = hasClarification;
                // Persisting happens before any withdrawal. If it throws
                // InvalidOperationException, the generic catch reports BJ_CLARIFICATION_FAILED
                // with detection completed.
                ClarificationCheckJobHandler.PersistCombinedDetection(payload, currentJob, dataDirectory, detected);
                if (!hasClarification)
                {
                    ValtatoLogger.Info("No Valtato type-3 clarification found. project_code=" + projectCode);
                    // When no clarification is found, the result is success with withdrawn=false,
                    // completed=true and detected=false.
                    return ClarificationCheckJobHandler.AddDetectionMetadata(
                        ValtatoJobSupport.Success("clarification_check", payload, "BJ_CLARIFICATION_NOT_FOUND",
                            new Dictionary<string, object> { { "withdrawn", false } }),
                        true,
                        false);
                }

                // The withdrawal counts only if the re-read record is in state 4 and carries the
                // same bidfinancingId, compared ordinally. Otherwise it fails at stage "withdraw".
                ValtatoSubmissionRecord state = client.Withdraw(projectCode, bidfinancingId, artifactSha256);
                if (state == null || state.State != 4 ||
                    !string.Equals(state.BidfinancingId, bidfinancingId, StringComparison.Ordinal))
                {
                    throw new ValtatoException(
                        "withdraw",
                        "BJ_CLARIFICATION_FAILED",
                        "The exact Valtato response record was not re-read in state 4.");
                }

                // The payload's plan_root_id and generation_id come first; the job record's values
                // are the alternative. With no job record, the job id passed on is empty.
                string planRootId = ValtatoValues.First(ValtatoValues.String(payload, "plan_root_id"), currentJob == null ? "" : currentJob.PlanRootId);
                string generationId = ValtatoValues.First(ValtatoValues.String(payload, "generation_id"), currentJob == null ? "" : currentJob.GenerationId);
                PlanFollowUpCancellationResult cancellation = JobDatabase.CancelPlanFollowUpJobs(
                    dataDirectory,
                    currentJob == null ? "" : currentJob.Id,
                    planRootId,
                    generationId,
                    "BJ_CLARIFICATION_WITHDRAWN",
                    "The exact Valtato response was withdrawn after a type-3 clarification.");
                // Any unsafe cancellation fails the job, even though the withdrawal has already
                // happened.
                if (cancellation.UnsafeCount > 0)
                {
                    throw new ValtatoException(
                        "cancel",
                        "BJ_CLARIFICATION_FAILED",
                        "The generation-scoped sign-in task could not be cancelled safely.");
                }
                ValtatoLogger.Info(
                    "Clarification withdrawal completed. project_code=" + projectCode +
                    ", bidfinancing_id=" + ValtatoLogger.MaskIdentifier(bidfinancingId) +
                    ", cancelled_sign_in_count=" + cancellation.CancelledCount);
                // A successful withdrawal returns the state and the number of sign-in jobs
                // cancelled, with both detection flags true.
                return ClarificationCheckJobHandler.AddDetectionMetadata(
                    ValtatoJobSupport.Success("clarification_check", payload, "BJ_CLARIFICATION_WITHDRAWN",
                        new Dictionary<string, object>
                        {
                            { "withdrawn", true },
                            { "state", state.State },
                            { "cancelled_sign_in_count", cancellation.CancelledCount }
                        }),
                    true,
                    true);
            }
            catch (ValtatoException ex)
            {
                ValtatoLogger.Error("Valtato clarification check failed. stage=" + ex.Stage + ", code=" + ex.Code + ", message=" + ex.Message, ex);
                return ClarificationCheckJobHandler.AddDetectionMetadata(ValtatoJobSupport.Failure("clarification_check", payload, ex), detectionCompleted, detected);
            }
            catch (Exception ex)
            {
                ValtatoLogger.Error("Valtato clarification check failed with unknown error.", ex);
                // Unexpected exceptions are wrapped under stage "clarification" with code
                // BJ_CLARIFICATION_FAILED, so the failure JSON has the same shape.
                return ClarificationCheckJobHandler.AddDetectionMetadata(
                    ValtatoJobSupport.Failure("clarification_check", payload, new ValtatoException("clarification", "BJ_CLARIFICATION_FAILED", ex.Message, ex)),
                    detectionCompleted,
                    detected);
            }
        }
    }
}
