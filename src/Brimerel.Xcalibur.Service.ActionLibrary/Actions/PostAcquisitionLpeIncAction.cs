/*
 * Registers a queueable post-acquisition action under its attribute name and passes the identical
 * name to the shared base, which uses it to choose processing parameters and to tag its log
 * messages.
 */
using Brimerel.Xcalibur.Service.Contracts.Action;
using Brimerel.Xcalibur.Service.Contracts.DataProcess;
using Microsoft.Extensions.Logging;
namespace Brimerel.Xcalibur.Service.ActionLibrary
{
    [ActionAttribute("PostAcquisitionLpeIncAction")]
    public class PostAcquisitionLpeIncAction : PostAcquisitionQueueableAction
    {
        // ReSharper disable once UnusedMember.Global - called by Autofac using registration
        public PostAcquisitionLpeIncAction(IActionQueueManager actionQueueManager, ILoggerFactory loggerFactory)
            : base(actionQueueManager, "PostAcquisitionLpeIncAction", loggerFactory)
        {
        }
    }
}
