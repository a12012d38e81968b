// Stand-in for the Xcalibur service's action queue: one background worker processes the queued jobs in order.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.Logging;
using Brimerel.Xcalibur.Common.Models;
using Brimerel.Xcalibur.Service.Contracts.DataProcess;

namespace Brimerel.Xcalibur.Service.Host
{
    public class ActionQueueManager : IActionQueueManager
    {
        private readonly BlockingCollection<ActionJob> _queue = new BlockingCollection<ActionJob>();
        private readonly List<ActionJob> _pending = new List<ActionJob>(); // waiting or running
        private readonly List<SemaphoreSlim> _allDoneSemaphores = new List<SemaphoreSlim>();
        private readonly ILogger _logger;

        public ActionQueueManager(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger("ActionQueue");
            new Thread(Work) { IsBackground = true }.Start();
        }

        public void QueueActionJob(ActionJob job)
        {
            lock (_pending)
            {
                _pending.Add(job);
            }
            _queue.Add(job);
        }

        public void WaitAllQueuedProcessingDone(SemaphoreSlim semaphore)
        {
            lock (_pending)
            {
                if (_pending.Count == 0)
                {
                    semaphore.Release();
                }
                else
                {
                    _allDoneSemaphores.Add(semaphore);
                }
            }
        }

        public void WaitPreActionDependency(IList<Guid> injectionIds, CancellationTokenSource source)
        {
            lock (_pending)
            {
                int waiting;
                while ((waiting = _pending.Count(j => injectionIds.Contains(j.Injection.Id))) > 0)
                {
                    _logger.LogInformation("Waiting for the queued processing of {Count} injection(s)", waiting);
                    Monitor.Wait(_pending, 100);
                    source.Token.ThrowIfCancellationRequested();
                }
            }
        }

        private void Work()
        {
            foreach (var job in _queue.GetConsumingEnumerable())
            {
                var parms = job.ProcessingParameters;
                _logger.LogInformation(
                    "Processing {Injection}: raw file {RawFile}, exclusion threshold {Exclusion}, inclusion threshold {Inclusion}, m/z tolerance {MzTolerance}, add isotopes {Isotopes}, Pyco template {Pyco}",
                    job.Injection.InjectionName, string.Join(";", parms.RawFileNames), parms.ExclusionListIntensityThreshold,
                    parms.InclusionListIntensityThreshold, parms.MzTolerance, parms.AutomaticallyAddIsotopes, parms.SelectPycoTemplate);
                Thread.Sleep(500); // the time processing takes
                lock (_pending)
                {
                    job.WorkflowRunController.Experiment.Injections.First(i => i.Id == job.Injection.Id).Status = InjectionStatus.Complete;
                    _pending.Remove(job);
                    if (_pending.Count == 0)
                    {
                        _allDoneSemaphores.ForEach(s => s.Release());
                        _allDoneSemaphores.Clear();
                    }
                    Monitor.PulseAll(_pending);
                }
                _logger.LogInformation("Processed {Injection}", job.Injection.InjectionName);
                job.DoneSemaphore?.Release();
            }
        }
    }
}
