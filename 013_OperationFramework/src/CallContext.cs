/*
 * Gives calls a shared CallContext that carries a cancellation token, and adapts functions of one
 * to three inputs, with or without their own token, to one shape that takes a CallContext as its
 * last argument. The adapted function either drops the context or passes on its token. A few
 * ready-made value type descriptors are also defined for integers, real numbers and file names.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using OperationFramework.OperationDescriptors;

namespace OperationFramework
{

	public class CallContext
	{
		public readonly CancellationToken CancellationToken;

		public CallContext(CancellationToken cancellationToken)
		{
			CancellationToken = cancellationToken;
		}

		/// <summary>
		/// Gives the same state as NoneCallContext: a token that is never cancelled.
		/// </summary>
		public CallContext()
		{
			CancellationToken = CancellationToken.None;
		}

		/// <summary>
		/// One instance can serve every caller, since its only field is readonly.
		/// </summary>
		public static readonly CallContext  NoneCallContext = new CallContext(CancellationToken.None);
	}

    public static class CallContextConversions
    {

        /// <summary>
        /// The context is ignored, so inFunc never sees cancellation.
        /// </summary>
        static public Func<I1, CallContext, O1> Convert<I1, O1>(this Func<I1, O1> inFunc)
        {

            return (i1, context)
                => inFunc(i1);

        }

        /// <summary>
        /// The token is read from the context on each call, so a null context throws when the
        /// delegate runs.
        /// </summary>
        static public Func<I1, CallContext, O1> Convert<I1, O1>(this Func<I1, CancellationToken, O1> inFunc)
        {

            return (i1, context)
                => inFunc(i1, context.CancellationToken);

        }

        static public Func<I1, I2, CallContext, O1> Convert<I1, I2, O1>(this Func<I1, I2, O1> inFunc)
        {

            return (i1, i2, context)
                => inFunc(i1, i2);

        }

        static public Func<I1, I2, CallContext, O1> Convert<I1, I2, O1>(this Func<I1, I2, CancellationToken, O1> inFunc)
        {

            return (i1, i2, context)
                => inFunc(i1, i2, context.CancellationToken);

        }

        static public Func<I1, I2, I3, CallContext, O1> Convert<I1, I2, I3, O1>(this Func<I1, I2, I3, O1> inFunc)
        {

            return (i1, i2, i3, context)
                => inFunc(i1, i2, i3);

        }

        static public Func<I1, I2, I3, CallContext, O1> Convert<I1, I2, I3, O1>(this Func<I1, I2, I3, CancellationToken, O1> inFunc)
        {

            return (i1, i2, i3, context)
                => inFunc(i1, i2, i3, context.CancellationToken);

        }
    }

    public static class CommonValueTypeDescriptors
    {
        public static readonly OperationValueTypeDescriptorImpl<int> intValueDescription = new OperationValueTypeDescriptorImpl<int>("Integer");
        public static readonly OperationValueTypeDescriptorImpl<double> RealValueDescription = new OperationValueTypeDescriptorImpl<double>("RealNumber");
        public static readonly OperationValueTypeDescriptorImpl<string> fileHandleValueDescription = new OperationValueTypeDescriptorImpl<string>("File Name");
    }
}
