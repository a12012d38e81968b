using System;
using System.Collections.Generic;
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

        public Services()
        {
            Controller.Experiment.Returns(Experiment);
            var host = Substitute.For<IWorkflowRunHost>();
            host.Controller.Returns(Controller);
            var builder = new ContainerBuilder();
            builder.RegisterModule<Module>();
            builder.RegisterInstance(NullLoggerFactory.Instance).As<ILoggerFactory>();
            builder.RegisterInstance(Instrument);
            builder.RegisterInstance(DataProcess);
            builder.RegisterInstance(Queue);
            builder.RegisterInstance(host);
            Factory = builder.Build().Resolve<IActionFactory>();
        }
    }
}
