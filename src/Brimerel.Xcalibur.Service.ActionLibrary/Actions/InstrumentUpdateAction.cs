/*
 * Sends the action target to the instrument manager as a method update, and hooks the workflow's
 * cancellation trigger so a cancel request calls the manager's DoTerminate while the action is
 * subscribed. When the context carries a positive pre- or post-acquisition user error delay, the
 * action pauses five seconds after the update. Any failure marks the target injection with an
 * error message and rethrows, and Dispose unhooks the cancellation handler.
 */
using System;
using System.Threading;
using Microsoft.Extensions.Logging;
using Brimerel.Xcalibur.Common.Models.Action;
using Brimerel.Xcalibur.Common.Models.Experiment;
using Brimerel.Xcalibur.Common.Models.Workflow;
using Brimerel.Xcalibur.Service.Contracts.Action;
using Brimerel.Xcalibur.Service.Contracts.Instrument;

namespace Brimerel.Xcalibur.Service.ActionLibrary
{
    [ActionAttribute("InstrumentUpdateAction")]
    // ReSharper disable once ClassNeverInstantiated.Global
    // ReSharper disable once UnusedMember.Global - Service Host uses Reflection to call 
    public class InstrumentUpdateAction : ActionBase
    {
        private readonly IInstrumentManager _instrumentManager;
        /// <summary>
        /// Kept so Dispose can unsubscribe from the same trigger that Execute subscribed to.
        /// </summary>
        private CancellationTrigger _cancellationTrigger;

        #region Constructors

        public InstrumentUpdateAction(IInstrumentManager instrumentManager, ILoggerFactory loggerFactory)
            : base(loggerFactory, "InstrumentUpdateAction")
        {
            _instrumentManager = instrumentManager;
        }

        #endregion

        #region Overrides of ActionBase
        protected override void Execute(object actionTarget, WorkflowContextBase context,
           CancellationTrigger cancellationTrigger = null)
        {
            try
            {
                Logger?.LogInformation("Action: InstrumentUpdateAction started");
                _cancellationTrigger = cancellationTrigger;
                if (_cancellationTrigger != null)
                {
                    _cancellationTrigger.CancellationRequested += OnCancellationRequested;
                }

                _instrumentManager.UpdateMethod(actionTarget);
                var experimentWorkflowContext = context as ExperimentWorkflowContextBase;
                // A context that is not an ExperimentWorkflowContextBase makes both comparisons
                // null, which compare as false, so no pause happens.
                if (experimentWorkflowContext?.PreAcquisitionUserErrorDelay > 0 || experimentWorkflowContext?.PostAcquisitionUserErrorDelay > 0)
                {
                    // Thread.sleep seems to allow the PCS to update to error more reliably
                    Thread.Sleep(5000);
                }
                Logger?.LogInformation("Action: InstrumentUpdateAction complete");
            }
            catch (Exception)
            {
                // A null target casts to null, so error details are only set when there is an
                // injection.
                var injection = (Injection) actionTarget;
                if (injection != null)
                {
                    Injection.SetErrorDetails(injection, "Method update failed");
                }

                // A bare throw keeps the original exception and its stack trace for the caller.
                throw;
            }
        }

        #endregion

        private void OnCancellationRequested(object sender, EventArgs e)
        {
            _instrumentManager.DoTerminate();
        }

        public override void Dispose()
        {
            if (_cancellationTrigger != null)
            {
                _cancellationTrigger.CancellationRequested -= OnCancellationRequested;
            }
        }
    }
}
