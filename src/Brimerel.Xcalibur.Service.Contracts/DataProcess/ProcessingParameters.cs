/*
 * Settings handed with a queued job: the injection's raw file names plus the thresholds, m/z
 * tolerance and flags of its group's parameters.
 */
namespace Brimerel.Xcalibur.Service.Contracts.DataProcess
{
    public class ProcessingParameters
    {
        public string[] RawFileNames { get; set; }

        public double ExclusionListIntensityThreshold { get; set; }

        public double InclusionListIntensityThreshold { get; set; }

        public double MzTolerance { get; set; }

        public bool AutomaticallyAddIsotopes { get; set; }

        public bool SelectPycoTemplate { get; set; }
    }
}
