/*
 * Exposes the run controller to the container the actions are built in.
 */
namespace Brimerel.Xcalibur.Service.Contracts.Workflow
{
    public interface IWorkflowRunHost
    {
        IWorkflowRunController Controller { get; }
    }
}
