/*
 * Workflow context holding the current injection's index in the experiment.
 */
namespace Brimerel.Xcalibur.Common.Models.Workflow
{
    public class CommonContext : WorkflowContextBase
    {
        public int CurrentInjection { get; set; }
    }
}
