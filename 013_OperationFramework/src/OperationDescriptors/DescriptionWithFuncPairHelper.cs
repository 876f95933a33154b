/*
 * Binds an operation's descriptor to the function that carries it out, for one, two or three
 * inputs and one output. The typed constructors accept a function with a CallContext, with a
 * CancellationToken or with neither. The last two are adapted through Convert into the CallContext
 * form, so only that form is stored. The untyped interface view turns the function into one that
 * takes its inputs as a sequence of objects, so a caller can run any operation without knowing its
 * types. Inputs in that sequence must come in the same order as the descriptor set's parameters.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace OperationFramework.OperationDescriptors
{
    public sealed class DescriptionWithFuncPairHelper<I1,O1> : DescriptionWithFuncPairHelper
    {
        /// <summary>
        /// This is the form every other constructor ends at; the descriptor and function are stored
        /// without checks.
        /// </summary>
        public DescriptionWithFuncPairHelper(OperationDescriptor<OperationInOutDescriptorSet<I1>,OperationInOutDescriptorSet<O1>> operationDescrition,
            Func<I1,CallContext,O1> operationFunction) {
            this.operationDescrition=operationDescrition;
            this.operationFunction=operationFunction;

        }

        /// <summary>
        /// The plain function is adapted through Convert into the CallContext form used by the
        /// stored function.
        /// </summary>
        public DescriptionWithFuncPairHelper(OperationDescriptor<OperationInOutDescriptorSet<I1>,OperationInOutDescriptorSet<O1>> operationDescrition,
            Func<I1,O1> operationFunction) : this(operationDescrition,operationFunction.Convert()) {

        }

        public DescriptionWithFuncPairHelper(OperationDescriptor<OperationInOutDescriptorSet<I1>,OperationInOutDescriptorSet<O1>> operationDescrition,
            Func<I1,CancellationToken,O1> operationFunction) : this(operationDescrition,operationFunction.Convert()) {

        }

        /// <summary>
        /// The member name keeps its spelling because the interface declares the same name.
        /// </summary>
        public OperationDescriptor<OperationInOutDescriptorSet<I1>,OperationInOutDescriptorSet<O1>> operationDescrition { get; }

        OperationDescriptor DescriptionWithFuncPairHelper.operationDescrition => operationDescrition;

        public Func<I1,CallContext,O1> operationFunction { get; }

        /// <summary>
        /// Builds a new delegate on each read. It reads the first item of the sequence and casts it
        /// to I1, so a wrong type throws InvalidCastException, and any extra items are ignored. The
        /// result is returned as object, which boxes value types.
        /// </summary>
        Func<IEnumerable<object>,CallContext,object> DescriptionWithFuncPairHelper.operationFunction => new Func<IEnumerable<object>,CallContext,object>(
            (i,context) => {
                var e = i.GetEnumerator();
                e.MoveNext();
                var i1 = (I1)e.Current;
                return operationFunction(i1,context);

        });
    }

    public sealed class DescriptionWithFuncPairHelper<I1,I2,O1> : DescriptionWithFuncPairHelper
    {
        public DescriptionWithFuncPairHelper(OperationDescriptor<OperationInOutDescriptorSet<I1,I2>,OperationInOutDescriptorSet<O1>> operationDescrition,
            Func<I1,I2,CallContext,O1> operationFunction) {
            this.operationDescrition=operationDescrition;
            this.operationFunction=operationFunction;

        }

        public DescriptionWithFuncPairHelper(OperationDescriptor<OperationInOutDescriptorSet<I1,I2>,OperationInOutDescriptorSet<O1>> operationDescrition,
            Func<I1,I2,O1> operationFunction) : this(operationDescrition,operationFunction.Convert()) {

        }

        public DescriptionWithFuncPairHelper(OperationDescriptor<OperationInOutDescriptorSet<I1,I2>,OperationInOutDescriptorSet<O1>> operationDescrition,
            Func<I1,I2,CancellationToken,O1> operationFunction) : this(operationDescrition,operationFunction.Convert()) {

        }

        public OperationDescriptor<OperationInOutDescriptorSet<I1,I2>,OperationInOutDescriptorSet<O1>> operationDescrition { get; }

        OperationDescriptor DescriptionWithFuncPairHelper.operationDescrition => operationDescrition;

        public Func<I1,I2,CallContext,O1> operationFunction { get; }

        /// <summary>
        /// Reads the first two items in order, casting the first to I1 and the second to I2, so a
        /// swapped sequence fails in the cast rather than reaching the function.
        /// </summary>
        Func<IEnumerable<object>,CallContext,object> DescriptionWithFuncPairHelper.operationFunction => new Func<IEnumerable<object>,CallContext,object>(
            (i,context) => {
                var e = i.GetEnumerator();
                e.MoveNext();
                var i1 = (I1)e.Current;
                e.MoveNext();
                var i2 = (I2)e.Current;
                return operationFunction(i1,i2,context);

        });
    }

    public sealed class DescriptionWithFuncPairHelper<I1,I2,I3,O1> : DescriptionWithFuncPairHelper
    {
        public DescriptionWithFuncPairHelper(OperationDescriptor<OperationInOutDescriptorSet<I1,I2,I3>,OperationInOutDescriptorSet<O1>> operationDescrition,
            Func<I1,I2,I3,CallContext,O1> operationFunction) {
            this.operationDescrition=operationDescrition;
            this.operationFunction=operationFunction;

        }

        public DescriptionWithFuncPairHelper(OperationDescriptor<OperationInOutDescriptorSet<I1,I2,I3>,OperationInOutDescriptorSet<O1>> operationDescrition,
            Func<I1,I2,I3,O1> operationFunction) : this(operationDescrition,operationFunction.Convert()) {

        }

        public DescriptionWithFuncPairHelper(OperationDescriptor<OperationInOutDescriptorSet<I1,I2,I3>,OperationInOutDescriptorSet<O1>> operationDescrition,
            Func<I1,I2,I3,CancellationToken,O1> operationFunction) : this(operationDescrition,operationFunction.Convert()) {

        }

        public OperationDescriptor<OperationInOutDescriptorSet<I1,I2,I3>,OperationInOutDescriptorSet<O1>> operationDescrition { get; }

        OperationDescriptor DescriptionWithFuncPairHelper.operationDescrition => operationDescrition;

        public Func<I1,I2,I3,CallContext,O1> operationFunction { get; }

        /// <summary>
        /// Reads three items in order, matching param1, param2 and param3 of the input set; the
        /// CallContext passes straight through.
        /// </summary>
        Func<IEnumerable<object>,CallContext,object> DescriptionWithFuncPairHelper.operationFunction => new Func<IEnumerable<object>,CallContext,object>(
            (i,context) => {
                var e = i.GetEnumerator();
                e.MoveNext();
                var i1 = (I1)e.Current;
                e.MoveNext();
                var i2 = (I2)e.Current;
                e.MoveNext();
                var i3 = (I3)e.Current;
                return operationFunction(i1,i2,i3,context);

        });
    }
}
