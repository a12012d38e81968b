/*
 * An experiment that also maps group Guids to their group parameters.
 */
using System;
using System.Collections.Generic;

namespace Brimerel.Xcalibur.Common.Models.Experiment
{
    public interface IAcqXExperiment : IExperiment
    {
        IDictionary<Guid, AcqXGroupParameters> GroupParametersDictionary { get; }
    }
}
