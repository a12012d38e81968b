/*
 * Processes one injection under an exhaust type such as None, ByInclusion or ByFragment, reports
 * exhaustion, and is terminated on cancellation.
 */
using System;
using Brimerel.Xcalibur.Common.Models.Workflow;

namespace Brimerel.Xcalibur.Service.Contracts.DataProcess
{
    public interface IDataProcessManager
    {
        event EventHandler ProcessComplete;

        void DoProcess(object actionTarget, WorkflowContextBase context, string exhaustType);

        bool IsExhausted(object actionTarget, string exhaustType);

        void DoTerminate();
    }
}
