/*
 * The experiment's injections, an ordered list that contexts index into.
 */
using System.Collections.Generic;

namespace Brimerel.Xcalibur.Common.Models.Experiment
{
    public interface IExperiment
    {
        IList<IInjection> Injections { get; }
    }
}
