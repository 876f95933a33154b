/*
 * Wraps one workbench session as a property-change-aware object whose application queries go,
 * keyed by ProcessId, to the shared service connector, blocking until each reply arrives.
 */
using System.Collections.Generic;

using Milarex.AccountServices;

using Milarex.Libraries.BindingSupport;

namespace Milarex.AccountServices
{
	class MilarexAccountWorkbenchSessionHandle : AutoNotifyPropertyChangeDependencyBase, IMilarexAccountWorkbenchSession
	{
		public MilarexAccountWorkbenchSessionHandle(MilarexAccountServiceConnector serviceConnector, int workbenchSessionId)
		{
			_serviceConnector = serviceConnector;
			// The caller's session id becomes ProcessId, the key for every connector query below.
			ProcessId = workbenchSessionId;
		}

		private readonly MilarexAccountServiceConnector _serviceConnector;

		public int ProcessId
		{
			get;
			private set;
		}

		public IMilarexAccountWorkbenchRemoteApplicationInstance ActiveApplication 
		{
			get
			{
				// Each read makes a fresh connector call and waits on Result, so nothing is cached
				// between reads.
				return _serviceConnector.GetActiveApplication(ProcessId).Result;
			}
		}

		public IReadOnlyList<IMilarexAccountWorkbenchRemoteApplicationInstance> RunningApplications
		{
			get
			{
				return _serviceConnector.GetRunningApplications(ProcessId).Result;
			}
		}
	}
}
