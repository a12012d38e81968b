/*
 * Base class for workflow actions. Callers invoke Run, which calls the subclass's Execute and
 * turns any exception into an Error event instead of letting it propagate.
 */
using System;
using Microsoft.Extensions.Logging;
using Brimerel.Xcalibur.Common.Models.Workflow;

namespace Brimerel.Xcalibur.Common.Models.Action
{
    public abstract class ActionBase : IDisposable
    {
        protected ActionBase(ILoggerFactory loggerFactory, string name)
        {
            // Logger stays null when no factory is passed, so subclasses must use Logger?. before
            // logging.
            Logger = loggerFactory?.CreateLogger(name);
        }

        protected ILogger Logger { get; }

        public event EventHandler<ActionErrorEventArgs> Error;

        public void Run(object actionTarget, WorkflowContextBase context, CancellationTrigger cancellationTrigger = null)
        {
            try
            {
                Execute(actionTarget, context, cancellationTrigger);
            }
            catch (Exception ex)
            {
                // If nothing is subscribed to Error, the exception is dropped here and Run returns
                // normally.
                RaiseError(new ActionErrorEventArgs(ex));
            }
        }

        protected abstract void Execute(object actionTarget, WorkflowContextBase context, CancellationTrigger cancellationTrigger = null);

        protected void RaiseError(ActionErrorEventArgs e)
        {
            Error?.Invoke(this, e);
        }

        public virtual void Dispose()
        {
        }
    }
}
