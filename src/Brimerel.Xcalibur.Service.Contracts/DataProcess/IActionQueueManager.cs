using System;
using System.Collections.Generic;
using System.Threading;

namespace Brimerel.Xcalibur.Service.Contracts.DataProcess
{
    public interface IActionQueueManager
    {
        void QueueActionJob(ActionJob job);

        // Returns at once; the semaphore is released once no queued job is left
        void WaitAllQueuedProcessingDone(SemaphoreSlim semaphore);

        // Blocks until the queued processing of those injections is done, or the source is cancelled
        void WaitPreActionDependency(IList<Guid> injectionIds, CancellationTokenSource source);
    }
}
