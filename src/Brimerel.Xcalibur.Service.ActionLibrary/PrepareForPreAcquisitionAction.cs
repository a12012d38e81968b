/*
 * Holds back the pre-acquisition step of an ID injection until the earlier QC, MatrixBlank and ID
 * injections that have a post action are complete. Execute waits only when the running experiment
 * is an AcqXExperiment. Other injection types or experiments just log the start and the end. If a
 * cancellation trigger is supplied, it cancels a private token source whose token aborts the wait.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.Logging;
using Brimerel.Xcalibur.Common.Models;
using Brimerel.Xcalibur.Common.Models.Action;
using Brimerel.Xcalibur.Common.Models.Experiment;
using Brimerel.Xcalibur.Common.Models.Workflow;
using Brimerel.Xcalibur.Service.Contracts.Action;
using Brimerel.Xcalibur.Service.Contracts.Workflow;

namespace Brimerel.Xcalibur.Service.ActionLibrary
{
    [Action("PrepareForPreAcquisitionAction")]
    [ExcludeFromCodeCoverage]
    public class PrepareForPreAcquisitionAction : ActionBase
    {
        private readonly IWorkflowRunHost _runHost;
        /// <summary>
        /// A new source is created for each wait and is cancelled from OnCancellationRequested;
        /// without a trigger nothing cancels it.
        /// </summary>
        private CancellationTokenSource _source;

        public PrepareForPreAcquisitionAction(IWorkflowRunHost runHost, ILoggerFactory loggerFactory) 
            : base(loggerFactory, "PrepareForPreAcquisitionAction")
        {
            _runHost = runHost;
        }

        protected override void Execute(object actionTarget, WorkflowContextBase context, CancellationTrigger cancellationTrigger = null)
        {
            Logger?.LogInformation("Action: Prepare for PreAcquisitionAction started");
            // A target that is not an Injection throws InvalidCastException here.
            var injection = (Injection) actionTarget;
            if (injection.Type == "ID")
            {
                var experiment = _runHost.Controller?.Experiment;
                // The context must be a CommonContext, and CurrentInjection is used as the number
                // of leading injections to inspect.
                var currentInjection = ((CommonContext)context).CurrentInjection;
                if (experiment is AcqXExperiment acqXExperiment)
                {
                    _source = new CancellationTokenSource();
                    if (cancellationTrigger != null) cancellationTrigger.CancellationRequested += OnCancellationRequested;
                    try
                    {
                        CheckAllInjectionsComplete(acqXExperiment, currentInjection, _source.Token);
                    }
                    finally
                    {
                        // Removed in finally so that the handler is detached even when the wait
                        // throws because of cancellation.
                        if (cancellationTrigger != null) cancellationTrigger.CancellationRequested -= OnCancellationRequested;
                    }
                }
            }
            Logger?.LogInformation("Action: Prepare for PreAcquisitionAction complete");
        }

        private static void CheckAllInjectionsComplete(IAcqXExperiment experiment, int currentInjection, CancellationToken token)
        {
            // Busy-waits on the calling thread, checking the condition again with SpinWait
            // back-off until it returns true, with no timeout.
            SpinWait.SpinUntil(() =>
            {
                // Cancellation comes out of SpinUntil and Execute as an
                // OperationCanceledException.
                token.ThrowIfCancellationRequested();
                // For example, with currentInjection 3 only the first three injections are
                // checked, and with 0 Any is false and the wait ends at once. Injections without a
                // PostAction, or of other types, never hold up the wait.
                var anyPreviousIncomplete = experiment.Injections.Take(currentInjection).Any(i =>
                    i.PostAction != null && (i.Type == "QC" || i.Type == "MatrixBlank" || i.Type == "ID") &&
                    i.Status != InjectionStatus.Complete);

                return !anyPreviousIncomplete;
            });
        }

        private void OnCancellationRequested(object sender, EventArgs e)
        {
            _source?.Cancel();
        }
    }
}
