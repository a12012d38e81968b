/*
 * Runs by-fragment data processing for an injection and then, if no injection stop was requested
 * and the manager reports the fragment exhausted, redirects the workflow run. It skips to the last
 * wash injection, else the first ad hoc one, both found by an ExperimentIntelligence built from
 * the controller; with neither, it terminates the run with InjectionStatus.Proceed. SetController
 * must be called before Execute, because Execute uses the controller and the intelligence it
 * creates. Failures tag the injection with an error message and rethrow, and cancel requests are
 * forwarded to the data process manager.
 */
using System;
using Brimerel.Xcalibur.Common.Models;
using Brimerel.Xcalibur.Common.Models.Action;
using Brimerel.Xcalibur.Common.Models.Experiment;
using Brimerel.Xcalibur.Common.Models.Workflow;
using Brimerel.Xcalibur.Service.Contracts.Action;
using Brimerel.Xcalibur.Service.Contracts.DataProcess;
using Brimerel.Xcalibur.Service.Contracts.Workflow;
using Microsoft.Extensions.Logging;

namespace Brimerel.Xcalibur.Service.ActionLibrary
{
    [ActionAttribute("PostAcquisitionFragmentAction")]
    // ReSharper disable once ClassNeverInstantiated.Global
    // ReSharper disable once UnusedMember.Global - Service Host uses Reflection to call 
    public class PostAcquisitionFragmentAction : ActionBase, IExperimentAction
    {
        private readonly IDataProcessManager _dataProcessManager;
        private CancellationTrigger _cancellationTrigger;
        private Injection _injection;
        private IWorkflowRunController _controller;
        /// <summary>
        /// Created in SetController from the same controller and the action's logger, so it is
        /// replaced whenever the controller is.
        /// </summary>
        private ExperimentIntelligence _intelligence;

        // ReSharper disable once UnusedMember.Global - called by Autofac using registration
        public PostAcquisitionFragmentAction(IDataProcessManager dataProcessManager, ILoggerFactory loggerFactory)
            : base(loggerFactory, "PostAcquisitionFragmentAction")
        {
            _dataProcessManager = dataProcessManager;
        }

        protected override void Execute(object actionTarget, WorkflowContextBase context,
            CancellationTrigger cancellationTrigger = null)
        {
            try
            {
                _cancellationTrigger = cancellationTrigger;
                if (_cancellationTrigger != null)
                {
                    _cancellationTrigger.CancellationRequested += OnCancellationRequested;
                }

                _injection = (Injection)actionTarget;

                Logger?.LogInformation("Action: PostAcquisitionFragmentAction started");
                _dataProcessManager.ProcessComplete += DataProcessManagerOnProcessComplete;
                _dataProcessManager.DoProcess(actionTarget, context,
                    "ByFragment");
                // The stop check comes first, so IsExhausted is not asked at all once a stop was
                // requested.
                if (!_controller.InjectionStopRequested && _dataProcessManager.IsExhausted(actionTarget,
                    "ByFragment"))
                {
                    // A wash injection takes priority; the first ad hoc injection is only looked
                    // up when no wash injection is found.
                    var injection = _intelligence.GetLastWashInjection() ??
                                    _intelligence.GetFirstAdHocInjection();
                    if (injection != null)
                    {
                        _controller.SkipTo(injection.Id);
                    }
                    else
                    {
                        // With no injection to skip to, the run is terminated with a Proceed
                        // status.
                        _controller.Terminate(InjectionStatus.Proceed);
                    }
                    
                    Logger?.LogInformation("PostAcquisitionFragmentAction - Fragment exhausted");
                }
            }
            catch (Exception)
            {
                var injection = (Injection)actionTarget;
                if (injection != null)
                {
                    // A null target casts to null and gets no error details; the exception is
                    // rethrown unchanged either way.
                    Injection.SetErrorDetails(injection, "Post Processing Issue");
                }

                throw;
            }
        }

        private void DataProcessManagerOnProcessComplete(object sender, EventArgs eventArgs)
        {
            Logger?.LogInformation("Action: PostAcquisitionFragmentAction complete for injection {0}, Type {1}", _injection.Id,
                _injection.Type);
        }

        private void OnCancellationRequested(object sender, EventArgs e)
        {
            _dataProcessManager.DoTerminate();
        }

        public override void Dispose()
        {
            if (_cancellationTrigger != null)
            {
                _cancellationTrigger.CancellationRequested -= OnCancellationRequested;
            }
        }

        public void SetController(IWorkflowRunController controller)
        {
            _controller = controller;
            _intelligence = new ExperimentIntelligence(controller, Logger);
        }
    }
}
