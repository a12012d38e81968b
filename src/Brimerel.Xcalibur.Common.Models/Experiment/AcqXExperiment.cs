/*
 * Holds an experiment's injections and per-group parameters keyed by Guid; both collections start
 * empty and are never replaced.
 */
using System;
using System.Collections.Generic;

namespace Brimerel.Xcalibur.Common.Models.Experiment
{
    public class AcqXExperiment : IAcqXExperiment
    {
        public IList<IInjection> Injections { get; } = new List<IInjection>();

        public IDictionary<Guid, AcqXGroupParameters> GroupParametersDictionary { get; } =
            new Dictionary<Guid, AcqXGroupParameters>();
    }
}
