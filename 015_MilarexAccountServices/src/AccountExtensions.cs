/*
 * Converts broker-side endpoint, service and service-token records into their Milarex
 * counterparts, and adds blocking helpers that wait on tasks and surface failures without the
 * AggregateException wrapper. Service conversion builds its Endpoints through the endpoint list
 * conversion, so a service and its endpoints are copied in one call. Each wait helper follows one
 * pattern: block, catch AggregateException, take its first inner exception, run PreserveStackTrace
 * on it, and throw it.
 */
using Milarex.Libraries.AccountServices.MilarexAccountServiceInterfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Milarex.AccountServices
{
    internal static class BrokerGenericEndpointExtensions
    {
        public static MilarexGenericEndpoint ToMilarexGenericEndpoint(this BrokerGenericEndpoint brokerGenericEndpoint)
        {
            return new MilarexGenericEndpoint
            {
                Name = brokerGenericEndpoint.Name,
                Url = new Uri(brokerGenericEndpoint.Url, UriKind.RelativeOrAbsolute)
            };
        }

        /// <summary>
        /// Builds a new list in input order, one converted item per element; an empty sequence
        /// yields an empty list and a null sequence throws when enumerated.
        /// </summary>
        public static List<MilarexGenericEndpoint> ToMilarexGenericEndpointList(this IEnumerable<BrokerGenericEndpoint> brokerGenericEndpoints)
        {
            var genericEndpoints = new List<MilarexGenericEndpoint>();
            foreach (var webToken in brokerGenericEndpoints)
            {
                genericEndpoints.Add(webToken.ToMilarexGenericEndpoint());
            }
            return genericEndpoints;
        }
    }

    internal static class BrokerGenericServiceExtensions
    {
        /// <summary>
        /// Endpoints is converted into a fresh list rather than shared, so a null Endpoints
        /// collection throws here.
        /// </summary>
        public static MilarexGenericService ToMilarexGenericService(this BrokerGenericService brokerGenericService)
        {
            return new MilarexGenericService
            {
                Name = brokerGenericService.Name,
                Description = brokerGenericService.Description,
                AuthorisationSupported = brokerGenericService.AuthorisationSupported,
                AuthorisationMaximumDuration = brokerGenericService.AuthorisationMaximumDuration,
                Endpoints = brokerGenericService.Endpoints.ToMilarexGenericEndpointList()
            };
        }

        public static List<MilarexGenericService> ToMilarexGenericServiceList(this IEnumerable<BrokerGenericService> brokerGenericServices)
        {
            var genericServices = new List<MilarexGenericService>();
            foreach (var brokerGenericService in brokerGenericServices)
            {
                genericServices.Add(brokerGenericService.ToMilarexGenericService());
            }
            return genericServices;
        }
    }

    internal static class BrokerGenericServiceTokenExtensions
    {
        /// <summary>
        /// Field-for-field copy of the seven token properties; no value is checked or changed.
        /// </summary>
        public static MilarexGenericServiceToken ToMilarexGenericServiceToken(this BrokerGenericServiceToken brokerGenericServiceToken)
        {
            return new MilarexGenericServiceToken
            {
                CanRenew = brokerGenericServiceToken.CanRenew,
                CreationDate = brokerGenericServiceToken.CreationDate,
                ExpirationDate = brokerGenericServiceToken.ExpirationDate,
                Scope = brokerGenericServiceToken.Scope,
                StaySignedIn = brokerGenericServiceToken.StaySignedIn,
                Token = brokerGenericServiceToken.Token,
                UserEmail = brokerGenericServiceToken.UserEmail,
            };
        }
    }


    public static class MilarexAccountExtensions
    {
        /// <summary>
        /// Blocks on Result; on failure the caller gets the first inner exception itself, e.g. an
        /// InvalidOperationException thrown inside the task arrives as-is rather than wrapped, and
        /// any further inner exceptions are dropped.
        /// </summary>
        public static T ResultWithExceptionRethrowing<T>(this System.Threading.Tasks.Task<T> task)
        {
            try
            {
                return task.Result;
            }
            catch (AggregateException ex)
            {
                var exceptionToRethrow = ex.InnerExceptions.First();
                PreserveStackTrace(exceptionToRethrow);
                // Throwing an existing exception object restarts its stack trace at this frame,
                // which is why PreserveStackTrace runs on it first.
                throw exceptionToRethrow;
            }
        }

        public static T ResultWithExceptionRethrowing<T>(this System.Threading.Tasks.Task<T> task, System.Threading.CancellationToken cancellationToken, T defaultValue = default)
        {
            try
            {
                // If cancellationToken is canceled, Wait throws OperationCanceledException, which
                // is not caught here and reaches the caller unchanged; a task that was itself
                // canceled surfaces as AggregateException and is unwrapped below.
                task.Wait(cancellationToken);
                return task.IsCompleted ? task.Result : defaultValue;
            }
            catch (AggregateException ex)
            {
                var exceptionToRethrow = ex.InnerExceptions.First();
                PreserveStackTrace(exceptionToRethrow);
                throw exceptionToRethrow;
            }
        }

        public static void WaitWithExceptionRethrowing(this System.Threading.Tasks.Task task)
        {
            try
            {
                task.Wait();
            }
            catch (AggregateException ex)
            {
                var exceptionToRethrow = ex.InnerExceptions.First();
                PreserveStackTrace(exceptionToRethrow);
                throw exceptionToRethrow;
            }
        }

        public static void WaitWithExceptionRethrowing(this System.Threading.Tasks.Task task, System.Threading.CancellationToken cancellationToken)
        {
            try
            {
                task.Wait(cancellationToken);
            }
            catch (AggregateException ex)
            {
                var exceptionToRethrow = ex.InnerExceptions.First();
                PreserveStackTrace(exceptionToRethrow);
                throw exceptionToRethrow;
            }
        }

        /// <summary>
        /// Looks up a non-public instance method named InternalPreserveStackTrace on the
        /// exception's runtime type by reflection and invokes it with no arguments; when the lookup
        /// returns null nothing is done and the exception is thrown with whatever trace it then
        /// has.
        /// </summary>
        private static void PreserveStackTrace(Exception exception)
        {
            var exceptionWithOptimizations = exception.GetType().GetMethod("InternalPreserveStackTrace", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (exceptionWithOptimizations != null)
            {
                exceptionWithOptimizations.Invoke(exception, null);
            }
        }

        /// <summary>
        /// Overload for Task&lt;T&gt; that only waits and never reads Result.
        /// </summary>
        public static void WaitWithExceptionRethrowing<T>(this System.Threading.Tasks.Task<T> task)
        {
            try
            {
                task.Wait();
            }
            catch (AggregateException ex)
            {
                var exceptionToRethrow = ex.InnerExceptions.First();
                PreserveStackTrace(exceptionToRethrow);
                throw exceptionToRethrow;
            }
        }

        public static void WaitWithExceptionRethrowing<T>(this System.Threading.Tasks.Task<T> task, System.Threading.CancellationToken cancellationToken)
        {
            try
            {
                task.Wait(cancellationToken);
            }
            catch (AggregateException ex)
            {
                var exceptionToRethrow = ex.InnerExceptions.First();
                PreserveStackTrace(exceptionToRethrow);
                throw exceptionToRethrow;
            }
        }
    }
}
