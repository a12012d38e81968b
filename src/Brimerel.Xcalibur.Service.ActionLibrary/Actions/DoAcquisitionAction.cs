/*
 * Registers, under its attribute name, an action whose only effect is one information log entry;
 * it ignores the target, the context and the cancellation trigger it is given.
 */
using Microsoft.Extensions.Logging;
using Brimerel.Xcalibur.Common.Models.Action;
using Brimerel.Xcalibur.Common.Models.Workflow;
using Brimerel.Xcalibur.Service.Contracts.Action;

namespace Brimerel.Xcalibur.Service.ActionLibrary
{
    [ActionAttribute("DefaultDoAcquisitionAction")]
    // ReSharper disable once UnusedMember.Global - Service Host uses Reflection to call 
    public class DoAcquisitionAction : ActionBase
    {
        #region Overrides of ActionBase

        public DoAcquisitionAction(ILoggerFactory loggerFactory)
            : base(loggerFactory, "DoAcquisitionAction")
        {
        }

        protected override void Execute(object actionTarget, WorkflowContextBase context,
            CancellationTrigger cancellationTrigger = null)
        {
            // The null-conditional call means a missing logger simply skips the entry instead of
            // throwing.
            Logger?.LogInformation("Action: DoAcquisitionAction executed");
        }

        #endregion
    }
}
