/*
 * Tests of the post-acquisition actions, each run through Services on a fresh experiment whose
 * NSubstitute fakes record every call. They cover plain processing and its termination on
 * cancellation; the Reduce and Fragment actions, their exhaust types, and where an exhausted run
 * goes next (an ad hoc injection, a wash, or termination with Proceed); how a processing failure
 * shows as one Error and as ErrorDetails; the job the Lpe actions put on the queue; and how waits
 * on the last injection block until a fake releases the semaphore, while earlier injections return
 * at once.
 */
using System;
using System.Threading;
using NSubstitute;
using Xunit;
using Brimerel.Xcalibur.Common.Models;
using Brimerel.Xcalibur.Common.Models.Workflow;
using Brimerel.Xcalibur.Service.Contracts.DataProcess;

namespace Brimerel.Xcalibur.Service.ActionLibrary.Tests
{
    public class PostAcquisitionTests
    {
        [Fact]
        public void PostAcquisitionProcessesWithNoExhaustAndACancellationTerminatesProcessing()
        {
            var s = new Services();
            var injection = s.Add("QC");
            // Cancelling from inside DoProcess places the cancellation during processing, which
            // the test expects to end in exactly one DoTerminate.
            s.DataProcess.When(d => d.DoProcess(injection, Arg.Any<WorkflowContextBase>(), "None"))
                .Do(_ => s.Trigger.RequestCancellation());
            s.Run("DefaultPostAcquisitionAction", injection);
            s.DataProcess.Received(1).DoTerminate();
        }

        [Fact]
        public void ReduceProcessesByInclusionAndWhenExhaustedSkipsToTheFirstAdHocElseTerminates()
        {
            var s = new Services();
            var id = s.Add("ID");
            // With only the ID in the experiment nothing follows it to skip to, so the exhausted
            // run is expected to end with Proceed.
            s.DataProcess.IsExhausted(id, "ByInclusion").Returns(true);
            s.Run("PostAcquisitionReduceAction", id);
            s.Controller.Received(1).Terminate(InjectionStatus.Proceed);

            // Wash, then two ad hoc QCs: the skip must go to the first ad hoc, not the wash or the
            // second ad hoc.
            s.Add("Wash");
            var adhoc = s.Add("QC", isAdhoc: true);
            s.Add("QC", isAdhoc: true);
            s.Run("PostAcquisitionReduceAction", id);
            s.Controller.Received(1).SkipTo(adhoc.Id);
            // Received(2) counts both runs: each processes ByInclusion once, whether it then
            // terminates or skips.
            s.DataProcess.Received(2).DoProcess(id, Arg.Any<WorkflowContextBase>(), "ByInclusion");
        }

        [Fact]
        public void ReduceDoesNothingMoreWhenNotExhaustedOrAStopWasRequested()
        {
            var s = new Services();
            var id = s.Add("ID");
            // Not exhausted: the run must do nothing after processing.
            s.Run("PostAcquisitionReduceAction", id);
            // Exhausted this time, but a stop was requested, which must hold back both the skip
            // and the termination.
            s.Controller.InjectionStopRequested.Returns(true);
            s.DataProcess.IsExhausted(id, "ByInclusion").Returns(true);
            s.Run("PostAcquisitionReduceAction", id);
            // WithAnyArgs counts calls from both runs, so neither run may skip or terminate.
            s.Controller.DidNotReceiveWithAnyArgs().SkipTo(default);
            s.Controller.DidNotReceiveWithAnyArgs().Terminate(default);
        }

        [Fact]
        public void ReduceFailureRaisesErrorAndSetsErrorDetails()
        {
            var s = new Services();
            var id = s.Add("ID");
            s.DataProcess.When(d => d.DoProcess(id, Arg.Any<WorkflowContextBase>(), "ByInclusion"))
                .Do(_ => throw new InvalidOperationException());
            s.Run("PostAcquisitionReduceAction", id);
            Assert.IsType<InvalidOperationException>(Assert.Single(s.Errors));
            // The action writes this text into the injection itself; the fake only throws.
            Assert.Equal("Post Processing Issue", id.ErrorDetails);
        }

        [Fact]
        public void FragmentWhenExhaustedSkipsToTheLastWashElseTheFirstAdHocElseTerminates()
        {
            var s = new Services();
            var id = s.Add("ID");
            s.DataProcess.IsExhausted(id, "ByFragment").Returns(true);
            // Only the ID exists, so the exhausted run has nowhere to skip and is ended with
            // Proceed.
            s.Run("PostAcquisitionFragmentAction", id);
            s.Controller.Received(1).Terminate(InjectionStatus.Proceed);

            var adhoc = s.Add("QC", isAdhoc: true);
            // One ad hoc QC and no wash after the ID: the skip goes to the ad hoc.
            s.Run("PostAcquisitionFragmentAction", id);
            s.Controller.Received(1).SkipTo(adhoc.Id);

            s.Add("Wash");
            var lastWash = s.Add("Wash");
            // Two washes now follow the ad hoc, and the last wash wins over both the first wash
            // and the ad hoc.
            s.Run("PostAcquisitionFragmentAction", id);
            // Received matches the argument, so the earlier SkipTo(adhoc.Id) does not count here.
            s.Controller.Received(1).SkipTo(lastWash.Id);
        }

        // PostAcquisitionLpeExcAction and PostAcquisitionLpeIncAction take the one path of PostAcquisitionQueueableAction
        [Fact]
        public void LpeQueuesACopyOfTheInjectionWithItsGroupsParameters()
        {
            var s = new Services();
            var qc = s.Add("QC");
            // A later ID makes the QC not the last injection, which is why no DoneSemaphore is
            // expected below.
            s.Add("ID");
            ActionJob job = null;
            // Arg.Do captures the job handed to the fake queue so its fields can be checked.
            s.Queue.QueueActionJob(Arg.Do<ActionJob>(j => job = j));
            var context = s.Run("PostAcquisitionLpeExcAction", qc);

            Assert.True(context.PostActionProcessingIsQueued);
            // Not the same object but the same Id: the job holds a copy of the injection.
            Assert.NotSame(qc, job.Injection);
            Assert.Equal(qc.Id, job.Injection.Id);
            Assert.Equal("None", job.ExhaustType);
            Assert.Same(s.Controller, job.WorkflowRunController);
            Assert.Null(job.DoneSemaphore);
            var parms = job.ProcessingParameters;
            // The single raw file is the injection's RawFileNameWithExtension; the first injection
            // added is Inj1.
            Assert.Equal(new[] { "Inj1.raw" }, parms.RawFileNames);
            // The values set on Parameters in Services, reached through the injection's GroupId.
            Assert.Equal((1, 2, 3, true, true), (parms.ExclusionListIntensityThreshold, parms.InclusionListIntensityThreshold,
                parms.MzTolerance, parms.AutomaticallyAddIsotopes, parms.SelectPycoTemplate));
        }

        [Fact]
        public void LpeOnTheLastInjectionReturnsOnlyOnceItsJobIsDone()
        {
            var s = new Services();
            // The only injection is also the last, so the action must block on its DoneSemaphore
            // until the fake queue releases it 200 ms later.
            s.Queue.QueueActionJob(Arg.Do<ActionJob>(j => s.ReleaseLater(j.DoneSemaphore)));
            s.Run("PostAcquisitionLpeIncAction", s.Add("QC"));
            // True here shows Run returned only after the release.
            Assert.True(s.Released);
            Assert.Empty(s.Errors);
        }

        [Fact]
        public void LpeRaisesErrorForAGroupWithoutParameters()
        {
            var s = new Services();
            var qc = s.Add("QC");
            // A fresh Guid has no entry in the group dictionary, so no parameters can be found for
            // this injection.
            qc.GroupId = Guid.NewGuid();
            s.Run("PostAcquisitionLpeIncAction", qc);
            Assert.IsType<ArgumentException>(Assert.Single(s.Errors));
        }

        [Fact]
        public void WaitProcessingOnTheLastInjectionWaitsForTheQueueToBeDone()
        {
            var s = new Services();
            // The fake queue passes the semaphore to ReleaseLater instead of releasing it at once,
            // so the action truly waits.
            s.Queue.WaitAllQueuedProcessingDone(Arg.Do<SemaphoreSlim>(s.ReleaseLater));
            s.Run("PostAcquisitionWaitProcessingAction", s.Add("QC"));
            Assert.True(s.Released);
            Assert.Empty(s.Errors);
        }

        [Fact]
        public void WaitProcessingReturnsAtOnceBeforeTheLastAndFailsOnTheLastWithoutATrigger()
        {
            var s = new Services();
            var first = s.Add("QC");
            var last = s.Add("QC");
            // The first of two injections is not the last, so the action must return at once
            // without Error.
            s.Run("PostAcquisitionWaitProcessingAction", first);
            Assert.Empty(s.Errors);
            // On the last injection with no trigger the test expects one Error.
            s.Run("PostAcquisitionWaitProcessingAction", last, withTrigger: false);
            Assert.Single(s.Errors);
            // Covers both runs: neither may reach the queue's wait.
            s.Queue.DidNotReceiveWithAnyArgs().WaitAllQueuedProcessingDone(default);
        }
    }
}
