/*
 * Builds a directed graph of operations and runs it. Each vertex wraps a description/function pair
 * and gets typed input and output slots, created by reflection from that description's
 * descriptors. An edge links one vertex's output slot to another's input slot, so writing the
 * output copies the value into every linked input. Writing an input marks its vertex Dirty and
 * clears that vertex's outputs, and the clearing cascades downstream. RunAsync cancels the
 * previous run, then walks from the vertices with no incoming edges to their successors, while
 * RunSynch visits the vertices in topological order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using CSharpFunctionalExtensions;
using OperationFramework.OperationDescriptors;
using OperationFramework.OperationImplementations;
using QuikGraph;
using QuikGraph.Algorithms;


namespace OperationFramework.OperationConstructors
{

    public class OperationTree
    {

        /// <summary>
        /// Lets callers watch a vertex's RunState through an event raised on each state assignment.
        /// </summary>
        public interface IRunStateHaveingObject
        {
            event Action RunStateChanged;
            RunState RunState { get; }
        }

        /// <summary>
        /// Dirty is the zero value, so a new vertex starts Dirty before it is first run.
        /// </summary>
        public enum RunState
        {
            Dirty,
            Running,
            Complete,
            Cancelled,
            Error
        }

        /// <summary>
        /// Bidirectional so that InEdges is available, which the root and unbound-input queries
        /// need alongside OutEdges.
        /// </summary>
        private readonly BidirectionalGraph<OpeartionVertexImplementation, RunnableEdge> graph =
            new BidirectionalGraph<OpeartionVertexImplementation, RunnableEdge>();

        /// <summary>
        /// Held only while the previous run's token is cancelled and the new token source is
        /// installed.
        /// </summary>
        private readonly SemaphoreSlim semaphoreCancel = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Held for the whole of a run, so at most one RunAsync executes vertices at a time.
        /// </summary>
        private readonly SemaphoreSlim semaphoreExecute = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Null until the first RunAsync, hence the null-conditional Cancel.
        /// </summary>
        private CancellationTokenSource internalCancelationTokenSource;

        /// <summary>
        /// The returned vertex is the handle that AddEdge later looks up in the graph.
        /// </summary>
        public OperationImplementation AddOperation(
            DescriptionWithFuncPairHelper operation)
        {
            var node = new OpeartionVertexImplementation(operation);
            graph.AddVertex(node);
            return node;
        }

        public void AddEdge<T>(OperationImplementation op1,
            OperationInOutDescriptor<T> op1Output,
            OperationImplementation op2,
            OperationInOutDescriptor<T> op2Input)
        {
            // First throws InvalidOperationException when a handle was not added to this graph.
            var op1Node = graph.Vertices.First(x => x == op1);
            var op2Node = graph.Vertices.First(x => x == op2);
            // Each descriptor must belong to its vertex's set, because GetInOutByDescriptor throws
            // otherwise, and the slot must be an InOutbase of the same T or the cast yields null.
            var edge = new RunnableEdge<T>(op1Node,
                op1Node.OutputImplementation.GetInOutByDescriptor(op1Output) as InOutbase<T>,
                op2Node,
                op2Node.InputImplementation.GetInOutByDescriptor(op2Input) as InOutbase<T>);
            graph.AddEdge(edge);
        }

        /// <summary>
        /// Uses the first generic argument of the descriptor's runtime type, so an
        /// OperationInOutDescriptor&lt;int&gt; produces an InOutbase&lt;int&gt; built with the
        /// descriptor, its owner and the input flag.
        /// </summary>
        private static OperationInOutImplementation buildTypedInOutFromDescription(
            OperationInOutDescriptor descriptor,
            OperationImplementation owningImplementation, bool isInput)
        {
            var type = descriptor.GetType().
                GetGenericArguments()[0];

            return Activator.CreateInstance(typeof(InOutbase<>).
                MakeGenericType(type),descriptor,owningImplementation,isInput) as OperationInOutImplementation;
        }

        /// <summary>
        /// An input slot is bound when some incoming edge's output property, the target side, is
        /// that slot.
        /// </summary>
        public IEnumerable<OperationInOutImplementation> FetchAllUnBoundInputs()
        {
            foreach (var vertex in graph.Vertices)
            {
                foreach (var inOutImpl in vertex.InputImplementation.InOutImplementations())
                {
                    if (!graph.InEdges(vertex).Any(x =>
                        x.output == inOutImpl))
                    {
                        yield return inOutImpl;
                    }
                }
            }
        }

        /// <summary>
        /// An output slot is unbound when no outgoing edge uses it as its input property, the
        /// source side.
        /// </summary>
        public IEnumerable<OperationInOutImplementation> FetchAllUnBoundOutputs()
        {
            foreach (var vertex in graph.Vertices)
            {
                foreach (var inOutImpl in vertex.OutputImplementation.InOutImplementations())
                {
                    if (!graph.OutEdges(vertex).Any(x =>
                        x.input == inOutImpl))
                    {
                        yield return inOutImpl;
                    }
                }
            }
        }

        /// <summary>
        /// An output feeding several edges is still yielded once, because Any stops at the first
        /// matching edge.
        /// </summary>
        public IEnumerable<OperationInOutImplementation> FetchAllBoundIntermediates()
        {
            foreach (var vertex in graph.Vertices)
            {
                foreach (var inOutImpl in vertex.OutputImplementation.InOutImplementations())
                {
                    if (graph.OutEdges(vertex).Any(x =>
                        x.input == inOutImpl))
                    {
                        yield return inOutImpl;
                    }
                }
            }
        }

        /// <summary>
        /// These are the starting points for RunAsync, and a vertex with no incoming edges can have
        /// unbound inputs.
        /// </summary>
        private IEnumerable<OperationImplementation> RootOpeartions()
        {
            return graph.Vertices.Where(x => !graph.InEdges(x).Any());
        }

        /// <summary>
        /// Takes no semaphore and creates no internal token, so only the caller's token can cancel
        /// this run, and a concurrent RunAsync is not cancelled.
        /// </summary>
        public void RunSynch(CallContext callContext)
        {
            var runner = new GraphRun(graph);
            runner.Run(callContext);
        }

        public async Task RunAsync(CallContext callContext)
        {
            await semaphoreCancel.WaitAsync();
            ExceptionDispatchInfo capturedException = null;
            try
            {
                // Cancelling the previous run can throw from registered callbacks, so the
                // exception is captured and this run still proceeds.
                internalCancelationTokenSource?.Cancel();
            }
            catch (Exception exp)
            {
                capturedException = ExceptionDispatchInfo.Capture(exp);
            }

            // The cancel semaphore is still held while waiting for the previous run to release the
            // execute semaphore, and until this run's token source is in place. A third caller
            // therefore waits behind this one and then cancels this run, not a finished one.
            await semaphoreExecute.WaitAsync();
            // A fresh source each run, so the next RunAsync can cancel this run alone.
            internalCancelationTokenSource = new CancellationTokenSource();
            // Released only after the new source is assigned, so a caller waiting on the cancel
            // semaphore cancels the right token.
            semaphoreCancel.Release();

            try
            {
                // The linked token trips when either the caller cancels or a later RunAsync
                // cancels the internal source.
                using (var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(
                    internalCancelationTokenSource.Token,
                    callContext.CancellationToken))
                {
                    var internalCallCOntext =
                        new CallContext(linkedTokenSource.Token);
                    // RootOpeartions returns the base interface type, so OfType restores the
                    // vertex type that ExecuteNode needs.
                    await Task.WhenAll(RootOpeartions().OfType<OpeartionVertexImplementation>()
                        .Select(x => ExecuteNode(internalCallCOntext, x)));
                }
            }
            finally
            {
                semaphoreExecute.Release();
            }

            // Rethrown only after the run has finished and both semaphores are released, and
            // ExceptionDispatchInfo keeps the original stack trace.
            if (capturedException != null)
            {
                capturedException.Throw();
            }
        }

        /// <summary>
        /// Recurses along out-edges, so a vertex with two parents is visited once per path. For A→C
        /// and B→C, C is visited from both A and B, and the Complete and CanRun check in
        /// PerformAction makes the extra visit return without computing.
        /// </summary>
        private async Task ExecuteNode(CallContext callContext, OpeartionVertexImplementation node)
        {
            await Task.Run(() => node.PerformAction(callContext));
            await Task.WhenAll(graph.OutEdges(node).Select(edge => edge.GetOtherVertex(node))
                .Select(x => ExecuteNode(callContext, x)));
        }

        /// <summary>
        /// The graph's vertex type: it holds the operation, its typed slots and its run state.
        /// </summary>
        private class OpeartionVertexImplementation : OperationImplementation, IRunStateHaveingObject
        {
            private readonly DescriptionWithFuncPairHelper op;
            /// <summary>
            /// Serialises PerformAction and DirtyNode on the same vertex.
            /// </summary>
            private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1);
            private RunState _runState;

            public OpeartionVertexImplementation(
                DescriptionWithFuncPairHelper op)
            {
                this.op = op;
                // Each slot is built with this vertex as its owner, so that writing an input can
                // dirty this vertex.
                this.InputImplementation =
                    new UntypedInOutImplementationSet(op.operationDescrition.InputSet.InOutDescriptors()
                        .Select(x => buildTypedInOutFromDescription(x, this, true)));

                this.OutputImplementation =
                    new UntypedInOutImplementationSet(op.operationDescrition.OutputSet.InOutDescriptors()
                        .Select(x => buildTypedInOutFromDescription(x, this, false)));
            }

            /// <summary>
            /// Setting each output to None propagates None to the linked downstream inputs, which
            /// dirty their own vertices in turn.
            /// </summary>
            public async Task DirtyNode()
            {
                await semaphore.WaitAsync();
                try
                {
                    foreach (var o in OutputImplementation.InOutImplementations())
                    {
                        o.Value = Maybe<object>.None;
                    }

                    RunState = RunState.Dirty;
                }
                finally
                {
                    semaphore.Release();
                }
            }

            public OperationDescriptor OperationDescription => op?.operationDescrition;
            public OperationInOutImplementationSet InputImplementation { get; }
            public OperationInOutImplementationSet OutputImplementation { get; }

            /// <summary>
            /// A vertex with no inputs can always run, since All over an empty sequence is true.
            /// </summary>
            public bool CanRun()
            {
                return InputImplementation.InOutImplementations()
                    .All(x => x.Value.HasValue);
            }

            /// <summary>
            /// Computes the operation from the current input values and writes the result into the
            /// first output slot.
            /// </summary>
            public async void PerformAction(CallContext callContext)
            {
                await semaphore.WaitAsync();
                try
                {
                    // A Complete vertex keeps its cached result until DirtyNode resets it. A
                    // vertex missing inputs returns with its state unchanged.
                    if (RunState == RunState.Complete ||
                        !CanRun())
                    {
                        return;
                    }

                    RunState = RunState.Running;

                    // CanRun has just confirmed that every Maybe holds a value, so unwrapping does
                    // not throw; the sequence is lazy and is read when the function enumerates it.
                    var inputs = InputImplementation.InOutImplementations().Select(x => x.Value).Select(x => x.Value);
                    Maybe<object> result = Maybe<object>.None;
                    try
                    {
                        result = op?.operationFunction(inputs, callContext);
                    }
                    catch (OperationCanceledException)
                    {
                        result = Maybe<object>.None;
                        RunState = RunState.Cancelled;
                    }
                    finally
                    {
                        // Checked even when the function returned normally, so a result produced
                        // after cancellation is discarded and None is written instead.
                        if (callContext.CancellationToken.IsCancellationRequested)
                        {
                            result = Maybe<object>.None;
                            RunState = RunState.Cancelled;

                        }
                        else
                        {
                            RunState = RunState.Complete;
                        }

                        // Only the first output receives the result, and First throws if the
                        // vertex has no outputs. Writing an output does not dirty this vertex,
                        // because only input slots call DirtyNode, but it does dirty downstream
                        // vertices through their linked inputs.
                        OutputImplementation.InOutImplementations().First().Value = result;
                    }
                }
                finally
                {
                    semaphore.Release();
                }
            }

            public event Action RunStateChanged;

            /// <summary>
            /// Each assignment raises RunStateChanged, even when the value is unchanged.
            /// </summary>
            public virtual RunState RunState
            {
                get => _runState;
                protected set
                {
                    _runState = value;
                    RunStateChanged?.Invoke();
                }
            }

            private class UntypedInOutImplementationSet : OperationInOutImplementationSet
            {
                private readonly List<OperationInOutImplementation> impls;

                public UntypedInOutImplementationSet(IEnumerable<OperationInOutImplementation> impls)
                {
                    // Copied into a list so the Select runs once; a lazy sequence would build new
                    // slots by reflection on every enumeration and lose the edge links.
                    this.impls = new List<OperationInOutImplementation>(impls);
                }

                public IEnumerable<OperationInOutImplementation> InOutImplementations()
                {
                    return impls;
                }

                public OperationInOutImplementation GetInOutByDescriptor(OperationInOutDescriptor descriptor)
                {
                    // Throws if no slot matches; TryGetInOutByDescriptor is the non-throwing form.
                    return impls.First(x => x.Descriptor == descriptor);
                }

                public bool TryGetInOutByDescriptor(OperationInOutDescriptor descriptor,
                    out OperationInOutImplementation inOutImplementation)
                {
                    foreach (var i in impls)
                    {
                        if (i.Descriptor == descriptor)
                        {
                            inOutImplementation = i;
                            return true;
                        }
                    }

                    inOutImplementation = null;
                    return false;
                }
            }
        }

        /// <summary>
        /// The untyped edge that QuikGraph stores; Source and Target satisfy IEdge.
        /// </summary>
        private abstract class RunnableEdge : IEdge<OpeartionVertexImplementation>
        {
            public OpeartionVertexImplementation Source { get; protected set; }
            public OpeartionVertexImplementation Target { get; protected set; }

            /// <summary>
            /// As this impmenation is based on directed graph this will always be output of "Source"
            /// </summary>
            public OperationInOutImplementation input { get; protected set; }

            /// <summary>
            /// As this impmenation is based on directed graph this will always be input of "Target"
            /// </summary>
            public OperationInOutImplementation output { get; protected set; }
        }

        /// <summary>
        /// Typed edge; its constructor registers the target's input as a dependant of the source's
        /// output, so later writes flow along it, while a value already present is not copied at
        /// link time.
        /// </summary>
        private class RunnableEdge<T> : RunnableEdge
        {
            public RunnableEdge(OpeartionVertexImplementation source,
                InOutbase<T> outputFromSource,
                OpeartionVertexImplementation target,
                InOutbase<T> inputToTarget)
            {
                Source = source;
                Target = target;
                input = outputFromSource;
                output = inputToTarget;
                input.AttachLinkedInOut(output);
            }

            /// <summary>
            /// Hides the base property with a typed view, while the graph queries, which see only
            /// RunnableEdge, still use the base property.
            /// </summary>
            public new InOutbase<T> input
            {
                get => base.input as InOutbase<T>;
                protected set => base.input = value;
            }

            public new InOutbase<T> output
            {
                get => base.output as InOutbase<T>;
                protected set => base.output = value;
            }
        }

        /// <summary>
        /// A typed value slot that pushes each write to its linked slots and dirties its vertex
        /// when it is an input.
        /// </summary>
        private class InOutbase<T> : OperationInOutImplementation<T>, IChangeTracked
        {
            protected readonly OperationInOutDescriptor<T> descriptor;
            protected Maybe<T> _value;
            private readonly bool isInput;
            /// <summary>
            /// Filled by AttachLinkedInOut; an output connected by several edges has several
            /// dependants.
            /// </summary>
            private List<InOutbase<T>> dependantInOuts = new List<InOutbase<T>>();

            public InOutbase(OperationInOutDescriptor<T> descriptor, OperationImplementation owningImplementation,
                bool isInput)
            {
                this.descriptor = descriptor;
                this.OwningImplementation = owningImplementation;
                this.isInput = isInput;
            }

            public event Action ParameterChanged;

            public void AttachLinkedInOut(InOutbase<T> dependant)
            {
                dependantInOuts.Add(dependant);
            }

            /// <summary>
            /// Copies the new value into every linked input, which repeats recursively through
            /// those inputs' own setters.
            /// </summary>
            private void PropegateValueChange()
            {
                foreach (var inOut in dependantInOuts)
                {
                    inOut.Value = this._value;
                }

                if (isInput)
                {
                    (OwningImplementation as OpeartionVertexImplementation).DirtyNode();
                }
            }

            public OperationInOutDescriptor<T> Descriptor => descriptor;

            public virtual Maybe<T> Value
            {
                get => _value;
                // Propagation happens before ParameterChanged, so listeners see downstream slots
                // already updated; every assignment propagates, even one with the same value.
                set
                {
                    _value = value;
                    PropegateValueChange();
                    ParameterChanged?.Invoke();
                }
            }

            OperationInOutDescriptor OperationInOutImplementation.Descriptor => this.descriptor;

            /// <summary>
            /// Untyped bridge used by the vertex: the getter boxes the value, and the setter casts
            /// with (T), so a value of another type throws InvalidCastException.
            /// </summary>
            Maybe<object> OperationInOutImplementation.Value
            {
                get
                {
                    if (Value.HasValue)
                    {
                        return Maybe.From(this.Value.Value as object);
                    }

                    return Maybe<object>.None;
                }
                set
                {
                    if (value.HasValue)
                    {
                        Value = Maybe.From((T) value.Value);
                        return;
                    }

                    Value = Maybe<T>.None;
                }
            }

            public OperationImplementation OwningImplementation { get; }
        }

        /// <summary>
        /// Runs every vertex once in dependency order; QuikGraph's TopologicalSort throws on a
        /// graph with a cycle.
        /// </summary>
        private class GraphRun
        {
            private readonly BidirectionalGraph<OpeartionVertexImplementation, RunnableEdge> graph;

            public GraphRun(BidirectionalGraph<OpeartionVertexImplementation, RunnableEdge> graph)
            {
                this.graph = graph;
            }

            public void Run(CallContext callContext)
            {
                foreach (var node in graph.TopologicalSort())
                {
                    node.PerformAction(callContext);
                }
            }
        }
    }
}
