/*
 * Registers, under its attribute name, a queueable post-acquisition action that hands that same
 * name to the shared base, where it selects the processing parameters and labels the log entries.
 */
using Brimerel.Xcalibur.Service.Contracts.Action;
using Brimerel.Xcalibur.Service.Contracts.DataProcess;
using Microsoft.Extensions.Logging;
namespace Brimerel.Xcalibur.Service.ActionLibrary
{
    [ActionAttribute("PostAcquisitionLpeExcAction")]
    public class PostAcquisitionLpeExcAction : PostAcquisitionQueueableAction
    {
        // ReSharper disable once UnusedMember.Global - called by Autofac using registration
        public PostAcquisitionLpeExcAction(IActionQueueManager actionQueueManager, ILoggerFactory loggerFactory)
            : base(actionQueueManager, "PostAcquisitionLpeExcAction", loggerFactory)
        {
        }
    }
}
