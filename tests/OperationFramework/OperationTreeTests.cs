using System.IO;
using System.Linq;
using CSharpFunctionalExtensions;
using OperationFramework;
using OperationFramework.FunctionalErrorHandling;
using OperationFramework.OperationConstructors;
using OperationFramework.OperationDescriptors;
using OperationFramework.OperationImplementations;
using Xunit;

namespace Tests.OperationFramework
{
    public class OperationTreeTests
    {
        private static OperationInOutDescriptorImpl<T> InOut<T>(string name, OperationValueTypeDescriptor<T> type) =>
            new OperationInOutDescriptorImpl<T>(name, type);

        [Fact]
        public void Run_FeedsOutputOfOneOperationIntoTheNext()
        {
            var real = CommonValueTypeDescriptors.RealValueDescription;
            var xIn = InOut("x", real); var doubledOut = InOut("doubled", real);
            var aIn = InOut("a", real); var bIn = InOut("b", real); var sumOut = InOut("sum", real);
            var doubler = new DescriptionWithFuncPairHelper<double, double>(
                new OperationDescriptor<OperationInOutDescriptorSet<double>, OperationInOutDescriptorSet<double>>(
                    "Double", new OperationInOutDescriptorSet<double>(xIn), new OperationInOutDescriptorSet<double>(doubledOut)),
                (double x) => 2 * x);
            var adder = new DescriptionWithFuncPairHelper<double, double, double>(
                new OperationDescriptor<OperationInOutDescriptorSet<double, double>, OperationInOutDescriptorSet<double>>(
                    "Add", new OperationInOutDescriptorSet<double, double>(aIn, bIn), new OperationInOutDescriptorSet<double>(sumOut)),
                (double a, double b) => a + b);

            var tree = new OperationTree();
            var first = tree.AddOperation(doubler);
            var second = tree.AddOperation(adder);
            tree.AddEdge(first, doubledOut, second, aIn);

            var unbound = tree.FetchAllUnBoundInputs().ToList();
            Assert.Equal(new[] { "x", "b" }, unbound.Select(i => i.Descriptor.Name));
            unbound[0].Value = Maybe.From<object>(3.0);
            unbound[1].Value = Maybe.From<object>(4.0);

            tree.RunSynch(CallContext.NoneCallContext);

            var result = tree.FetchAllUnBoundOutputs().Single();
            Assert.Equal("sum", result.Descriptor.Name);
            Assert.Equal(10.0, result.Value.Value);
            Assert.Equal(6.0, tree.FetchAllBoundIntermediates().Single().Value.Value);
            Assert.Equal(OperationTree.RunState.Complete, ((OperationTree.IRunStateHaveingObject)second).RunState);
        }

        [Fact]
        public void Run_FailingOperationReportsItsUserFacingError()
        {
            var fileIn = InOut("file", CommonValueTypeDescriptors.fileHandleValueDescription);
            var textOut = InOut("text", new OperationValueTypeDescriptorImpl<Result<string, UserFacingError>>("Text"));
            var reader = new DescriptionWithFuncPairHelper<string, Result<string, UserFacingError>>(
                new OperationDescriptor<OperationInOutDescriptorSet<string>, OperationInOutDescriptorSet<Result<string, UserFacingError>>>(
                    "Read", new OperationInOutDescriptorSet<string>(fileIn),
                    new OperationInOutDescriptorSet<Result<string, UserFacingError>>(textOut)),
                (string path) => CommonErrorSets.FileAccessErrors.GetErrorsForRun(() => File.ReadAllText(path)));

            var tree = new OperationTree();
            tree.AddOperation(reader);
            var missing = Path.Combine(Path.GetTempPath(), "no-such-dir-" + System.Guid.NewGuid(), "missing.txt");
            tree.FetchAllUnBoundInputs().Single().Value = Maybe.From<object>(missing);

            tree.RunSynch(CallContext.NoneCallContext);

            var result = (Result<string, UserFacingError>)tree.FetchAllUnBoundOutputs().Single().Value.Value;
            Assert.True(result.IsFailure);
            Assert.Same(CommonErrors.DirectoryNotFoundError, result.Error.OwningDescription);
            Assert.Equal("Directory Not Found", result.Error.OwningDescription.ErrorTitle);
        }
    }
}
