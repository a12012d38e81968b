/*
 * One queued post-acquisition processing request: a copy of the injection, its context and exhaust
 * type, the processing parameters, the controller whose experiment holds the injection, and an
 * optional semaphore released when the job is done.
 */
using System.Threading;
using Brimerel.Xcalibur.Common.Models.Experiment;
using Brimerel.Xcalibur.Common.Models.Workflow;
using Brimerel.Xcalibur.Service.Contracts.Workflow;

namespace Brimerel.Xcalibur.Service.Contracts.DataProcess
{
    public class ActionJob
    {
        public Injection Injection { get; set; }

        public WorkflowContextBase Context { get; set; }

        public string ExhaustType { get; set; }

        public ProcessingParameters ProcessingParameters { get; set; }

        public IWorkflowRunController WorkflowRunController { get; set; }

        public SemaphoreSlim DoneSemaphore { get; set; }
    }
}
