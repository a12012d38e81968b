// Stand-in for the mass spectrometer, which the Xcalibur service drives: it only logs what it is sent.
using Microsoft.Extensions.Logging;
using Brimerel.Xcalibur.Common.Models.Experiment;
using Brimerel.Xcalibur.Service.Contracts.Instrument;

namespace Brimerel.Xcalibur.Service.Host
{
    public class InstrumentManager : IInstrumentManager
    {
        private readonly ILogger _logger;

        public InstrumentManager(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger("Instrument");
        }

        public void UpdateMethod(object actionTarget)
        {
            _logger.LogInformation("Sending the instrument method of {Injection}", ((Injection)actionTarget).InjectionName);
        }

        public void DoTerminate()
        {
            _logger.LogInformation("Instrument terminated");
        }
    }
}
