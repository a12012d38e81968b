/*
 * Empty base of the context types that processing and jobs accept.
 */
namespace Brimerel.Xcalibur.Common.Models.Workflow
{
    public class WorkflowContextBase
    {
    }
}
