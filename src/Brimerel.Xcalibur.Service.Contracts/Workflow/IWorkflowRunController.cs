/*
 * Run control for actions: the experiment, a stop-requested flag, skipping to an injection, and
 * ending the run with a status.
 */
using System;
using Brimerel.Xcalibur.Common.Models;
using Brimerel.Xcalibur.Common.Models.Experiment;

namespace Brimerel.Xcalibur.Service.Contracts.Workflow
{
    public interface IWorkflowRunController
    {
        IExperiment Experiment { get; }

        bool InjectionStopRequested { get; }

        void SkipTo(Guid injectionId);

        void Terminate(InjectionStatus status);
    }
}
