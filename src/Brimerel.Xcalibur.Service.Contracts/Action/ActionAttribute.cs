/*
 * Class-only attribute naming an action; the name is stored as given, null included.
 */
using System;

namespace Brimerel.Xcalibur.Service.Contracts.Action
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActionAttribute : Attribute
    {
        public ActionAttribute(string actionName)
        {
            ActionName = actionName;
        }

        public string ActionName { get; }
    }
}
