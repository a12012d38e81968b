/*
 * Raises CancellationRequested on request but keeps no flag, so late subscribers miss earlier
 * requests.
 */
using System;

namespace Brimerel.Xcalibur.Common.Models.Workflow
{
    public class CancellationTrigger
    {
        public event EventHandler CancellationRequested;

        public void RequestCancellation()
        {
            CancellationRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
