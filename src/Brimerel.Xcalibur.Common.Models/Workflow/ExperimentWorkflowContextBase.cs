/*
 * Context for one injection's actions: injection count, user-error delays, and a flag set once
 * post-processing is queued.
 */
namespace Brimerel.Xcalibur.Common.Models.Workflow
{
    public class ExperimentWorkflowContextBase : CommonContext
    {
        public int InjectionCount { get; set; }

        public int PreAcquisitionUserErrorDelay { get; set; }

        public int PostAcquisitionUserErrorDelay { get; set; }

        public bool PostActionProcessingIsQueued { get; set; }
    }
}
