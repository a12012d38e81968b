/*
 * Makes a workflow step that, for the last injection of a run, blocks until the action queue
 * manager reports all queued processing done. SetController must run first, because Execute uses
 * the ExperimentIntelligence built there. The cancellation trigger's event cancels a private token
 * source, which ends the blocking wait early.
 */
using System;
using System.Threading;
using Microsoft.Extensions.Logging;
using Brimerel.Xcalibur.Common.Models.Action;
using Brimerel.Xcalibur.Common.Models.Experiment;
using Brimerel.Xcalibur.Common.Models.Workflow;
using Brimerel.Xcalibur.Service.Contracts.Action;
using Brimerel.Xcalibur.Service.Contracts.DataProcess;
using Brimerel.Xcalibur.Service.Contracts.Workflow;

namespace Brimerel.Xcalibur.Service.ActionLibrary
{
    [Action("PostAcquisitionWaitProcessingAction")]
    public class PostAcquisitionWaitProcessingAction: ActionBase, IExperimentAction
    {
        private readonly IActionQueueManager _actionQueueManager;
        private IWorkflowRunController _workflowRunController;
        private ExperimentIntelligence _intelligence;
        /// <summary>
        /// Replaced on each wait; the cancellation handler cancels whichever source is current.
        /// </summary>
        private CancellationTokenSource _source;

        public PostAcquisitionWaitProcessingAction(IActionQueueManager actionQueueManager, ILoggerFactory loggerFactory) : base(loggerFactory, "PostAcquisitionWaitProcessingAction")
        {
            _actionQueueManager = actionQueueManager;
        }

        protected override void Execute(object actionTarget, WorkflowContextBase context, CancellationTrigger cancellationTrigger = null)
        {
            var injection = (Injection) actionTarget;
            // For any injection that is not the last, Execute returns at once without waiting.
            var isLast = _intelligence.IsLastInjection(injection, context);
            if (isLast)
            {
                try
                {
                    if (cancellationTrigger == null)
                    {
                        throw new Exception("PostAcquisitionWaitProcessingAction.Execute - CancellationTrigger is null");
                    }
                    _source = new CancellationTokenSource();
                    cancellationTrigger.CancellationRequested += OnCancellationRequested;
                    // The count starts at zero, so Wait blocks until the queue manager, which
                    // receives this semaphore, releases it. Cancelling _source makes Wait throw
                    // OperationCanceledException instead.
                    var semaphore = new SemaphoreSlim(0);
                    _actionQueueManager.WaitAllQueuedProcessingDone(semaphore);
                    semaphore.Wait(_source.Token); 
                }
                finally
                {
                    if (cancellationTrigger != null)
                    {
                        // Unsubscribing in finally keeps later trigger events from reaching this
                        // instance, whether the wait completed or threw.
                        cancellationTrigger.CancellationRequested -= OnCancellationRequested;
                    }
                }
            }
        }

        public void SetController(IWorkflowRunController controller)
        {
            _workflowRunController = controller;
            _intelligence = new ExperimentIntelligence(controller, Logger);
        }

        private void OnCancellationRequested(object sender, EventArgs e)
        {
            // Null-conditional because the event can fire before any wait has created a source.
            _source?.Cancel();
        }
    }
}
