/*
 * Mutable injection record that implements IInjection and adds name, raw file and error fields.
 * The copy constructor copies all nine properties one by one.
 */
using System;

namespace Brimerel.Xcalibur.Common.Models.Experiment
{
    public class Injection : IInjection
    {
        public Injection()
        {
        }

        public Injection(Injection other)
        {
            // The copy keeps other's Id instead of a new Guid, and a null other throws
            // NullReferenceException.
            Id = other.Id;
            Type = other.Type;
            IsAdhoc = other.IsAdhoc;
            GroupId = other.GroupId;
            PostAction = other.PostAction;
            Status = other.Status;
            InjectionName = other.InjectionName;
            RawFileNameWithExtension = other.RawFileNameWithExtension;
            ErrorDetails = other.ErrorDetails;
        }

        /// <summary>
        /// Each instance made with the parameterless constructor gets a fresh Guid, which the copy
        /// constructor then overwrites.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();

        public string Type { get; set; }

        public bool IsAdhoc { get; set; }

        public Guid GroupId { get; set; }

        public string PostAction { get; set; }

        public InjectionStatus Status { get; set; }

        public string InjectionName { get; set; }

        public string RawFileNameWithExtension { get; set; }

        public string ErrorDetails { get; set; }

        public static void SetErrorDetails(Injection injection, string errorDetails)
        {
            injection.ErrorDetails = errorDetails;
        }
    }
}
