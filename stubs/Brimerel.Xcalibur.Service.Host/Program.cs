// Stand-in for the Xcalibur acquisition service: loads the action library's Module and runs the actions
// on each injection of an experiment made from the arguments, as the service does.
// Usage: [--exhaust-after N] [+]Type[:PostActionName] ...   (+ marks an ad hoc injection)
using System;
using System.Collections.Generic;
using Autofac;
using Microsoft.Extensions.Logging;
using Brimerel.Xcalibur.Common.Models;
using Brimerel.Xcalibur.Common.Models.Experiment;
using Brimerel.Xcalibur.Common.Models.Workflow;
using Brimerel.Xcalibur.Service.Contracts.Action;
using Brimerel.Xcalibur.Service.Contracts.DataProcess;
using Brimerel.Xcalibur.Service.Contracts.Instrument;
using Brimerel.Xcalibur.Service.Contracts.Workflow;

namespace Brimerel.Xcalibur.Service.Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int? exhaustAfter = null;
            var experiment = new AcqXExperiment();
            var groupId = Guid.NewGuid();
            experiment.GroupParametersDictionary[groupId] = new AcqXGroupParameters
            {
                ProcessingParameters = new AcqXProcessingParameters
                {
                    ExclusionListIntensityThreshold = 1000,
                    InclusionListIntensityThreshold = 5000,
                    MzTolerance = 0.005,
                    AutomaticallyAddIsotopes = true,
                    SelectPycoTemplate = false
                }
            };
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--exhaust-after")
                {
                    exhaustAfter = int.Parse(args[++i]);
                    continue;
                }
                var parts = args[i].TrimStart('+').Split(':', 2);
                var name = $"Inj{experiment.Injections.Count + 1}";
                experiment.Injections.Add(new Injection
                {
                    Type = parts[0],
                    PostAction = parts.Length > 1 ? parts[1] : null,
                    IsAdhoc = args[i].StartsWith("+"),
                    GroupId = groupId,
                    InjectionName = name,
                    RawFileNameWithExtension = name + ".raw"
                });
            }

            var loggerFactory = LoggerFactory.Create(b => b.AddSimpleConsole(o => o.SingleLine = true));
            var logger = loggerFactory.CreateLogger("Service");
            var controller = new WorkflowRunController(experiment, loggerFactory);
            var builder = new ContainerBuilder();
            builder.RegisterModule<Brimerel.Xcalibur.Service.ActionLibrary.Module>();
            builder.RegisterInstance(loggerFactory).As<ILoggerFactory>();
            builder.RegisterInstance(controller).As<IWorkflowRunHost>();
            builder.RegisterType<InstrumentManager>().As<IInstrumentManager>();
            builder.Register(c => new DataProcessManager(experiment, exhaustAfter, loggerFactory)).As<IDataProcessManager>();
            builder.RegisterType<ActionQueueManager>().As<IActionQueueManager>().SingleInstance();
            using var container = builder.Build();
            var factory = container.Resolve<IActionFactory>();

            var trigger = new CancellationTrigger();
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = !controller.InjectionStopRequested; // a second Ctrl+C ends the program
                controller.Stop();
                trigger.RequestCancellation();
            };

            while (!controller.Terminated && !controller.InjectionStopRequested && controller.NextInjection < experiment.Injections.Count)
            {
                var index = controller.NextInjection++;
                var injection = (Injection)experiment.Injections[index];
                logger.LogInformation("{Injection} ({Type}) started", injection.InjectionName, injection.Type);
                var context = new ExperimentWorkflowContextBase { CurrentInjection = index, InjectionCount = experiment.Injections.Count };
                var actionNames = new List<string>
                {
                    "PrepareForPreAcquisitionAction",
                    injection.Type == "ID" ? "DefaultPreAcquisitionAction" : "InstrumentUpdateAction",
                    "DefaultDoAcquisitionAction"
                };
                if (injection.PostAction != null)
                {
                    actionNames.Add(injection.PostAction);
                }
                actionNames.Add("PostAcquisitionWaitProcessingAction");
                var failed = false;

                foreach (var actionName in actionNames)
                {
                    using var action = factory.GetAction(actionName);
                    if (action == null)
                    {
                        logger.LogError("{Injection}: no action named {Action}", injection.InjectionName, actionName);
                        continue;
                    }
                    (action.Value as IExperimentAction)?.SetController(controller);
                    action.Value.Error += (s, e) =>
                    {
                        failed = true;
                        logger.LogError("{Injection}: {Action} failed: {Message}", injection.InjectionName, actionName, e.Exception.Message);
                    };
                    action.Value.Run(injection, context, trigger);
                    if (failed)
                    {
                        break; // a failed action, such as a wait that a stop cancels, ends its injection
                    }
                }

                if (!failed && !context.PostActionProcessingIsQueued)
                {
                    injection.Status = InjectionStatus.Complete;
                }
            }

            loggerFactory.Dispose();
            Console.WriteLine($"{"Name",-6} {"Type",-12} {"Ad hoc",-7} {"Status",-9} Error details");
            foreach (Injection injection in experiment.Injections)
            {
                Console.WriteLine($"{injection.InjectionName,-6} {injection.Type,-12} {(injection.IsAdhoc ? "yes" : "no"),-7} {injection.Status,-9} {injection.ErrorDetails}");
            }
        }
    }
}
