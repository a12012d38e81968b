// Stand-in for the Xcalibur service's data processing: it logs each request, and the lists that "ByInclusion"
// and "ByFragment" processing reduce run out at the Nth ID injection of the experiment (--exhaust-after N).
using System;
using System.Linq;
using Microsoft.Extensions.Logging;
using Brimerel.Xcalibur.Common.Models.Experiment;
using Brimerel.Xcalibur.Common.Models.Workflow;
using Brimerel.Xcalibur.Service.Contracts.DataProcess;

namespace Brimerel.Xcalibur.Service.Host
{
    public class DataProcessManager : IDataProcessManager
    {
        private readonly IExperiment _experiment;
        private readonly int? _exhaustAfter;
        private readonly ILogger _logger;

        public DataProcessManager(IExperiment experiment, int? exhaustAfter, ILoggerFactory loggerFactory)
        {
            _experiment = experiment;
            _exhaustAfter = exhaustAfter;
            _logger = loggerFactory.CreateLogger("DataProcess");
        }

        public event EventHandler ProcessComplete;

        public void DoProcess(object actionTarget, WorkflowContextBase context, string exhaustType)
        {
            _logger.LogInformation("Processing {Injection}, exhaust type {ExhaustType}", ((Injection)actionTarget).InjectionName, exhaustType);
            ProcessComplete?.Invoke(this, EventArgs.Empty);
        }

        public bool IsExhausted(object actionTarget, string exhaustType)
        {
            if (_exhaustAfter == null || (exhaustType != "ByInclusion" && exhaustType != "ByFragment"))
            {
                return false;
            }

            var index = _experiment.Injections.IndexOf((IInjection)actionTarget);
            return _experiment.Injections.Take(index + 1).Count(i => i.Type == "ID") >= _exhaustAfter;
        }

        public void DoTerminate()
        {
            _logger.LogInformation("Data processing terminated");
        }
    }
}
