/*
 * Read view of an injection where only Status is writable through this interface.
 */
using System;

namespace Brimerel.Xcalibur.Common.Models.Experiment
{
    public interface IInjection
    {
        Guid Id { get; }

        string Type { get; }

        bool IsAdhoc { get; }

        Guid GroupId { get; }

        string PostAction { get; }

        InjectionStatus Status { get; set; }
    }
}
