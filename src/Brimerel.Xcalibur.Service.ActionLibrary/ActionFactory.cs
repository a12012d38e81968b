/*
 * Resolves the named Autofac delegate once at construction and then creates actions by name
 * through it, each wrapped in Owned so the caller controls disposal of the action and its
 * dependencies.
 */
using Brimerel.Xcalibur.Common.Models.Action;
using Autofac;
using System.Diagnostics.CodeAnalysis;
using Brimerel.Xcalibur.Service.Contracts.Action;
using Autofac.Features.OwnedInstances;

namespace Brimerel.Xcalibur.Service.ActionLibrary
{
    [ExcludeFromCodeCoverage]
    internal class ActionFactory : IActionFactory
    {
        private readonly System.Func<string, Owned<ActionBase>> _factory;

        public ActionFactory(ILifetimeScope scope)
        {
            _factory = scope.ResolveNamed<System.Func<string, Owned<ActionBase>>>("disposable-actionFactory");
        }

        public Owned<ActionBase> GetAction(string name)
        {
            // Null, empty or whitespace names return null without calling the delegate, so callers
            // must check the result.
            return !string.IsNullOrWhiteSpace(name) ? _factory(name) : null;
        }
    }
}
