/*
 * Binds fifteen exports from mdf_system.dll, loaded through the environment, to Cdecl delegates
 * and exposes each one through a read-only property. The exports fall into three groups. Five
 * setters take byte arrays: application information, the etc and bin paths, an environment ban and
 * a whitelist entry. Two notifications take no arguments. Eight getters fill a caller-supplied
 * byte buffer and return an int.
 */
using System.Runtime.InteropServices;

namespace Milarex.Mdf.Core.NativeMethods
{
	/// <summary>
	/// Loads mdf_system.dll and binds its exports.
	/// </summary>
	internal class SystemDll : NativeDll
	{
		private readonly SystemFlagInWorkbench systemFlagInWorkbench;
		private readonly SystemSetApplicationInformation systemSetApplicationInformation;
		private readonly SystemSetEtcPath systemSetEtcPath;
		private readonly SystemSetBinPath systemSetBinPath;
		private readonly SystemNotifyEnvironmentChanged systemNotifyEnvironmentChanged;
		private readonly SystemBanEnvironmentUse systemBanEnvironmentUse;
		private readonly SystemAddToEnvironmentWhiteList systemAddToEnvironmentWhiteList;
		private readonly SystemHostId systemHostId;
		private readonly SystemLogFilePath systemLogFilePath;
		private readonly SystemApplicationLogFilePath systemApplicationLogFilePath;
		private readonly SystemBaseConfigurationDirectory systemBaseConfigurationDirectory;
		private readonly SystemApplicationVersionSuffix systemApplicationVersionSuffix;
		private readonly SystemBranchVersion systemBranchVersion;
		private readonly SystemBuildId systemBuildId;
		private readonly SystemApplicationFeatureStrings systemApplicationFeatureStrings;

		internal SystemDll(MdfEnvironment environment)
			: base(environment.LoadDll("mdf_system.dll"))
		{
			// Each readonly field is assigned here from the export of the same name, so the
			// delegates are fixed for the object's lifetime and reading a property never repeats
			// the lookup.
			systemFlagInWorkbench = Get<SystemFlagInWorkbench>("SystemFlagInWorkbench");
			systemSetApplicationInformation = Get<SystemSetApplicationInformation>("SystemSetApplicationInformation");
			systemSetEtcPath = Get<SystemSetEtcPath>("SystemSetEtcPath");
			systemSetBinPath = Get<SystemSetBinPath>("SystemSetBinPath");
			systemNotifyEnvironmentChanged = Get<SystemNotifyEnvironmentChanged>("SystemNotifyEnvironmentChanged");
			systemBanEnvironmentUse = Get<SystemBanEnvironmentUse>("SystemBanEnvironmentUse");
			systemAddToEnvironmentWhiteList = Get<SystemAddToEnvironmentWhiteList>("SystemAddToEnvironmentWhiteList");
			systemHostId = Get<SystemHostId>("SystemHostId");
			systemLogFilePath = Get<SystemLogFilePath>("SystemLogFilePath");
			systemApplicationLogFilePath = Get<SystemApplicationLogFilePath>("SystemApplicationLogFilePath");
			systemBaseConfigurationDirectory = Get<SystemBaseConfigurationDirectory>("SystemBaseConfigurationDirectory");
			systemApplicationVersionSuffix = Get<SystemApplicationVersionSuffix>("SystemApplicationVersionSuffix");
			systemBranchVersion = Get<SystemBranchVersion>("SystemBranchVersion");
			systemBuildId = Get<SystemBuildId>("SystemBuildId");
			systemApplicationFeatureStrings = Get<SystemApplicationFeatureStrings>("SystemApplicationFeatureStrings");
		}

		/// <summary>
		/// These properties only return the stored delegates; invoking one calls straight into
		/// mdf_system.dll with the marshaling that its delegate type declares.
		/// </summary>
		internal SystemFlagInWorkbench FlagInWorkbench
		{
			get { return systemFlagInWorkbench; }
		}

		internal SystemSetApplicationInformation SetApplicationInformation
		{
			get { return systemSetApplicationInformation; }
		}

		internal SystemSetEtcPath SetEtcPath
		{
			get { return systemSetEtcPath; }
		}

		internal SystemSetBinPath SetBinPath
		{
			get { return systemSetBinPath; }
		}

		internal SystemNotifyEnvironmentChanged NotifyEnvironmentChanged
		{
			get { return systemNotifyEnvironmentChanged; }
		}

		internal SystemBanEnvironmentUse BanEnvironmentUse
		{
			get { return systemBanEnvironmentUse; }
		}

		internal SystemAddToEnvironmentWhiteList AddToEnvironmentWhiteList
		{
			get { return systemAddToEnvironmentWhiteList; }
		}

		internal SystemHostId HostId
		{
			get { return systemHostId; }
		}

		internal SystemLogFilePath LogFilePath
		{
			get { return systemLogFilePath; }
		}

		internal SystemApplicationLogFilePath ApplicationLogFilePath
		{
			get { return systemApplicationLogFilePath; }
		}

		internal SystemBaseConfigurationDirectory BaseConfigurationDirectory
		{
			get { return systemBaseConfigurationDirectory; }
		}

		internal SystemApplicationVersionSuffix ApplicationVersionSuffix
		{
			get { return systemApplicationVersionSuffix; }
		}

		internal SystemBranchVersion BranchVersion
		{
			get { return systemBranchVersion; }
		}

		internal SystemBuildId BuildId
		{
			get { return systemBuildId; }
		}

		/// <summary>
		/// The backing field is bound to the native export when this class is constructed.
		/// </summary>
		internal SystemApplicationFeatureStrings ApplicationFeatureStrings
		{
			get { return systemApplicationFeatureStrings; }
		}

		/// <summary>
		/// AddToEnvironmentWhiteList, BanEnvironmentUse, SetBinPath and SetEtcPath each take a
		/// single byte array and no length, so native code receives only a pointer to the first
		/// byte.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate void SystemAddToEnvironmentWhiteList(byte[] name);

		/// <summary>
		/// All eight buffer getters share one shape: a byte array, its length as a 32-bit uint, and
		/// an int return. Because native code sees only a pointer, bufferSize must not exceed the
		/// array's real length. The array is pinned during the call, so bytes written into it
		/// remain visible to the caller. Unlike the preference getters, these return a value, and
		/// that int is the only feedback the caller gets about what was written.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate int SystemApplicationFeatureStrings(byte[] buffer, uint bufferSize);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate int SystemApplicationLogFilePath(byte[] buffer, uint bufferSize);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate int SystemApplicationVersionSuffix(byte[] buffer, uint bufferSize);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate void SystemBanEnvironmentUse(byte[] reason);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate int SystemBaseConfigurationDirectory(byte[] buffer, uint bufferSize);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate int SystemBranchVersion(byte[] buffer, uint bufferSize);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate int SystemBuildId(byte[] buffer, uint bufferSize);

		/// <summary>
		/// FlagInWorkbench and NotifyEnvironmentChanged take nothing and return nothing, so any
		/// effect they have stays inside the native library.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate void SystemFlagInWorkbench();

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate int SystemHostId(byte[] hostIdBuffer, uint hostIdBufferSize);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate int SystemLogFilePath(byte[] buffer, uint bufferSize);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate void SystemNotifyEnvironmentChanged();

		/// <summary>
		/// The seven arguments are positional byte arrays of the same type, so swapping two of them
		/// at a call site still compiles and sends the wrong values.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate void SystemSetApplicationInformation(
			byte[] companyName,
			byte[] productFamily,
			byte[] productName,
			byte[] featureName,
			byte[] resourceName,
			byte[] applicationAlias,
			byte[] applicationLauncherPath);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate void SystemSetBinPath(byte[] path);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate void SystemSetEtcPath(byte[] path);
	}
}
