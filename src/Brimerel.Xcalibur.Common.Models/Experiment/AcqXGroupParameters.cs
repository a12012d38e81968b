/*
 * Wraps one group's processing parameters; the reference may be null.
 */
namespace Brimerel.Xcalibur.Common.Models.Experiment
{
    public class AcqXGroupParameters
    {
        public AcqXProcessingParameters ProcessingParameters { get; set; }
    }
}
