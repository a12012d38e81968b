/*
 * Runs before an injection is acquired: it may block until the injection's pre-action dependencies
 * finish, then hands off to a child instrument update action. SetController must be called before
 * Execute, because it builds the ExperimentIntelligence that Execute uses to find those
 * dependencies. A cancellation trigger is tied to a private token source, and that source is
 * passed to the queue manager's wait. Errors from the child action are forwarded unless they are
 * user errors.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Autofac.Features.OwnedInstances;
using Microsoft.Extensions.Logging;
using Brimerel.Xcalibur.Common.Models.Action;
using Brimerel.Xcalibur.Common.Models.Exceptions;
using Brimerel.Xcalibur.Common.Models.Experiment;
using Brimerel.Xcalibur.Common.Models.Workflow;
using Brimerel.Xcalibur.Service.Contracts.Action;
using Brimerel.Xcalibur.Service.Contracts.DataProcess;
using Brimerel.Xcalibur.Service.Contracts.Workflow;

namespace Brimerel.Xcalibur.Service.ActionLibrary
{
    [Action("DefaultPreAcquisitionAction")]
    [ExcludeFromCodeCoverage]
    public class PreAcquisitionAction : ActionBase, IExperimentAction
    {
        private readonly IActionFactory _factory;
        /// <summary>
        /// Stays null until SetController runs, and Execute uses it without a check, so calling
        /// Execute first throws a NullReferenceException.
        /// </summary>
        private ExperimentIntelligence _intelligence;
        private IActionQueueManager _actionQueueManager;
        private CancellationTrigger _cancellationTrigger;
        /// <summary>
        /// A new source is created for each dependency wait and is cancelled by
        /// OnCancellationRequested; the wait sees cancellation only through this source.
        /// </summary>
        private CancellationTokenSource _source;

        public PreAcquisitionAction(IActionFactory factory, IActionQueueManager actionQueueManager, ILoggerFactory loggerFactory) : base(loggerFactory, "PreAcquisitionAction")
        {
            _factory = factory;
            _actionQueueManager = actionQueueManager;
        }

        protected override void Execute(object actionTarget, WorkflowContextBase context, CancellationTrigger cancellationTrigger = null)
        {
            if (!(actionTarget is Injection injection))
            {
                throw new Exception("PreAcquisitionAction.Execute: actionTarget is not of Injection type");
            }

            // A null result means there is nothing to wait for, so the wait block is skipped and
            // the instrument update runs at once.
            var dependencyIds = _intelligence.FormDependenciesForId(injection, context, "PreAcquisitionAction");
            if (dependencyIds != null)
            {
                // Stored before the null check so that the finally block unsubscribes from the
                // same trigger it subscribed to.
                _cancellationTrigger = cancellationTrigger;
                try
                {
                    if (_cancellationTrigger == null)
                    {
                        throw new Exception("PreAcquisitionAction.Execute - CancellationTrigger is null");
                    }
                    _source = new CancellationTokenSource();
                    _cancellationTrigger.CancellationRequested += OnCancellationRequested;
                    // Blocks the calling thread until the dependencies are met or the trigger
                    // cancels _source.
                    _actionQueueManager.WaitPreActionDependency(dependencyIds, _source);
                }
                finally
                {
                    // Runs even when the wait throws, so the trigger keeps no handler pointing at
                    // this action once Execute leaves.
                    if (_cancellationTrigger != null)
                    {
                        _cancellationTrigger.CancellationRequested -= OnCancellationRequested;
                    }
                }
            }

            // If the factory returns null, the instrument update is skipped and the action still
            // logs completion.
            var instrumentUpdateAction = _factory.GetAction("InstrumentUpdateAction");
            if (instrumentUpdateAction != null)
            {
                // Subscribed before Run so that errors raised during the run reach
                // ChildActionError, which then removes the handler itself.
                instrumentUpdateAction.Value.Error += ChildActionError;
                instrumentUpdateAction.Value.Run(actionTarget, context, cancellationTrigger);
            }

            Logger?.LogInformation("Action: PreAcquisitionAction complete");
        }

        private void OnCancellationRequested(object sender, EventArgs e)
        {
            _source?.Cancel();
        }

        /// <summary>
        /// An XcsUserErrorException is treated as tolerable and swallowed, while any other
        /// exception is raised again as this action's own error.
        /// </summary>
        private void ChildActionError(object sender, ActionErrorEventArgs e)
        {
            if (!(e.Exception is XcsUserErrorException))
            {
                RaiseError(e);
            }
            // Unsubscribe from the error even if we have a tolerable error
            ((ActionBase)sender).Error -= ChildActionError;
        }

        /// <summary>
        /// Each call replaces the intelligence with one bound to the given controller and to this
        /// action's logger.
        /// </summary>
        public void SetController(IWorkflowRunController controller)
        {
            _intelligence = new ExperimentIntelligence(controller, Logger);
        }
    }
}
