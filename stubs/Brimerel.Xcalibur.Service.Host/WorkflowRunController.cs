// Stand-in for the Xcalibur service's run controller: it holds the experiment and the order of the run.
using System;
using System.Linq;
using Microsoft.Extensions.Logging;
using Brimerel.Xcalibur.Common.Models;
using Brimerel.Xcalibur.Common.Models.Experiment;
using Brimerel.Xcalibur.Service.Contracts.Workflow;

namespace Brimerel.Xcalibur.Service.Host
{
    public class WorkflowRunController : IWorkflowRunController, IWorkflowRunHost
    {
        private readonly ILogger _logger;

        public WorkflowRunController(IExperiment experiment, ILoggerFactory loggerFactory)
        {
            Experiment = experiment;
            _logger = loggerFactory.CreateLogger("WorkflowRun");
        }

        public IExperiment Experiment { get; }

        public bool InjectionStopRequested { get; private set; }

        public int NextInjection { get; set; }

        public bool Terminated { get; private set; }

        public IWorkflowRunController Controller => this;

        public void SkipTo(Guid injectionId)
        {
            NextInjection = Experiment.Injections.IndexOf(Experiment.Injections.First(i => i.Id == injectionId));
            _logger.LogInformation("Skipping to injection {Index}", NextInjection + 1);
        }

        public void Terminate(InjectionStatus status)
        {
            Terminated = true;
            _logger.LogInformation("Run terminated after this injection, status {Status}", status);
        }

        public void Stop()
        {
            InjectionStopRequested = true;
            _logger.LogInformation("Stop requested");
        }
    }
}
