/*
 * Starts data processing for an injection through the data process manager with the exhaust type
 * "None", and logs the injection's id and type when the manager raises ProcessComplete. A cancel
 * request on the workflow trigger is forwarded to the manager's DoTerminate. Execute does no
 * waiting of its own after DoProcess, so completion is only seen through the event.
 */
using System;
using Microsoft.Extensions.Logging;
using Brimerel.Xcalibur.Common.Models.Action;
using Brimerel.Xcalibur.Common.Models.Experiment;
using Brimerel.Xcalibur.Common.Models.Workflow;
using Brimerel.Xcalibur.Service.Contracts.Action;
using Brimerel.Xcalibur.Service.Contracts.DataProcess;

namespace Brimerel.Xcalibur.Service.ActionLibrary
{
    [ActionAttribute("DefaultPostAcquisitionAction")]
    // ReSharper disable once ClassNeverInstantiated.Global
    // ReSharper disable once UnusedMember.Global - Service Host uses Reflection to call 
    public class PostAcquisitionAction : ActionBase
    {
        private readonly IDataProcessManager _dataProcessManager;
        private CancellationTrigger _cancellationTrigger;
        /// <summary>
        /// Stored so the ProcessComplete handler, which receives only sender and event args, can
        /// log which injection finished.
        /// </summary>
        private Injection _injection;

        // ReSharper disable once UnusedMember.Global - called by Autofac using registration
        public PostAcquisitionAction(IDataProcessManager dataProcessManager, ILoggerFactory loggerFactory)
            : base(loggerFactory, "PostAcquisitionAction")
        {
            _dataProcessManager = dataProcessManager;
        }

        #region Overrides of ActionBase

        protected override void Execute(object actionTarget, WorkflowContextBase context,
            CancellationTrigger cancellationTrigger = null)
        {
            _cancellationTrigger = cancellationTrigger;
            if (_cancellationTrigger != null)
            {
                _cancellationTrigger.CancellationRequested += OnCancellationRequested;
            }

            // Cast before processing starts so the completion handler has the injection; a target
            // of another type throws here.
            _injection = (Injection)actionTarget;

            Logger?.LogInformation("Action: PostAcquisitionAction started");
            // The handler is attached before DoProcess so a completion raised during that call is
            // still logged.
            _dataProcessManager.ProcessComplete += DataProcessManagerOnProcessComplete;
            _dataProcessManager.DoProcess(actionTarget, context,
               "None");
        }

        private void OnCancellationRequested(object sender, EventArgs e)
        {
            _dataProcessManager.DoTerminate();
        }

        #endregion

        private void DataProcessManagerOnProcessComplete(object sender, EventArgs eventArgs)
        {
            Logger?.LogInformation("Action: PostAcquisitionAction complete for injection {0}, Type {1}", _injection.Id,
               _injection.Type);
        }

        public override void Dispose()
        {
            if (_cancellationTrigger != null)
            {
                // Detaching the handler stops a later cancel request from reaching this action
                // after disposal.
                _cancellationTrigger.CancellationRequested -= OnCancellationRequested;
            }
        }

    }
}
