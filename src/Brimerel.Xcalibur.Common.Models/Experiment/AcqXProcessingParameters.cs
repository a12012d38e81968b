/*
 * Settings bag of intensity thresholds, m/z tolerance and two flags; there is no validation, so
 * values stay exactly as assigned.
 */
namespace Brimerel.Xcalibur.Common.Models.Experiment
{
    public class AcqXProcessingParameters
    {
        public double ExclusionListIntensityThreshold { get; set; }

        public double InclusionListIntensityThreshold { get; set; }

        public double MzTolerance { get; set; }

        public bool AutomaticallyAddIsotopes { get; set; }

        public bool SelectPycoTemplate { get; set; }
    }
}
