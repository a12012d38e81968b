/*
 * Sends an injection's instrument method; DoTerminate follows a cancellation.
 */
namespace Brimerel.Xcalibur.Service.Contracts.Instrument
{
    public interface IInstrumentManager
    {
        void UpdateMethod(object actionTarget);

        void DoTerminate();
    }
}
