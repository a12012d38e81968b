/*
 * Resolves an action by name as an Autofac Owned instance that the caller disposes.
 */
using Autofac.Features.OwnedInstances;
using Brimerel.Xcalibur.Common.Models.Action;

namespace Brimerel.Xcalibur.Service.Contracts.Action
{
    public interface IActionFactory
    {
        Owned<ActionBase> GetAction(string name);
    }
}
