using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using static Milarex.Mdf.Core.Helpers;

namespace Milarex.Mdf.Core
{
	public class MdfEnvironment
	{
		/// <summary>
		/// Default licence value that AutoDetect assigns to every environment it creates.
		/// </summary>
		public const string ViewerOnlyLicencePackage = "<xml>ViewOnlyLicence</xml>";

		/// <summary>
		/// NativeDlls and NativeDll read this when they load a DLL or report a missing export.
		/// </summary>
		public static MdfEnvironment ActiveEnvironment { get; set; }

		/// <summary>
		/// If location of MDF is the 'workspace/mdf' directory for a built version of MDF. Most
		/// application deployments will adjust this to point to local application
		/// binaries/shlibs instead of MDF.
		/// </summary>
		public bool IsRunningFromWorkspace { get; set; }

		/// <remarks>
		/// Will be different to the ApplicationBinaryPath in a deployed environment.
		/// </remarks>
		public string MdfBinaryPath { get; set; }

		/// <remarks>
		/// Will be different to the ApplicationBinaryPath in a deployed environment.
		/// </remarks>
		public string MdfShlibPath { get; set; }

		public string ApplicationBinaryPath { get; set; }
		public string ApplicationShlibPath { get; set; }
		public IList<string> DllSearchPaths { get; set; }

		public string MdfEtcPath { get; set; }

		public string CompanyName { get; set; }
		public string ProductFamily { get; set; }
		public string ProductName { get; set; }
		/// <summary>
		/// If CompanyName or ProductName is null, this yields a partial string. It is never null.
		/// </summary>
		public string FullProductName => CompanyName + " " + ProductName;
		public string FeatureName { get; set; }
		public string ResourceName { get; set; }

		public string LicencePackage { get; set; }

		public string ApplicationLauncherPath => Path.Combine(ApplicationBinaryPath, ResourceName + ".exe");

		public Func<string, string> DllGetPathRedirect { get; set; }
		public Action<string, string> DllProcedureNotFoundHandler { get; set; }

		/// <summary>
		/// The MDF environment variable takes priority. Otherwise this walks upward from the
		/// assembly directory looking for the workspace build file, and returns null if neither is
		/// found.
		/// </summary>
		public static string AutoDetectMdfDirectory()
		{
			// Use MDF environment variable if it is specified
            var mdfDir = Environment.GetEnvironmentVariable("MDF");
            if (mdfDir == null)
			{
				// Try using the workspace directory if it is found
				var buildFileName = Path.Combine("mdf", "src", "libs.cake");
				for (var testDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); testDir != null; testDir = Path.GetDirectoryName(testDir))
				{
					var testPath = Path.Combine(testDir, buildFileName);
					if (File.Exists(testPath))
					{
						return Path.Combine(testDir, "mdf");
					}
				}
			}

			return mdfDir;
		}

		/// <param name="autoDetectWorkspaceMdfEtc">Will enable the auto detection of the MdfEtcPath based on the WorkspacePath</param>
		public static MdfEnvironment AutoDetect(bool autoDetectWorkspaceMdfEtc = false)
		{
			// Converts relative environment-variable values to absolute paths based on the current
			// directory.
			Func<string, string> GetEnvironmentVariable = (name) =>
			{
                var environmentVariable = Environment.GetEnvironmentVariable(name);
				if(environmentVariable != null)
				{
					environmentVariable = Path.GetFullPath(environmentVariable);
				}
				return environmentVariable;
			};

			var mdfBinDir = GetEnvironmentVariable("MDF_BIN");
			var mdfShlibDir = GetEnvironmentVariable("MDF_SHLIB");
			var mdfEtc = GetEnvironmentVariable("MDF_ETC");

			// MDF doesn't do seperate shlib and bin folders. If bin is known and shlib doesn't
			// exist, test if bin is also the shlib folder
			if (mdfShlibDir == null && mdfBinDir != null && File.Exists(Path.Combine(mdfBinDir, "mdf_mcp.dll")))
			{
				mdfShlibDir = mdfBinDir;
			}

			// Fills in only the directories that are still unknown. The first location that
			// matches wins, so the order of the calls below sets precedence.
			Action<string> CheckRootDirectoryForMdfLocation = (path) =>
			{
				if (string.IsNullOrEmpty(path))
				{
					return;
				}

				if (mdfBinDir == null)
				{
					if (File.Exists(Path.Combine(path, "mcpd.exe")))
					{
						mdfBinDir = path;
					}
					else if (File.Exists(Path.Combine(path, "bin", "mcpd.exe")))
					{
						mdfBinDir = Path.Combine(path, "bin");
					}
				}

				if (mdfShlibDir == null)
				{
					if (File.Exists(Path.Combine(path, "mdf_mcp.dll")))
					{
						mdfShlibDir = path;
					}
					else if (File.Exists(Path.Combine(path, "bin", "mdf_mcp.dll")))
					{
						mdfShlibDir = Path.Combine(path, "bin");
					}
					else if (File.Exists(Path.Combine(path, "shlib", "mdf_mcp.dll")))
					{
						mdfShlibDir = Path.Combine(path, "shlib");
					}
				}
			};

			// Checks the assembly directory and up to four of its parents, then the working
			// directory and the app base directory.
			var assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			CheckRootDirectoryForMdfLocation(assemblyPath);
			CheckRootDirectoryForMdfLocation(Path.GetFullPath(Path.Combine(assemblyPath, "..")));
			CheckRootDirectoryForMdfLocation(Path.GetFullPath(Path.Combine(assemblyPath, "..", "..")));
			CheckRootDirectoryForMdfLocation(Path.GetFullPath(Path.Combine(assemblyPath, "..", "..", "..")));
			CheckRootDirectoryForMdfLocation(Path.GetFullPath(Path.Combine(assemblyPath, "..", "..", "..", "..")));

			CheckRootDirectoryForMdfLocation(Environment.CurrentDirectory);
			CheckRootDirectoryForMdfLocation(AppDomain.CurrentDomain.BaseDirectory);

			bool isRunningFromWorkspace = false;
			if (mdfShlibDir == null || mdfBinDir == null)
			{
				var workspaceRoot = FindWorkspaceRoot();
				if (workspaceRoot != null)
				{
					var platformArchitecture = IntPtr.Size == 8 ? "x64" : "x86";
					var outerBuildDir = $"windows_{platformArchitecture}_msvc14_optimised";
					CheckRootDirectoryForMdfLocation(Path.Combine(workspaceRoot, "build", outerBuildDir, "mdf"));
					// Marks the environment as a workspace run only if the workspace build
					// directory supplied both locations.
					isRunningFromWorkspace = mdfShlibDir != null && mdfBinDir != null;
					if (isRunningFromWorkspace && autoDetectWorkspaceMdfEtc)
					{
						mdfEtc = Path.Combine(workspaceRoot, "mdf", "etc");
					}
				}
			}

			if (mdfShlibDir == null || mdfBinDir == null)
			{
				// The last fallback is the PATH entries. The loop stops as soon as both
				// directories are known.
				var pathLookupPaths = (Environment.GetEnvironmentVariable("PATH")?.Split(Path.PathSeparator) ?? new string[0]);
				foreach (var pathLookupPath in pathLookupPaths)
				{
					CheckRootDirectoryForMdfLocation(pathLookupPath);

					if (mdfShlibDir != null && mdfBinDir != null)
					{
						break;
					}
				}
			}

			var dllSearchPaths = new List<string>();
			if (mdfBinDir != null) { dllSearchPaths.Add(mdfBinDir); }
			// The shlib path is added only when it differs from the bin path, so the search list
			// holds no duplicate entry.
			if (mdfShlibDir != null && mdfShlibDir != mdfBinDir) { dllSearchPaths.Add(mdfShlibDir); }

			// Application paths start out equal to the MDF paths. The resourceName overload may
			// later redirect them to the application's own directories.
			return new MdfEnvironment
			{
				CompanyName = "Milarex",
				IsRunningFromWorkspace = isRunningFromWorkspace,
				MdfBinaryPath = mdfBinDir,
				MdfShlibPath = mdfShlibDir,
				ApplicationBinaryPath = mdfBinDir,
				ApplicationShlibPath = mdfShlibDir,
				DllSearchPaths = dllSearchPaths,
				MdfEtcPath = mdfEtc,
				LicencePackage = MdfEnvironment.ViewerOnlyLicencePackage
			};
		}

		public static MdfEnvironment AutoDetect(string resourceName, string applicationBinDirName = null)
		{
			if (resourceName == null)
			{
				throw new ArgumentNullException(nameof(resourceName));
			}
			var env = AutoDetect();
			env.ResourceName = resourceName;

			// If MDF ETC was not found by AutoDetect, try finding it relative to the application paths
			if (env.MdfEtcPath == null && env.MdfBinaryPath != null)
			{
				if (env.IsRunningFromWorkspace)
				{
					if (resourceName != null)
					{
						// Some applications don't match their distribution directory to their
						// applicationResourceName
						var distDirName = (applicationBinDirName ?? resourceName);

						// In a workspace the bin directory sits four levels below the root, so the
						// etc directory is looked up under the application's directory in the
						// workspace root.
						var workspaceApplicationEtcPath = Path.Combine(env.MdfBinaryPath, "..", "..", "..", "..", distDirName, "etc");
						if (Directory.Exists(workspaceApplicationEtcPath))
						{
							env.MdfEtcPath = workspaceApplicationEtcPath;
						}
					}
				}
				else
				{
					// In a deployment the etc directory is a sibling of the bin directory.
					var localMdfEtcPath = Path.Combine(Path.GetDirectoryName(env.MdfBinaryPath), "etc");
					if (Directory.Exists(localMdfEtcPath))
					{
						env.MdfEtcPath = localMdfEtcPath;
					}
				}
			}

			if (resourceName != null)
			{
				// Some applications don't match their distribution directory to their
				// applicationResourceName
				var distDirName = (applicationBinDirName ?? resourceName);

				if(env.MdfBinaryPath != null)
				{
					// Derives the application's bin path by swapping the "mdf\bin" segment for the
					// application directory name. It is used only if the swap changed the path and
					// that directory exists.
					var applicationBinPath = env.MdfBinaryPath.Replace(Path.Combine("mdf", "bin"), Path.Combine(distDirName, "bin"));
					if(applicationBinPath != env.MdfBinaryPath && Directory.Exists(applicationBinPath))
					{
						env.DllSearchPaths.Add(applicationBinPath);
						env.ApplicationBinaryPath = applicationBinPath;
					}
				}

				if (env.MdfShlibPath != null)
				{
					var applicationShlibPath = env.MdfShlibPath.Replace(Path.Combine("mdf", "shlib"), Path.Combine(distDirName, "shlib"));
					if (applicationShlibPath != env.MdfShlibPath && Directory.Exists(applicationShlibPath))
					{
						env.DllSearchPaths.Add(applicationShlibPath);
						env.ApplicationShlibPath = applicationShlibPath;
					}
				}
			}

			return env;
		}

        /// <summary>
        /// Like AutoDetectMdfDirectory, but walks up from the current directory and tests for an
        /// mdf\src directory instead.
        /// </summary>
        public static string FindMdfDirectory()
        {
            var mdfEnvDef = Environment.GetEnvironmentVariable("MDF");
            if (mdfEnvDef != null)
                return mdfEnvDef;
            string current_dir = Path.GetFullPath(Environment.CurrentDirectory);
            for (; current_dir != null; current_dir = Path.GetDirectoryName(current_dir))
                if (Directory.Exists(Path.Combine(current_dir, "mdf", "src")))
                    return Path.Combine(current_dir, "mdf");
            return null;
        }

        public string GetDllPath(string dllName)
        {
            if (dllName == null)
            {
                throw new ArgumentNullException(nameof(dllName));
            }

			// A redirect that returns null falls through to the normal search.
			if (DllGetPathRedirect != null)
			{
				var dllPath = DllGetPathRedirect(dllName);
				if (dllPath != null)
				{
					return dllPath;
				}
			}

			if(DllSearchPaths != null)
            {
				// Returns the first search path that contains the file, or null if none does.
				var pathToDll  = DllSearchPaths.Select(path => Path.Combine(path, dllName)).FirstOrDefault(File.Exists);
				return pathToDll;
            }

			return null;
        }

		/// <param name="dllName">Should be the entire DLL name 'mdf_stdcore.dll' not 'mcf_stdcore'</param>
		public IntPtr LoadDll(string dllName)
		{
			string dllPath = GetDllPath(dllName);
			if (dllPath == null)
			{
				throw new FileNotFoundException($"Couldn't find {dllName} in DllSearchPaths", dllName);
			}
			// Sets the DLL directory to the DLL's own folder so that its dependencies placed
			// beside it can be resolved. This replaces any earlier SetDllDirectory value for the
			// whole process.
			Win32NativeMethods.SetDllDirectory(Path.GetDirectoryName(dllPath));
			// Load dll by its full path as LoadLibrary searches are bound by the current DLL
			// search paths which may not include all directories within DllSearchPaths
			return Win32NativeMethods.LoadLibrary(dllPath);
		}

		/// <returns>
		/// A Process <see cref="T:System.Diagnostic.ProcessStartInfo"/> object filled out with
		/// the correct ProcessStartInfo and environment variable settimgs required for
		/// application
		/// </returns>
		public ProcessStartInfo ApplicationStartInformation()
		{
			var startInfo = new ProcessStartInfo()
			{
				FileName = ApplicationLauncherPath
			};
			SetStartInformation(startInfo);
			return startInfo;
		}

		public void SetStartInformation(ProcessStartInfo startInfo)
		{
			var environmentVariables = startInfo.EnvironmentVariables;
			// Appends the search paths to the child process's PATH. If the variable is unset, the
			// value starts with a separator.
			environmentVariables["PATH"] = environmentVariables["PATH"] + ";" + string.Join(";", DllSearchPaths);
			if (IsRunningFromWorkspace)
			{
				// QtWebEngine needs a way to find the process helper executable. It uses this
				// environment variable to do so. This is also set in MDF bin, but these
				// environments are for launching applications that were not built as part of MDF
				// (And therefore do not have the above environment variable
				startInfo.EnvironmentVariables["QTWEBENGINEPROCESS_PATH"] = Path.Combine(MdfShlibPath, "qtwebengineprocess", "QtWebEngineProcess.exe");
			}
			// Must be false, because the custom environment variables above are applied only when
			// UseShellExecute is off.
			startInfo.UseShellExecute = false;
		}

		public void NotifyEnvironmentChanged()
		{
            NativeDlls.System.NotifyEnvironmentChanged.Invoke();
		}

		public void FlagInWorkbench()
		{
			NativeDlls.System.FlagInWorkbench.Invoke();
		}

		/// <summary>
		/// Ban this application from changing any Mdf environment variables e.g. PATH
		/// </summary>
		public void BanEnvironmentVariableUse(string reason)
		{
			NativeDlls.System.BanEnvironmentUse.Invoke(reason.ToNullTerminatedUtf8());
		}

		/// <summary>
		/// Allow environment variables with a specified name to be changed once
		/// 'BanEnvironmentVariableUse' has been called
		/// Useful to reverting PATH when external processes are launched.
		/// E.g. OpenGL drivers spawning new processes that revert MDF environment variable
		/// changes.
		/// </summary>
		public void AddToEnvironmentVariableWhiteList(string name)
		{
			NativeDlls.System.AddToEnvironmentWhiteList.Invoke(name.ToNullTerminatedUtf8());
		}

		public void AddToEnvironmentVariableWhiteList(IEnumerable<string> names)
		{
			foreach (var name in names)
			{
				NativeDlls.System.AddToEnvironmentWhiteList.Invoke(name.ToNullTerminatedUtf8());
			}
		}

		/// <summary>
		/// Asks again with a larger buffer if the first call reports that the required size exceeds
		/// 128 bytes. The same pattern is used by the getters that follow.
		/// </summary>
		public string LogFilePath()
		{
			byte[] logFilePathBuffer = new byte[128];
			int requiredSize = NativeDlls.System.LogFilePath.Invoke(logFilePathBuffer, (uint)logFilePathBuffer.Length);
			if (requiredSize > logFilePathBuffer.Length)
			{
				logFilePathBuffer = new byte[requiredSize];
				NativeDlls.System.LogFilePath.Invoke(logFilePathBuffer, (uint)logFilePathBuffer.Length);
			}
			return NullTerminatedUtf8ToString(logFilePathBuffer);
		}

		public string ApplicationLogFilePath()
		{
			byte[] pathBuffer = new byte[128];
			int requiredSize = NativeDlls.System.ApplicationLogFilePath.Invoke(pathBuffer, (uint)pathBuffer.Length);
			if (requiredSize > pathBuffer.Length)
			{
				pathBuffer = new byte[requiredSize];
				NativeDlls.System.ApplicationLogFilePath.Invoke(pathBuffer, (uint)pathBuffer.Length);
			}
			return NullTerminatedUtf8ToString(pathBuffer);
		}

		public string BaseConfigurationDirectory()
		{
			byte[] pathBuffer = new byte[128];
			int requiredSize = NativeDlls.System.BaseConfigurationDirectory.Invoke(pathBuffer, (uint)pathBuffer.Length);
			if (requiredSize > pathBuffer.Length)
			{
				pathBuffer = new byte[requiredSize];
				NativeDlls.System.BaseConfigurationDirectory.Invoke(pathBuffer, (uint)pathBuffer.Length);
			}
			return NullTerminatedUtf8ToString(pathBuffer);
		}

		public string ApplicationVersionSuffix()
		{
			byte[] buffer = new byte[128];
			int requiredSize = NativeDlls.System.ApplicationVersionSuffix.Invoke(buffer, (uint)buffer.Length);
			if (requiredSize > buffer.Length)
			{
				buffer = new byte[requiredSize];
				NativeDlls.System.ApplicationVersionSuffix.Invoke(buffer, (uint)buffer.Length);
			}
			return NullTerminatedUtf8ToString(buffer);
		}

		public string BranchVersion()
		{
			// Starts with a small 8-byte guess. Longer values are fetched by the resize-and-retry
			// step below.
			byte[] buffer = new byte[8];
			int requiredSize = NativeDlls.System.BranchVersion.Invoke(buffer, (uint)buffer.Length);
			if (requiredSize > buffer.Length)
			{
				buffer = new byte[requiredSize];
				NativeDlls.System.BranchVersion.Invoke(buffer, (uint)buffer.Length);
			}
			return NullTerminatedUtf8ToString(buffer);
		}

		public string BuildId()
		{
			byte[] buffer = new byte[32];
			int requiredSize = NativeDlls.System.BuildId.Invoke(buffer, (uint)buffer.Length);
			if (requiredSize > buffer.Length)
			{
				buffer = new byte[requiredSize];
				NativeDlls.System.BuildId.Invoke(buffer, (uint)buffer.Length);
			}
			return NullTerminatedUtf8ToString(buffer);
		}

		public string ApplicationFeatureStrings()
		{
			byte[] buffer = new byte[128];
			int requiredSize = NativeDlls.System.ApplicationFeatureStrings.Invoke(buffer, (uint)buffer.Length);
			if (requiredSize > buffer.Length)
			{
				buffer = new byte[requiredSize];
				NativeDlls.System.ApplicationFeatureStrings.Invoke(buffer, (uint)buffer.Length);
			}
			return NullTerminatedUtf8ToString(buffer);
		}

		/// <remarks>Must be called after FullApplicationName and ApplicationResourceName have been set in the environment</remarks>
		public void InitialiseApplicationInformation()
		{
			// FullProductName is never null, so only the ResourceName check can actually fail.
			if (FullProductName == null)
			{
				throw new ArgumentException(nameof(FullProductName));
			}

			if (ResourceName == null)
			{
				throw new ArgumentException(nameof(ResourceName));
			}

			// Python module path (the dictionary returned by 'python.feedback.translations()')
			// Is constructed as $FEATURE/resources/translations
			NativeDlls.System.SetApplicationInformation.Invoke(
				CompanyName.ToNullTerminatedUtf8(),
				ProductFamily.ToNullTerminatedUtf8(),
				ProductName.ToNullTerminatedUtf8(),
				FeatureName.ToNullTerminatedUtf8(),
				ResourceName.ToNullTerminatedUtf8(),
				string.Empty.ToNullTerminatedUtf8(),
				ApplicationLauncherPath.ToNullTerminatedUtf8());

			if (MdfEtcPath != null)
			{
				NativeDlls.System.SetEtcPath.Invoke(MdfEtcPath.ToNullTerminatedUtf8());
			}

			if (MdfBinaryPath != null)
			{
				NativeDlls.System.SetBinPath.Invoke(MdfBinaryPath.ToNullTerminatedUtf8());
			}
		}

		/// <summary>
		/// Walks up from the assembly directory until it finds this source file in a workspace
		/// checkout, and returns null on reaching the drive root. The drive root itself is never
		/// tested.
		/// </summary>
		private static string FindWorkspaceRoot()
		{
			// To make application startup a little bit faster EnvironmentLocator doesn't test the directory
			// the Launcher executable directory. But EnvironmentLocator has been refactored out of MDF so this code is isolated
			var mdfFileToLookFor = Path.Combine("mdf", "dotnet", "Mdf.Core", "MdfEnvironment.cs");
			var currentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			var driveRoot = Directory.GetDirectoryRoot(currentDirectory);
			while (!string.IsNullOrEmpty(currentDirectory) && !File.Exists(Path.Combine(currentDirectory, mdfFileToLookFor)))
			{
				currentDirectory = Path.GetDirectoryName(currentDirectory);
				if (currentDirectory == driveRoot)
				{
					return null;
				}
			}
			return currentDirectory;
		}
	}
}
