/*
 * Autofac module for the action library. It registers a named factory that turns an action name
 * into an owned ActionBase, registers ActionFactory as the single IActionFactory, and registers
 * every ActionBase type in this assembly that carries an ActionAttribute under that attribute's
 * name.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using Autofac;
using Brimerel.Xcalibur.Common.Models.Action;
using Brimerel.Xcalibur.Service.Contracts.Action;

namespace Brimerel.Xcalibur.Service.ActionLibrary
{
    [ExcludeFromCodeCoverage]
    public class Module : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            // Owned<T> hands disposal of the action and its dependencies to the caller of the
            // factory.
            builder.Register<System.Func<string, Autofac.Features.OwnedInstances.Owned<ActionBase>>>(c =>
            {
                var scope = c.Resolve<ILifetimeScope>();
                // ResolveOptionalNamed returns null for a name with no registration instead of
                // throwing.
                return (name) => scope.ResolveOptionalNamed<Autofac.Features.OwnedInstances.Owned<ActionBase>>(name);
            }).Named<System.Func<string, Autofac.Features.OwnedInstances.Owned<ActionBase>>>("disposable-actionFactory");

            builder.RegisterType<ActionFactory>().As<IActionFactory>().SingleInstance();

            RegisterActions(builder, Assembly.GetExecutingAssembly());
        }

        private void RegisterActions(ContainerBuilder builder, Assembly assembly)
        {
            // IsAssignableFrom also matches ActionBase itself and abstract subclasses, but only
            // types with the attribute are registered.
            var actionTypes = assembly.GetTypes().Where(t => typeof(ActionBase).IsAssignableFrom(t));
            foreach (var actionType in actionTypes)
            {
                // We cannot use AsImplementedInterfaces because we need the Action Name. So we read off the attribute
                var actionAttribute = System.Attribute.GetCustomAttributes(actionType)
                        .FirstOrDefault(a => a.GetType() == typeof(ActionAttribute)) as ActionAttribute;
                // The type comparison is exact, so a subclass of ActionAttribute is not
                // recognised. When two types share a name, Autofac resolves the last one
                // registered.
                if (actionAttribute != null)
                {
                    builder.RegisterType(actionType).Named<ActionBase>(actionAttribute.ActionName);
                }
            }
        }
    }
}
