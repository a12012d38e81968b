/*
 * Builds an Autofac container from the library's Module, with NSubstitute fakes for the
 * instrument, data processing, action queue and workflow host, around an AcqXExperiment that the
 * fake controller returns. Tests first add injections in order with Add; Run then resolves an
 * action by name, hands it the controller, records every Error in Errors and runs it on a context
 * built from the injection's index. ReleaseLater imitates a delayed semaphore release and records
 * it in Released.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using NSubstitute;
using Brimerel.Xcalibur.Common.Models.Experiment;
using Brimerel.Xcalibur.Common.Models.Workflow;
using Brimerel.Xcalibur.Service.Contracts.Action;
using Brimerel.Xcalibur.Service.Contracts.DataProcess;
using Brimerel.Xcalibur.Service.Contracts.Instrument;
using Brimerel.Xcalibur.Service.Contracts.Workflow;

namespace Brimerel.Xcalibur.Service.ActionLibrary.Tests
{
    // The service's side: the library's Module in a container, with recording fakes for the parts it hands the actions
    public class Services
    {
        public IInstrumentManager Instrument { get; } = Substitute.For<IInstrumentManager>();
        public IDataProcessManager DataProcess { get; } = Substitute.For<IDataProcessManager>();
        public IActionQueueManager Queue { get; } = Substitute.For<IActionQueueManager>();
        public IWorkflowRunController Controller { get; } = Substitute.For<IWorkflowRunController>();
        public AcqXExperiment Experiment { get; } = new AcqXExperiment();
        public IActionFactory Factory { get; }
        public List<Exception> Errors { get; } = new List<Exception>();
        /// <summary>
        /// One instance per Services, passed to every Run unless withTrigger is false.
        /// </summary>
        public CancellationTrigger Trigger { get; } = new CancellationTrigger();
        /// <summary>
        /// The group every injection from Add carries; its parameters are registered in the
        /// constructor.
        /// </summary>
        public Guid GroupId { get; } = Guid.NewGuid();
        /// <summary>
        /// Set just before the release, so a test seeing it true after Run knows the release came
        /// first.
        /// </summary>
        public bool Released { get; private set; }
        public AcqXProcessingParameters Parameters { get; } = new AcqXProcessingParameters
        {
            ExclusionListIntensityThreshold = 1, InclusionListIntensityThreshold = 2, MzTolerance = 3,
            AutomaticallyAddIsotopes = true, SelectPycoTemplate = true
        };

        public Services()
        {
            // Makes the fake controller return the experiment that Add fills.
            Controller.Experiment.Returns(Experiment);
            // Only this group has parameters; an injection given another GroupId finds no entry.
            Experiment.GroupParametersDictionary[GroupId] = new AcqXGroupParameters { ProcessingParameters = Parameters };
            var host = Substitute.For<IWorkflowRunHost>();
            host.Controller.Returns(Controller);
            var builder = new ContainerBuilder();
            builder.RegisterModule<Module>();
            builder.RegisterInstance(NullLoggerFactory.Instance).As<ILoggerFactory>();
            // RegisterInstance without As registers each fake under the interface type its
            // property declares.
            builder.RegisterInstance(Instrument);
            builder.RegisterInstance(DataProcess);
            builder.RegisterInstance(Queue);
            builder.RegisterInstance(host);
            Factory = builder.Build().Resolve<IActionFactory>();
        }

        public Injection Add(string type, string postAction = null, bool isAdhoc = false)
        {
            // Names follow position: the first injection is Inj1 with raw file Inj1.raw.
            var name = $"Inj{Experiment.Injections.Count + 1}";
            var injection = new Injection
            {
                Type = type, PostAction = postAction, IsAdhoc = isAdhoc, GroupId = GroupId,
                InjectionName = name, RawFileNameWithExtension = name + ".raw"
            };
            Experiment.Injections.Add(injection);
            return injection;
        }

        // Releases the semaphore a little later, as the queue manager does once processing is done
        public void ReleaseLater(SemaphoreSlim semaphore)
        {
            // On a pool thread, so the semaphore can be released while the test's thread is
            // blocked in Run waiting on it.
            Task.Run(() =>
            {
                Thread.Sleep(200);
                Released = true;
                semaphore.Release();
            });
        }

        // Runs the action as the service does, on a context for the injection's place in the experiment
        public ExperimentWorkflowContextBase Run(string actionName, Injection injection, bool withTrigger = true)
        {
            // The index is -1 for an injection not in the experiment; InjectionCount is taken now,
            // so injections added later are not counted.
            var context = new ExperimentWorkflowContextBase
            {
                CurrentInjection = Experiment.Injections.IndexOf(injection), InjectionCount = Experiment.Injections.Count
            };
            // The action is disposed once Run returns.
            using var action = Factory.GetAction(actionName);
            (action.Value as IExperimentAction)?.SetController(Controller);
            // Every Error is collected, so a test can count them across several runs.
            action.Value.Error += (s, e) => Errors.Add(e.Exception);
            // Passing null for the trigger runs the action with nothing to cancel it.
            action.Value.Run(injection, context, withTrigger ? Trigger : null);
            return context;
        }
    }
}
