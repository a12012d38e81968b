/*
 * Checks that the factory from Services resolves every action name the library offers to a
 * non-null action, and gives null for a blank or an unknown name.
 */
using Xunit;

namespace Brimerel.Xcalibur.Service.ActionLibrary.Tests
{
    public class ActionFactoryTests
    {
        [Fact]
        public void GivesEveryActionByItsNameAndNullForBlankOrUnknown()
        {
            var factory = new Services().Factory;
            foreach (var name in new[]
            {
                "PrepareForPreAcquisitionAction", "DefaultPreAcquisitionAction", "InstrumentUpdateAction",
                "DefaultDoAcquisitionAction", "DefaultPostAcquisitionAction", "PostAcquisitionReduceAction",
                "PostAcquisitionFragmentAction", "PostAcquisitionLpeExcAction", "PostAcquisitionLpeIncAction",
                "PostAcquisitionWaitProcessingAction"
            })
            {
                using var action = factory.GetAction(name);
                // The ?. makes a null action fail this assertion instead of throwing
                // NullReferenceException.
                Assert.NotNull(action?.Value);
            }

            // A name of only whitespace gives null, like an unknown name.
            Assert.Null(factory.GetAction(" "));
            Assert.Null(factory.GetAction("NoSuchAction"));
        }
    }
}
