/*
 * Tests of the actions that run before and during acquisition, each through Services on a fresh
 * experiment. They check the plain acquisition step; the instrument method update with its
 * cancellation and failure paths; which earlier QC and MatrixBlank injections
 * DefaultPreAcquisitionAction waits on before an ID and which errors it lets pass; and how
 * PrepareForPreAcquisitionAction holds an ID until earlier injections with post-actions are
 * Complete, or until the trigger cancels the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NSubstitute;
using Xunit;
using Brimerel.Xcalibur.Common.Models;
using Brimerel.Xcalibur.Common.Models.Exceptions;

namespace Brimerel.Xcalibur.Service.ActionLibrary.Tests
{
    public class PreAcquisitionTests
    {
        [Fact]
        public void DoAcquisitionRunsWithoutError()
        {
            var s = new Services();
            s.Run("DefaultDoAcquisitionAction", s.Add("QC"));
            Assert.Empty(s.Errors);
        }

        [Fact]
        public void InstrumentUpdateSendsTheMethodAndACancellationTerminatesTheInstrument()
        {
            var s = new Services();
            var injection = s.Add("QC");
            // Cancelling during UpdateMethod must end in one DoTerminate on the instrument and
            // still raise no Error.
            s.Instrument.When(i => i.UpdateMethod(injection)).Do(_ => s.Trigger.RequestCancellation());
            s.Run("InstrumentUpdateAction", injection);
            s.Instrument.Received(1).DoTerminate();
            Assert.Empty(s.Errors);
        }

        [Fact]
        public void InstrumentUpdateFailureRaisesErrorAndSetsErrorDetails()
        {
            var s = new Services();
            var injection = s.Add("QC");
            s.Instrument.When(i => i.UpdateMethod(injection)).Throw(new InvalidOperationException());
            s.Run("InstrumentUpdateAction", injection);
            Assert.IsType<InvalidOperationException>(Assert.Single(s.Errors));
            // The action, not the fake, writes this text into the injection.
            Assert.Equal("Method update failed", injection.ErrorDetails);
        }

        [Fact]
        public void PreAcquisitionWaitsForTheQcAndMatrixBlanksSinceThePreviousIdThenUpdatesTheMethod()
        {
            var s = new Services();
            // Order: MatrixBlank, Wash, QC, ID, QC, ID, ID; each ID waits on the QCs and
            // MatrixBlanks since the previous ID, never on the Wash.
            var blank = s.Add("MatrixBlank");
            s.Add("Wash");
            var qc = s.Add("QC");
            var firstId = s.Add("ID");
            var laterQc = s.Add("QC");
            var secondId = s.Add("ID");
            var thirdId = s.Add("ID");

            s.Run("DefaultPreAcquisitionAction", firstId);
            s.Run("DefaultPreAcquisitionAction", secondId);
            s.Run("DefaultPreAcquisitionAction", thirdId);

            // The cast works because WaitPreActionDependency is the only queue call here; its
            // first argument is the list of Guids waited on.
            var waits = s.Queue.ReceivedCalls().Select(c => (IList<Guid>)c.GetArguments()[0]).ToList();
            // Two waits for three IDs: thirdId directly follows an ID, so it has nothing to wait
            // on and makes no call.
            Assert.Equal(2, waits.Count);
            // Waited on in experiment order, with the Wash between them left out.
            Assert.Equal(new[] { blank.Id, qc.Id }, waits[0]);
            Assert.Equal(new[] { laterQc.Id }, waits[1]);
            // Received(1) matches thirdId alone; the updates for the other IDs are not counted
            // here.
            s.Instrument.Received(1).UpdateMethod(thirdId);
            Assert.Empty(s.Errors);
        }

        [Fact]
        public void PreAcquisitionLetsAUserErrorPassAndRaisesAnyOtherOrANonIdInjection()
        {
            var s = new Services();
            var id = s.Add("ID");
            Exception failure = new XcsUserErrorException("user");
            // The lambda reads failure when it runs, so reassigning it below changes what the next
            // UpdateMethod throws.
            s.Instrument.When(i => i.UpdateMethod(id)).Do(_ => throw failure);
            s.Run("DefaultPreAcquisitionAction", id);
            // An XcsUserErrorException raises no Error.
            Assert.Empty(s.Errors);

            failure = new InvalidOperationException();
            s.Run("DefaultPreAcquisitionAction", id);
            // Any other exception is raised as Error.
            Assert.IsType<InvalidOperationException>(Assert.Single(s.Errors));

            s.Run("DefaultPreAcquisitionAction", s.Add("QC"));
            // A QC given to this action also raises Error, the second one.
            Assert.Equal(2, s.Errors.Count);
        }

        [Fact]
        public void PrepareHoldsAnIdUntilEveryEarlierQcMatrixBlankAndIdWithAPostActionIsCompleteOrTheRunIsCancelled()
        {
            var s = new Services();
            // Before the current ID: a Complete QC with a post-action, a MatrixBlank and an ID
            // whose post-actions are pending, a Wash with a post-action and a QC without one.
            s.Add("QC", "PostAcquisitionLpeIncAction").Status = InjectionStatus.Complete;
            var blank = s.Add("MatrixBlank", "PostAcquisitionLpeExcAction");
            var id = s.Add("ID", "PostAcquisitionReduceAction");
            s.Add("Wash", "DefaultPostAcquisitionAction");
            s.Add("QC");
            var current = s.Add("ID");

            // The appended QC is not held, so its run ends well within 5 s.
            Assert.True(Task.Run(() => s.Run("PrepareForPreAcquisitionAction", s.Add("QC"))).Wait(5000));
            // its own thread, so that it is waiting, and listening to the trigger, when the run is cancelled
            var cancelled = Task.Factory.StartNew(() => s.Run("PrepareForPreAcquisitionAction", current), TaskCreationOptions.LongRunning);
            // Still waiting after 200 ms, since the blank and the ID are not Complete.
            Assert.False(cancelled.Wait(200));
            s.Trigger.RequestCancellation();
            Assert.True(cancelled.Wait(5000));
            // IsAssignableFrom also accepts subtypes of OperationCanceledException.
            Assert.IsAssignableFrom<OperationCanceledException>(Assert.Single(s.Errors));
            var prepare = Task.Run(() => s.Run("PrepareForPreAcquisitionAction", current));
            Assert.False(prepare.Wait(200));
            blank.Status = InjectionStatus.Complete;
            // The blank alone is not enough while the earlier ID with a post-action is pending.
            Assert.False(prepare.Wait(200));
            id.Status = InjectionStatus.Complete;
            // Finishes with the Wash still not Complete, so it is never waited on, nor is the QC
            // without a post-action.
            Assert.True(prepare.Wait(5000));
        }
    }
}
