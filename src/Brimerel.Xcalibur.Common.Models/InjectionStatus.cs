/*
 * Two states; a new Injection starts at Proceed, the default value.
 */
namespace Brimerel.Xcalibur.Common.Models
{
    public enum InjectionStatus
    {
        Proceed,
        Complete
    }
}
