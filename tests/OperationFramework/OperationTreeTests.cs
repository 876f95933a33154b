/*
 * Tests an operation graph and the view model that edits and runs it. An operation is a descriptor
 * with typed input and output ports plus a function. It is wrapped in
 * DescriptionWithFuncPairHelper, added to an OperationTree and wired with AddEdge, where the port
 * descriptor objects act as keys. Inputs left unwired are fetched and given Maybe<object> values
 * before a run, and unwired outputs hold the results afterwards. The view model exposes editors
 * for those inputs and outputs and runs the tree on command or, with AutoRun, after each edit. The
 * later tests use counters, events and blocking operations to control when concurrent runs start
 * and are cancelled.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CSharpFunctionalExtensions;
using OperationFramework;
using OperationFramework.FunctionalErrorHandling;
using OperationFramework.OperationConstructors;
using OperationFramework.OperationDescriptors;
using OperationFramework.OperationImplementations;
using OperationFrameworkWPF.ViewModel;
using OperationFrameworkWPF.ViewModel.EditorViewModels;
using Xunit;

namespace Tests.OperationFramework
{
    public class OperationTreeTests
    {
        /// <summary>
        /// The descriptor object returned here is later passed to AddEdge and compared by the
        /// tests, so callers keep the reference.
        /// </summary>
        private static OperationInOutDescriptorImpl<T> InOut<T>(string name, OperationValueTypeDescriptor<T> type) =>
            new OperationInOutDescriptorImpl<T>(name, type);

        /// <summary>
        /// A one-in, one-out operation computing 2x. The ports are passed in so the caller can wire
        /// them.
        /// </summary>
        private static DescriptionWithFuncPairHelper<double, double> Doubler(OperationInOutDescriptorImpl<double> xIn, OperationInOutDescriptorImpl<double> doubledOut) =>
            new DescriptionWithFuncPairHelper<double, double>(
                new OperationDescriptor<OperationInOutDescriptorSet<double>, OperationInOutDescriptorSet<double>>(
                    "Double", new OperationInOutDescriptorSet<double>(xIn), new OperationInOutDescriptorSet<double>(doubledOut)),
                (double x) => 2 * x);

        [Fact]
        public void Run_FeedsOutputOfOneOperationIntoTheNext()
        {
            var real = CommonValueTypeDescriptors.RealValueDescription;
            var xIn = InOut("x", real); var doubledOut = InOut("doubled", real);
            var aIn = InOut("a", real); var bIn = InOut("b", real); var sumOut = InOut("sum", real);
            var doubler = Doubler(xIn, doubledOut);
            var adder = new DescriptionWithFuncPairHelper<double, double, double>(
                new OperationDescriptor<OperationInOutDescriptorSet<double, double>, OperationInOutDescriptorSet<double>>(
                    "Add", new OperationInOutDescriptorSet<double, double>(aIn, bIn), new OperationInOutDescriptorSet<double>(sumOut)),
                (double a, double b) => a + b);

            var tree = new OperationTree();
            var first = tree.AddOperation(doubler);
            var second = tree.AddOperation(adder);
            // Wiring doubled into a makes a bound and leaves x and b as the only free inputs.
            tree.AddEdge(first, doubledOut, second, aIn);

            var unbound = tree.FetchAllUnBoundInputs().ToList();
            // Free inputs come back in the order the operations were added: the doubler's x, then
            // the adder's b.
            Assert.Equal(new[] { "x", "b" }, unbound.Select(i => i.Descriptor.Name));
            unbound[0].Value = Maybe.From<object>(3.0);
            unbound[1].Value = Maybe.From<object>(4.0);

            tree.RunSynch(CallContext.NoneCallContext);

            var result = tree.FetchAllUnBoundOutputs().Single();
            Assert.Equal("sum", result.Descriptor.Name);
            // Trace: x = 3 gives doubled = 6, which flows into a; with b = 4 the sum is 10.
            Assert.Equal(10.0, result.Value.Value);
            // The wired doubled port is the only bound intermediate, and it keeps its value of 6
            // after the run.
            Assert.Equal(6.0, tree.FetchAllBoundIntermediates().Single().Value.Value);
            // RunState is read through the interface cast on the node that AddOperation returned.
            Assert.Equal(OperationTree.RunState.Complete, ((OperationTree.IRunStateHaveingObject)second).RunState);
        }

        [Fact]
        public void Run_FailingOperationReportsItsUserFacingError()
        {
            var fileIn = InOut("file", CommonValueTypeDescriptors.fileHandleValueDescription);
            // The output type is a Result, so a failed read arrives as a value on the output and
            // not as an exception from the run.
            var textOut = InOut("text", new OperationValueTypeDescriptorImpl<Result<string, UserFacingError>>("Text"));
            var reader = new DescriptionWithFuncPairHelper<string, Result<string, UserFacingError>>(
                new OperationDescriptor<OperationInOutDescriptorSet<string>, OperationInOutDescriptorSet<Result<string, UserFacingError>>>(
                    "Read", new OperationInOutDescriptorSet<string>(fileIn),
                    new OperationInOutDescriptorSet<Result<string, UserFacingError>>(textOut)),
                (string path) => CommonErrorSets.FileAccessErrors.GetErrorsForRun(() => File.ReadAllText(path)));

            var tree = new OperationTree();
            tree.AddOperation(reader);
            // The path sits inside a GUID-named directory that does not exist, so the read fails
            // with a directory error rather than a missing-file error.
            var missing = Path.Combine(Path.GetTempPath(), "no-such-dir-" + System.Guid.NewGuid(), "missing.txt");
            tree.FetchAllUnBoundInputs().Single().Value = Maybe.From<object>(missing);

            tree.RunSynch(CallContext.NoneCallContext);

            var result = (Result<string, UserFacingError>)tree.FetchAllUnBoundOutputs().Single().Value.Value;
            Assert.True(result.IsFailure);
            // Same, not Equal: the error must point at the shared CommonErrors description
            // instance.
            Assert.Same(CommonErrors.DirectoryNotFoundError, result.Error.OwningDescription);
            Assert.Equal("Directory Not Found", result.Error.OwningDescription.ErrorTitle);
        }

        [Fact]
        public async Task TreeViewModel_EditedInputRunsIntoTheOutputEditor()
        {
            var real = CommonValueTypeDescriptors.RealValueDescription;
            var tree = new OperationTree();
            tree.AddOperation(Doubler(InOut("x", real), InOut("doubled", real)));
            // With AutoRun off, edits do not start runs; only the RunTree command does.
            var vm = new OperationFlattenedTreeViewModel(tree, new StandardEditorViewModelDispatch()) { AutoRun = false };
            // The standard dispatch gives the real-valued input a DoubleEditorViewModel.
            var input = Assert.IsType<DoubleEditorViewModel>(vm.Inputs.Single());

            // The text a TextBox hands on: invalid text is an error and clears the value.
            input.EditValue = "abc";
            Assert.True(input.HasErrors);
            Assert.Null(input.EditValue);
            input.EditValue = "3";
            Assert.False(input.HasErrors);

            // CanExecute is true once the input holds a valid value.
            Assert.True(vm.RunTree.CanExecute());
            await vm.RunTree.ExecuteAsync();

            // Input 3 doubled gives 6 in the output editor.
            Assert.Equal(6.0, vm.Outputs.Single().EditValue);
            Assert.True(vm.IsComplete);

            // Ticking Auto run runs the tree; from then on each edit runs it by itself.
            vm.AutoRun = true;
            // Switching AutoRun on starts a run, which is awaited before any edit so the edits do
            // not overlap it.
            await vm.TreeRunTaskViewModel.Task;
            // Each edit starts its own run and its task is awaited before the output is read; for
            // x = 9 the output is 18.
            for (int x = 4; x <= 9; x++)
            {
                input.EditValue = x.ToString();
                await vm.TreeRunTaskViewModel.Task;
                Assert.Equal(2.0 * x, vm.Outputs.Single().EditValue);
            }
        }

        [Fact]
        public async Task TreeViewModel_RunThatFailsIsNoLongerShownAsRunning()
        {
            // The first run's operation leaves cancel work that throws; the view model's run
            // cancels that run, and its RunAsync rethrows the failure.
            var real = CommonValueTypeDescriptors.RealValueDescription;
            var xIn = InOut("x", real); var doubledOut = InOut("doubled", real);
            var started = new ManualResetEventSlim();
            int calls = 0;
            var tree = new OperationTree();
            tree.AddOperation(new DescriptionWithFuncPairHelper<double, double>(
                new OperationDescriptor<OperationInOutDescriptorSet<double>, OperationInOutDescriptorSet<double>>(
                    "Double", new OperationInOutDescriptorSet<double>(xIn), new OperationInOutDescriptorSet<double>(doubledOut)),
                (double x, CallContext context) =>
                {
                    // Only the first call blocks; any later call returns 2x at once.
                    if (Interlocked.Increment(ref calls) == 1)
                    {
                        // Cancelling this run's token fires a callback that throws, so the
                        // cancellation itself raises an exception.
                        context.CancellationToken.Register(() => throw new InvalidOperationException());
                        started.Set();
                        // Blocks until the token is cancelled, keeping the first run in progress.
                        context.CancellationToken.WaitHandle.WaitOne();
                    }
                    return 2 * x;
                }));
            var vm = new OperationFlattenedTreeViewModel(tree, new StandardEditorViewModelDispatch()) { AutoRun = false };
            tree.FetchAllUnBoundInputs().Single().Value = Maybe.From<object>(3.0);
            // The first run is started on the tree directly, not through the view model.
            Task first = tree.RunAsync(CallContext.NoneCallContext);
            // Waits until the first run is inside the operation, so the view model's run meets it
            // in progress.
            started.Wait();

            await Assert.ThrowsAnyAsync<Exception>(() => vm.RunTree.ExecuteAsync());

            // After the failed command the view model must no longer report a run.
            Assert.False(vm.IsRunning);
            // Awaited so the first run has ended before the test returns.
            await first;
        }

        [Fact]
        public async Task TreeViewModel_EarlierRunEndingDoesNotShowLaterRunAsStopped()
        {
            // The first run waits until the second one cancels it; the second waits for the gate.
            var real = CommonValueTypeDescriptors.RealValueDescription;
            // started is released once per entry into the operation; gate holds the second run
            // until the end.
            var started = new SemaphoreSlim(0); var gate = new ManualResetEventSlim();
            int calls = 0;
            var tree = new OperationTree();
            tree.AddOperation(new DescriptionWithFuncPairHelper<double, double>(
                new OperationDescriptor<OperationInOutDescriptorSet<double>, OperationInOutDescriptorSet<double>>(
                    "Double", new OperationInOutDescriptorSet<double>(InOut("x", real)), new OperationInOutDescriptorSet<double>(InOut("doubled", real))),
                (double x, CallContext context) =>
                {
                    bool first = Interlocked.Increment(ref calls) == 1;
                    started.Release();
                    (first ? context.CancellationToken.WaitHandle : gate.WaitHandle).WaitOne(5000);
                    return 2 * x;
                }));
            var vm = new OperationFlattenedTreeViewModel(tree, new StandardEditorViewModelDispatch()) { AutoRun = false };
            tree.FetchAllUnBoundInputs().Single().Value = Maybe.From<object>(3.0);
            // Turning AutoRun on starts the first run.
            vm.AutoRun = true;
            // The first run's task is captured before RunAuto replaces it with the second.
            Task firstRun = vm.TreeRunTaskViewModel.Task;
            await started.WaitAsync();
            // Starts the second run, which cancels the first.
            vm.RunAuto();
            await started.WaitAsync();
            await firstRun;
            // Gives any late handling of the first run's end time to change IsRunning before the
            // check.
            await Task.Delay(200);

            // The second run is still held at the gate, so the view model must still show it as
            // running.
            Assert.True(vm.IsRunning);
            gate.Set();
            await vm.TreeRunTaskViewModel.Task;
        }
    }
}
