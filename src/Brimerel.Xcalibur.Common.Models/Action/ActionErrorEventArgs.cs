/*
 * Carries the exception caught by ActionBase.Run to Error event handlers.
 */
using System;

namespace Brimerel.Xcalibur.Common.Models.Action
{
    public class ActionErrorEventArgs : EventArgs
    {
        public ActionErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }
}
