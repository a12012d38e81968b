/*
 * For actions that need the run controller, handed over before Run.
 */
using Brimerel.Xcalibur.Service.Contracts.Workflow;

namespace Brimerel.Xcalibur.Service.Contracts.Action
{
    public interface IExperimentAction
    {
        void SetController(IWorkflowRunController controller);
    }
}
