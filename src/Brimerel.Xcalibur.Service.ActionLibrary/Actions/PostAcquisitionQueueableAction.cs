using System.Threading;
using Brimerel.Xcalibur.Common.Models.Action;
using Brimerel.Xcalibur.Common.Models.Experiment;
using Brimerel.Xcalibur.Common.Models.Workflow;
using Brimerel.Xcalibur.Service.Contracts.Action;
using Brimerel.Xcalibur.Service.Contracts.DataProcess;
using Brimerel.Xcalibur.Service.Contracts.Workflow;
using Microsoft.Extensions.Logging;
using System;

namespace Brimerel.Xcalibur.Service.ActionLibrary
{
    public class PostAcquisitionQueueableAction : ActionBase, IExperimentAction
    {
        private readonly IActionQueueManager _actionQueueManager;
        private IWorkflowRunController _workflowRunController;
        private ExperimentIntelligence _intelligence;
        private CancellationTokenSource _source;
        private readonly string _nameOfChildClass;
        protected PostAcquisitionQueueableAction(IActionQueueManager actionQueueManager,
            string nameOfChildClass, ILoggerFactory loggerFactory) : base(loggerFactory, nameOfChildClass)
        {
            _actionQueueManager = actionQueueManager;
            _nameOfChildClass = nameOfChildClass;
        }

        protected override void Execute(object actionTarget, WorkflowContextBase context,
            CancellationTrigger cancellationTrigger = null)
        {
            var injection = (Injection) actionTarget;

            // Get the info for the specific interface implementation PostAcquisition...Action(s)
            var parms = _intelligence.DetermineProcessingParameters(injection, context, _nameOfChildClass);
            var isLastInjection = _intelligence.IsLastInjection(injection, context);
            
            // Create a Job with all parameters necessary to do processing and send it to the ActionQueueManager for Queueing 
            // "Tuck this Job into the queue please. We'll be processing it as soon as you are done; we are already processing a Job"
            var job = new ActionJob {
                Injection = new Injection(injection),
                Context = context,
                ExhaustType = "None",
                ProcessingParameters = parms,
                WorkflowRunController = _workflowRunController,
                DoneSemaphore = isLastInjection ? new SemaphoreSlim(0) : null // create a Semaphore on the last Injection (and be cleanly released in the ActionQueueManager)
            };
            _actionQueueManager?.QueueActionJob(job);
            Logger?.LogInformation($"ActionOverlap: {_nameOfChildClass} Queued");

            
            // Set the context to handle the scenario where the last injection processes slowly so that the Service doesn't
            // do anything with it until PostTreatment finishes
            SetContextInfo(context);

            // if the injection is the last then All IActionJob's are done processing
            if (isLastInjection)
            {
                try
                {
                    if (cancellationTrigger == null) throw new Exception($"{_nameOfChildClass}.Execute - CancellationTrigger is null");
                    // wait indefinitely on the Semaphore of the last IActionJob until it is released in the
                    // ActionQueueManager

                    // But still be able to cancel the Semaphore wait if there's ever a stop workflow mid processing
                    _source = new CancellationTokenSource();
                    cancellationTrigger.CancellationRequested += OnCancellationRequested;
                    
                    // The idea is that if there's a Cancellation we will throw an Exception which
                    // will propagate to the main thread
                    job.DoneSemaphore.Wait(_source.Token);
                }
                finally {
                    if (cancellationTrigger != null)
                    {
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

        private void SetContextInfo(WorkflowContextBase context)
        {
            if (!(context is ExperimentWorkflowContextBase experimentWorkflowContext))
            {
                const string errorMessage =
                    "Workflow context is not ExperimentWorkflowContextBase";
                Logger?.LogError(errorMessage);
                throw new ArgumentException(errorMessage);
            }

            experimentWorkflowContext.PostActionProcessingIsQueued = true;
        }

        private void OnCancellationRequested(object sender, EventArgs e)
        {
            _source?.Cancel();
        }
    }
}
