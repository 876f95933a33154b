using Alphaleonis.Win32.Filesystem;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CM2Interop;
using System.Windows.Controls;
using File = Alphaleonis.Win32.Filesystem.File;
using Path = Alphaleonis.Win32.Filesystem.Path;


namespace Examine3
{
	public static class Results
	{
		/// <summary>
		/// This is the number of possible user data items that can be in a GSI file.
		/// </summary>
		public static readonly int MAX_NUM_SOLID_USER_DATA_TYPES = 20;

		/// <summary>
		/// Whitespace a results file header line may hold on its own.
		/// </summary>
		public const string newLine = "\n";
		public const string returnCarraige = "\r";
		public const string tab = "\t";

		#region Materials

		/// <summary>
		/// The material for a solid stress analysis.
		/// </summary>
		public enum Material
		{
			[DescriptionWithFileLabel("Solids", "Solids")]
			SOLIDS,

			NUM_MATERIALS
		};

		/// <summary>
		/// Names of the material options.
		/// </summary>
		public static readonly IReadOnlyDictionary<Material, string> MATERIAL_NAMES =
			new Dictionary<Material, string>() {
			{ Material.SOLIDS, "Solids" }};

		/// <summary>
		/// Given the material, get the name associated with it
		/// </summary>
		/// <returns>The name, such as "Solids"</returns>
		public static string MaterialTypeToMaterialName(Material material)
		{
			// Returns null for any material other than SOLIDS.
			string str = null;

			if (material == Material.SOLIDS)
			{
				str = "Solids";
			}
			return str;
		}

		/// <summary>
		/// Get the icon for the material type
		/// </summary>
		/// <returns>The name of the resource for the icon</returns>
		public static string MaterialTypeToIcon(Material material)
		{
			string ret = "/Examine3/Icons/results/";

			if (material == Material.SOLIDS)
			{
				ret = ret + "results_material_solids.ico";
			}
			else
			{
				// Unknown materials get an empty icon name rather than the bare folder path.
				ret = "";
			}
			return ret;
		}

		/// <summary>
		/// Get the name of a predefined data type of the material, optionally followed by its units
		/// </summary>
		/// <returns>The name, or an empty string for an unknown material</returns>
		public static string DataTypeToName(Material material, ulong datatype, Units units, bool include_units)
		{
			string str = "";

			if (material == Material.SOLIDS)
			{
				str = ResultsSolidsMetaData.predefinedSolidDataTypeToName((SOLID_DATA_TYPES)datatype, false, null);
			}

			if (include_units)
			{
				// Units are appended even when the name is empty, giving a leading space for an
				// unknown material.
				str = str + " " + DataTypeUnits(material, datatype, units, true, Units.LabelLength.SHORT);
			}
			return str;
		}

		/// <summary>
		/// Get the units label of a predefined data type of the material
		/// </summary>
		/// <returns>The units label, or an empty string for an unknown material</returns>
		public static string DataTypeUnits(Material material, ulong dataType, Units units, bool include_brackets = true, Units.LabelLength label_length = Units.LabelLength.SHORT)
		{
			string str = "";

			if (material == Material.SOLIDS)
			{
				str = ResultsSolidsMetaData.DataTypeUnits(dataType, units, include_brackets, label_length);
			}
			return str;
		}

		/// <summary>
		/// Get the icon of a predefined data type of the material
		/// </summary>
		/// <returns>The name of the resource for the icon, or an empty string for an unknown material</returns>
		public static string predefinedDataTypeToIcon(Material material, ulong dataType)
		{
			string ret = "";

			if (material == Material.SOLIDS)
			{
				ret = ResultsSolidsMetaData.predefinedDataTypeToIcon(dataType);
			}
			return ret;
		}
		#endregion

		#region Solid User Data Var Types

		/// <summary>
		/// Enum of all possible user data variables stored in coupled solid physics results.
		/// </summary>
		public enum UserDataSolidVars
		{
			SIGMA_1,
			SIGMA_2,
			SIGMA_3,
			STRESS_MEAN,
			DIFFERENTIAL_STRESS,
			VON_MISES_STRESS,
			ANGELIER_STRESS_RATIO,
			SPALLING,
			SIGMA_XX,
			SIGMA_YY,
			SIGMA_ZZ,
			SIGMA_XY,
			SIGMA_YZ,
			SIGMA_XZ,
			DISP_X,
			DISP_Y,
			DISP_Z,
			DISP_TOTAL,
			STRENGTH_FACTOR,
			LOC_X,
			LOC_Y,
			LOC_Z,
			POISSON_RATIO,
			YOUNGS_MODULUS,
			COMPRESSIVE_STRENGTH,
			MB_PARAM,
			S_PARAM,
			A_PARAM,
			PEAK_COHESION,
			PEAK_FRICTION_ANGLE,
			PEAK_TENSILE_STRENGTH,
			NORMAL_DISPLACEMENT,
			TANGENTIAL_DISPLACEMENT,
			NORMAL_STRESS,
			SHEAR_STRESS,
			SLIP_TENDENCY,
			DILATION_TENDENCY,
			INVALID_DATA
		}

		public enum UserDataSolidVarCategories
		{
			STRESS,
			MATERIAL_DATA,
			JOINTS
		}

		public static readonly Dictionary<UserDataSolidVars, string> USER_DATA_VAR_LABELS
		= new Dictionary<UserDataSolidVars, string>()
		{
			{UserDataSolidVars.SIGMA_1, "s1"},
			{UserDataSolidVars.SIGMA_2, "s2"},
			{UserDataSolidVars.SIGMA_3, "s3"},
			{UserDataSolidVars.STRESS_MEAN, "mean"},
			{UserDataSolidVars.DIFFERENTIAL_STRESS, "ds"},
			{UserDataSolidVars.VON_MISES_STRESS, "vms"},
			{UserDataSolidVars.ANGELIER_STRESS_RATIO, "asr"},
			{UserDataSolidVars.SIGMA_XX, "sxx"},
			{UserDataSolidVars.SIGMA_YY, "syy"},
			{UserDataSolidVars.SIGMA_ZZ, "szz"},
			{UserDataSolidVars.SIGMA_XY, "sxy"},
			{UserDataSolidVars.SIGMA_YZ, "syz"},
			{UserDataSolidVars.SIGMA_XZ, "sxz"},
			{UserDataSolidVars.DISP_X, "dx"},
			{UserDataSolidVars.DISP_Y, "dy"},
			{UserDataSolidVars.DISP_Z, "dz"},
			{UserDataSolidVars.DISP_TOTAL, "dt"},
			{UserDataSolidVars.STRENGTH_FACTOR, "sf"},
			{UserDataSolidVars.LOC_X, "x"},
			{UserDataSolidVars.LOC_Y, "y"},
			{UserDataSolidVars.LOC_Z, "z"},
			{UserDataSolidVars.POISSON_RATIO, "pr"},
			{UserDataSolidVars.YOUNGS_MODULUS, "ym"},
			{UserDataSolidVars.COMPRESSIVE_STRENGTH, "cmp"},
			{UserDataSolidVars.MB_PARAM, "mb"},
			{UserDataSolidVars.S_PARAM, "s"},
			{UserDataSolidVars.A_PARAM, "a"},
			{UserDataSolidVars.PEAK_COHESION, "pc"},
			{UserDataSolidVars.PEAK_FRICTION_ANGLE, "pfa"},
			{UserDataSolidVars.PEAK_TENSILE_STRENGTH, "pts"},
			{UserDataSolidVars.SPALLING, "sp"},
			{UserDataSolidVars.NORMAL_DISPLACEMENT, "un"},
			{UserDataSolidVars.TANGENTIAL_DISPLACEMENT, "ut"},
			{UserDataSolidVars.NORMAL_STRESS, "tn"},
			{UserDataSolidVars.SHEAR_STRESS, "tt"},
			{UserDataSolidVars.SLIP_TENDENCY, "slip"},
			{UserDataSolidVars.DILATION_TENDENCY, "dil"},
		};


		/// <summary>
		/// Gets all user data var types associated each category.
		/// NOTE: The list is returned in the order they are declared in the enum
		/// </summary>
		public static List<UserDataSolidVars> getAllUserDataVarTypesForCategory(UserDataSolidVarCategories dataCat)
		{
			List<UserDataSolidVars> dataTypes = new List<UserDataSolidVars>();

			// Loop through all the user data var types
			for (int i = 0; i < EnumUtil<UserDataSolidVars>.Count - 1; i++)
			{
				UserDataSolidVars dataType = (UserDataSolidVars)i;

				if (getUserDataVarCategory(dataType) == dataCat)
				{
					dataTypes.Add(dataType);
				}
			}

			return dataTypes;
		}

		/// <summary>
		/// Given the user data var type get its category.
		/// </summary>
		/// <param name="dataType">Var type to get the category of</param>
		/// <returns>Category</returns>
		public static UserDataSolidVarCategories getUserDataVarCategory(UserDataSolidVars dataType)
		{
			switch (dataType)
			{
				case UserDataSolidVars.SIGMA_1:
				case UserDataSolidVars.SIGMA_2:
				case UserDataSolidVars.SIGMA_3:
				case UserDataSolidVars.STRESS_MEAN:
				case UserDataSolidVars.DIFFERENTIAL_STRESS:
				case UserDataSolidVars.VON_MISES_STRESS:
				case UserDataSolidVars.ANGELIER_STRESS_RATIO:
				case UserDataSolidVars.SPALLING:
				case UserDataSolidVars.SIGMA_XX:
				case UserDataSolidVars.SIGMA_YY:
				case UserDataSolidVars.SIGMA_ZZ:
				case UserDataSolidVars.SIGMA_XY:
				case UserDataSolidVars.SIGMA_YZ:
				case UserDataSolidVars.SIGMA_XZ:
				case UserDataSolidVars.DISP_X:
				case UserDataSolidVars.DISP_Y:
				case UserDataSolidVars.DISP_Z:
				case UserDataSolidVars.DISP_TOTAL:
				case UserDataSolidVars.STRENGTH_FACTOR:
				case UserDataSolidVars.LOC_X:
				case UserDataSolidVars.LOC_Y:
				case UserDataSolidVars.LOC_Z:
					return UserDataSolidVarCategories.STRESS;

				case UserDataSolidVars.NORMAL_DISPLACEMENT:
				case UserDataSolidVars.TANGENTIAL_DISPLACEMENT:
				case UserDataSolidVars.NORMAL_STRESS:
				case UserDataSolidVars.SHEAR_STRESS:
				case UserDataSolidVars.SLIP_TENDENCY:
				case UserDataSolidVars.DILATION_TENDENCY:
					return UserDataSolidVarCategories.JOINTS;

				case UserDataSolidVars.POISSON_RATIO:
				case UserDataSolidVars.YOUNGS_MODULUS:
				case UserDataSolidVars.COMPRESSIVE_STRENGTH:
				case UserDataSolidVars.MB_PARAM:
				case UserDataSolidVars.S_PARAM:
				case UserDataSolidVars.A_PARAM:
				case UserDataSolidVars.PEAK_COHESION:
				case UserDataSolidVars.PEAK_FRICTION_ANGLE:
				case UserDataSolidVars.PEAK_TENSILE_STRENGTH:
					return UserDataSolidVarCategories.MATERIAL_DATA;
			}

			// Any value not listed above, including INVALID_DATA, falls back to STRESS.
			return UserDataSolidVarCategories.STRESS;
		}

		/// <summary>
		/// Converts user data var type to the stage prefix string
		/// </summary>
		/// <returns>The string</returns>
		public static string userDataVarTypeToLabel(UserDataSolidVars dataType, DataStageType stageType)
		{
			// Throws KeyNotFoundException for INVALID_DATA, which has no label.
			string strLabel = USER_DATA_VAR_LABELS[dataType];

			switch (stageType)
			{
				case DataStageType.REF:
					// Reference-stage labels get an "r" prefix and difference labels a "d" prefix,
					// e.g. "s1" becomes "rs1" or "ds1".
					strLabel = "r" + strLabel;
					break;

				case DataStageType.DIFF:
					strLabel = "d" + strLabel;
					break;

				case DataStageType.THIS:
					break;
			}
			return strLabel;
		}

		#endregion

		#region parsing header lines -- used for fieldpoints and solids files

		/// <summary>
		/// For a given line of content (such as:   Version: 1.0) get the header (Version) and the associated value (1.0)
		/// </summary>
		/// <param name="lineContent"> The contents of the line</param>
		/// <param name="headerLabel"> The returned header</param>
		/// <param name="headerValue"> The returned value</param>
		public static void ParseHeaderLabelValueFromLine(string lineContent, out string headerLabel, out string headerValue)
		{
			if (lineContent == "" || lineContent == null)
			{
				headerLabel = "";
				headerValue = "";
				return;
			}

			// The last colon splits the line, so "Time: 12:30" gives label "Time: 12" and value
			// "30"; a line without a colon makes Substring throw.
			int indexOfSep = lineContent.LastIndexOf(':');
			headerLabel = lineContent.Substring(0, indexOfSep);
			headerValue = lineContent.Substring(indexOfSep + 1);
			headerValue = StringExtension.RemovePrecedingSpace(headerValue);
		}

		/// <summary>
		/// Build the ordered list of the user data types or data types from the headerValue line
		/// These are used in the interpolant file for example. It contains labelled data
		/// </summary>
		/// <typeparam name="T">The type of data such as FileContentType or UserDataSolidVars</typeparam>
		/// <param name="resultsOrder"> The header value</param>
		/// <param name="contentTypeMap">The interpolant order list</param>
		/// <param name="fileContentFromFileLabel">Function on how to convert the comma separated element to the type</param>
		public static void InitializeResultMapFromHeaderLine<T>(string resultsOrder, out List<T> contentTypeMap, Func<string, T> fileContentFromFileLabel) where T : Enum
		{
			// Each comma-separated item is converted in order, so list positions match the column
			// order in the header.
			string[] items = resultsOrder.Split(',');

			// Reserve the appropriate size for the list
			contentTypeMap = new List<T>(items.Length);

			// Loop through each type
			for (int i = 0; i < items.Count(); i++)
			{
				// Remove the unnecessary space
				string item = StringExtension.RemovePrecedingSpace(items[i]);

				// Add the content type to the list
				contentTypeMap.Add(fileContentFromFileLabel(item));
			}
		}

		#endregion

		#region results file prefixes

		/// <summary>
		/// This lists the possible types of result files sotred in the resulst folder on disk
		/// Corresponds with RESULTS_FILE_PREFIXES below.
		/// </summary>
		public enum FileTypes
		{
			SOLIDS,
			STRESS_GRIDS,
		};

		/// <summary>
		/// This is the string prefix for the name of the corresponding results file
		/// Used for file reading in
		/// </summary>
		public static readonly Dictionary<FileTypes, string> RESULTS_FILE_PREFIXES
			= new Dictionary<FileTypes, string>(EnumUtil<FileTypes>.Count)
			{ {FileTypes.SOLIDS, "solids"},
		  {FileTypes.STRESS_GRIDS, "fieldpoints"} };

		#endregion

		#region object classes

		/// <summary>
		/// The type of result:
		///   solid: rock, intact or jointed
		///   interpolant: grid of interpolated rock stress points
		///   </summary>
		public enum ResultType
		{
			SOLID_RESULT,
			FIELD_POINT_RESULT
		};

		/// <summary>
		/// For a display stage, is viewetable history range results
		/// </summary>
		public enum RangeReadiness
		{
			NOT_APPLICABLE,
			NOT_YET_COMPUTED,
			RANGE_READY
		}

		/// <summary>
		/// For each data object
		///   Known for the reference stage
		///   Known for all stages except the reference stage
		///   Calculated after the diff stage is determined
		/// </summary>
		public enum DataStageType
		{
			THIS,
			REF,
			DIFF
		};

		#endregion

		#region error tracking

		/// <summary>
		/// Returns null if there is not a problem.
		/// </summary>
		/// <param name="baseFilename">The base filename for this project.</param>
		public static string getComputeProblemString(string baseFilename, Examine3Project stageSource)
		{
			// A failure to compute takes priority; non-convergence is only checked when the engine
			// finished.
			string ret = null;
			int info;
			if (getDidNotCompute(baseFilename, stageSource, out info))
			{
				// Stage indices are 0-based here, so 1 is added to show the stage number the user
				// sees.
				ret = "Error: The engine did not finish computing stage " + (info + 1) + ".";
			}
			else if (getDidNotConverge(baseFilename, stageSource, out info))
			{
				ret = "Warning: The number of iterations exceeded the maximum number allowable in stage " + (info + 1) + "." + Environment.NewLine +
					"Convergence may not have been established or the problem is unstable.";
			}
			return ret;
		}

		/// <summary>
		/// Checks the engine log for "Iteration count = Maximum number of iterations".
		/// </summary>
		/// <param name="baseFilename">The base filename for the project</param>
		/// <param name="nonConvergenceStage">The stage of non-convergence</param>
		public static bool getDidNotConverge(string baseFilename, Examine3Project stageSource, out int nonConvergenceStage)
		{
			bool ret = false;
			nonConvergenceStage = -1;

			// Look for convergence failures in the engine LOG
			bool hasConvergenceError = false;
			string logFilename = getEngineLogFilename(baseFilename);
			if (File.Exists(logFilename))
			{
				try
				{
					// Access the file
					using (StreamReader sr = new StreamReader(File.Open(logFilename, FileMode.Open, FileAccess.Read)))
					{
						// Parse the file
						string sLine = sr.ReadLine();
						while (sLine != null)
						{
							// Each "STAGE: n" line records the 1-based stage n as 0-based, so the
							// last stage line before the iteration message names the failing
							// stage, e.g. "STAGE: 3" gives 2.
							if (String.Compare(sLine, 0, "STAGE: ", 0, "STAGE: ".Length) == 0)
							{
								string[] tokens = sLine.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
								// Convert.ToInt32 throws a FormatException, not an IOException,
								// when the token is not a number, so that case is not caught here.
								nonConvergenceStage = Convert.ToInt32(tokens[1]);
								nonConvergenceStage -= 1;
							}
							else if (sLine.IndexOf("Iteration count = Maximum number of iterations") != -1)
							{
								hasConvergenceError = true;
								// Scanning stops at the first non-convergence message, so only the
								// earliest affected stage is reported.
								break;
							}
							sLine = sr.ReadLine();
						}
					}
				}
				catch (IOException)
				{
					nonConvergenceStage = -1;
					return false;
				}
			}

			if (hasConvergenceError)
			{
				// A stage index beyond the project's stage count is not reported, so a log from a
				// project with more stages than now defined returns false.
				ret = (nonConvergenceStage <= (stageSource.NumStages - 1));
			}
			else
			{
				// Resetting to -1 keeps a stage number read from the log from leaking out when no
				// convergence error was found.
				nonConvergenceStage = -1;
			}

			return ret;
		}

		/// <summary>
		/// Checks the engine log to see if it did not successfully finish
		/// </summary>
		/// <param name="baseFilename">The project base filename</param>
		/// <param name="engineFailureStage">The stage of computation </param>
		public static bool getDidNotCompute(string baseFilename, IStagedProject stageSource, out int engineFailureStage)
		{
			bool ret = false;
			int nStages = 0; // 0 = INVALID_STAGE

			// Check Log
			string logFilename = getEngineLogFilename(baseFilename);
			if (File.Exists(logFilename))
			{
				bool hasFinishedWriting = false;

				try
				{
					using (StreamReader sr = new StreamReader(File.Open(logFilename, FileMode.Open, FileAccess.Read)))
					{
						string sLine = sr.ReadLine();
						while (sLine != null)
						{
							// A "STAGE: n" line marks writing as started; a later "Time to write
							// results:" or "Old groundwater results were used" line marks that
							// stage as finished, so a log ending after a stage line means the
							// stage never finished.
							if (String.Compare(sLine, 0, "STAGE: ", 0, "STAGE: ".Length) == 0)
							{
								hasFinishedWriting = true;
								string[] tokens = sLine.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
								nStages = Convert.ToInt32(tokens[1]);
							}
							else if (String.Compare(sLine, 0, "Time to write results:", 0, "Time to write results:".Length) == 0)
							{
								hasFinishedWriting = false;
							}
							else if (String.Compare(sLine, 0, "Old groundwater results were used", 0, "Old groundwater results were used".Length) == 0)
							{
								hasFinishedWriting = false;
							}
							sLine = sr.ReadLine();
						}
					}
				}
				catch (IOException)
				{
					// Something went wrong, indicating some error in the engine
					engineFailureStage = -1;
					return false;
				}

				// If not completed writing, or it made it through no stages, then return true ("engine did not compute properly.")
				if (hasFinishedWriting || nStages < stageSource.NumStages)
				{
					ret = (nStages <= stageSource.NumStages);
				}
				else
				{
					// A log showing every stage finished means success, signalled as -1.
					nStages = -1;
				}
			}
			else
			{
				// With no engine log at all the result is false with a failure stage of -1.
				nStages = -1;
			}

			// Convert the formatting for the given stage information to work as an 0-based array.
			// Example: 
			//   nStages = -1: Engine Failed
			//   nStages = 0: Engine Failed on the first stage
			//   nStages = 1: Engine Failed on the second stage
			if (nStages == 0)
			{
				engineFailureStage = 0;
			}
			else if (nStages == -1)
			{
				engineFailureStage = -1;
			}
			else
			{
				engineFailureStage = nStages - 1;
			}

			return ret;
		}

		#endregion

		#region filename and folders
		/// <summary>
		/// Given the file's base filetype, returns th full name with path of the engine log
		/// </summary>
		/// <param name="baseFilename">The user input filename</param>
		public static string getEngineLogFilename(string baseFilename)
		{
			return getResultsFolderName(baseFilename) + "engine.log";
		}

		/// <summary>
		/// Given the file's base filetype, returns th full name with path of the engine error file
		/// </summary>
		/// <param name="baseFilename">The user input filename</param>
		public static string getEngineErrorFilename(string baseFilename)
		{
			return getResultsFolderName(baseFilename) + "engine.err";
		}

		/// <summary>
		/// The compute helper is stored outside of the results file
		/// </summary>
		public static string GetComputeHelperFilename(string baseFilename)
		{
			// Everything up to and including the last backslash is the folder; with no backslash
			// the folder is empty and the whole name is kept.
			string folderName = baseFilename.Substring(0, baseFilename.LastIndexOf('\\') + 1);
			string newBaseName = baseFilename.Replace(folderName, "");

			// The helper file sits beside the project file, not inside the results folder.
			string computeHelperFile = folderName + newBaseName + ".ex3comphelper";
			return computeHelperFile;
		}

		/// <summary>
		/// Given the file's base filetype, returns th full name with path of the engine CRC file
		/// </summary>
		/// <param name="baseFilename">The user input filename</param>
		public static string getEngineCRCFilename(string baseFilename)
		{
			return getResultsFolderName(baseFilename) + "engine.crc";
		}

		public static string getResultsFilename(Results.Material mat, string baseFilename, Stage stage, IStagedProject stageSource)
		{
			string resultsFilename = "";
			if (mat == Material.SOLIDS)
			{
				resultsFilename = ResultsSolidsMetaData.getResultsSolidsFilename(baseFilename, stage, stageSource);
			}
			return resultsFilename;
		}

		public static string getResultsFilenameStageText(Stage stage, IStagedProject stageSource)
		{
			// Result file stage text is the 1-based stage number, e.g. index 0 gives "1".
			return (stageSource.getIndex(stage) + 1).ToString();
		}

		public static string getResultsFolderName(string baseFilename)
		{
			// The results folder is the base filename itself, with trailing spaces replaced by
			// underscores, and a separator is appended so file names can be concatenated directly.
			string folder = StringExtension.ReplaceTrailingSpaceWithUnderscore(baseFilename);
			return folder + Path.DirectorySeparatorChar;
		}

		#endregion

		#region user data

		/// <summary>
		/// The user data types and label strings in all stages from solid01.gsi
		/// </summary>
		public static readonly UserDataDetails userDataDetails = new UserDataDetails();

		/// <summary>
		/// The association between a user data string label (such as sxx in solid01.gsi, 
		/// and the type of solid data used, such as SIGMA_XX and the type of stage
		/// (THIS relative to the current display stage).
		/// </summary>
		public static readonly Dictionary<string, Tuple<UserDataSolidVars, DataStageType>>
		   USER_DATA_VAR_LABEL_TO_TYPE = new Dictionary<string, Tuple<UserDataSolidVars, DataStageType>>();

		/// <summary>
		/// Builds the reverse label map once; labels must be unique or Add throws and the type
		/// fails to initialise.
		/// </summary>
		static Results()
		{
			// Create label to data type mappings for fast lookup
			for (int varTypeInt = 0; varTypeInt < EnumUtil<UserDataSolidVars>.Count; varTypeInt++)
			{
				UserDataSolidVars varType = (UserDataSolidVars)varTypeInt;

				// INVALID_DATA is skipped because it has no entry in USER_DATA_VAR_LABELS.
				if (varType != UserDataSolidVars.INVALID_DATA)
				{
					USER_DATA_VAR_LABEL_TO_TYPE.Add(USER_DATA_VAR_LABELS[varType],
					  Tuple.Create(varType, Results.DataStageType.THIS));
				}
			}
		}

		/// <summary>
		/// Get the data type (with the stage type) from the user data label in
		/// the gsi files, such as s1. THIS is the stage type,
		/// so "s1" returns SIGMA_1, THIS. Returns null for an unknown label.
		/// </summary>
		public static Tuple<UserDataSolidVars, DataStageType> getUserDataVarType(string varName)
		{
			// Only THIS-stage labels are registered, so prefixed labels such as "rs1" return null.
			if (!USER_DATA_VAR_LABEL_TO_TYPE.TryGetValue(varName, out Tuple<UserDataSolidVars, DataStageType> stressType))
			{
				stressType = null;
			}
			return stressType;
		}

		/// <summary>
		/// Checks to see whether the given name is a valid var name
		/// </summary>
		/// <param name="varName">The label for the var in a history file</param>
		public static bool getIsValidUserDataVarLabel(string varName)
		{
			Tuple<UserDataSolidVars, DataStageType> stressType = getUserDataVarType(varName);
			// INVALID_DATA is never in the map, so its check is only defensive.
			return stressType != null && stressType.Item1 != UserDataSolidVars.INVALID_DATA;
		}

		/// <summary>
		/// Converts user data var type to it's full name, such as Total Displacement
		/// </summary>
		public static string userDataVarTypeToName(UserDataSolidVars dataType)
		{
			string str = null;

			switch (dataType)
			{
				case UserDataSolidVars.SIGMA_1:
					str = "Sigma 1";
					break;

				case UserDataSolidVars.SIGMA_2:
					str = "Sigma 2";
					break;

				case UserDataSolidVars.SIGMA_3:
					str = "Sigma 3";
					break;

				case UserDataSolidVars.STRESS_MEAN:
					str = "Mean Stress";
					break;

				case UserDataSolidVars.DIFFERENTIAL_STRESS:
					str = "Differential Stress";
					break;

				case UserDataSolidVars.VON_MISES_STRESS:
					str = "Von Mises Stress";
					break;

				case UserDataSolidVars.ANGELIER_STRESS_RATIO:
					str = "Angelier Stress Ratio";
					break;

				case UserDataSolidVars.SIGMA_XX:
					str = "Sigma XX";
					break;

				case UserDataSolidVars.SIGMA_YY:
					str = "Sigma YY";
					break;

				case UserDataSolidVars.SIGMA_ZZ:
					str = "Sigma ZZ";
					break;

				case UserDataSolidVars.SIGMA_XY:
					str = "Sigma XY";
					break;

				case UserDataSolidVars.SIGMA_YZ:
					str = "Sigma YZ";
					break;

				case UserDataSolidVars.SIGMA_XZ:
					str = "Sigma XZ";
					break;

				case UserDataSolidVars.DISP_X:
					str = "X Displacement";
					break;

				case UserDataSolidVars.DISP_Y:
					str = "Y Displacement";
					break;

				case UserDataSolidVars.DISP_Z:
					str = "Z Displacement";
					break;

				case UserDataSolidVars.DISP_TOTAL:
					str = "Total Displacement";
					break;

				case UserDataSolidVars.STRENGTH_FACTOR:
					str = "Strength Factor";
					break;

				case UserDataSolidVars.LOC_X:
					str = "X Location";
					break;

				case UserDataSolidVars.LOC_Y:
					str = "Y Location";
					break;

				case UserDataSolidVars.LOC_Z:
					str = "Z Location";
					break;

				case UserDataSolidVars.POISSON_RATIO:
					str = "Poisson's Ratio";
					break;

				case UserDataSolidVars.YOUNGS_MODULUS:
					str = "Young's Modulus";
					break;

				case UserDataSolidVars.COMPRESSIVE_STRENGTH:
					str = "Compressive Strength";
					break;

				case UserDataSolidVars.MB_PARAM:
					str = "mb Parameter";
					break;

				case UserDataSolidVars.S_PARAM:
					str = "s Parameter";
					break;

				case UserDataSolidVars.A_PARAM:
					str = "a Parameter";
					break;

				case UserDataSolidVars.PEAK_COHESION:
					str = "Peak Cohesion";
					break;

				case UserDataSolidVars.PEAK_FRICTION_ANGLE:
					str = "Peak Friction Angle";
					break;

				case UserDataSolidVars.PEAK_TENSILE_STRENGTH:
					str = "Peak Tensile Strength";
					break;

				case UserDataSolidVars.SPALLING:
					str = "Spalling Criterion";
					break;

				case UserDataSolidVars.NORMAL_DISPLACEMENT:
					str = "Normal Displacement";
					break;

				case UserDataSolidVars.TANGENTIAL_DISPLACEMENT:
					str = "Tangential Displacement";
					break;

				case UserDataSolidVars.NORMAL_STRESS:
					str = "Normal Stress";
					break;

				case UserDataSolidVars.SHEAR_STRESS:
					str = "Shear Stress";
					break;

				case UserDataSolidVars.SLIP_TENDENCY:
					str = "Slip Tendency";
					break;

				case UserDataSolidVars.DILATION_TENDENCY:
					str = "Dilation Tendency";
					break;
			}

			return str;
		}
		#endregion

		/// <summary>
		/// Defines the values allowable for SolidResults::getUserDataType result.
		/// When an error occurs, different parts of the Examine3D infrastructure should handle this differently,
		/// such as displaying an error message to the user, or just not generating legends during
		/// history plotting, otherwise every history plot would have a "Data Failed" legend.
		/// </summary>
		public enum EngineError
		{
			/// <summary>
			/// No error. Things can proceed normally.
			/// </summary>
			NONE,
			/// <summary>
			/// The engine didn't compute, so there are no results, or the results are generally no longer reliable.
			/// </summary>
			NORESULTS,
			/// <summary>
			/// The engine calculated results, but did not converge (arrive at a correct solution before hitting the maximum number of iterations).
			/// </summary>
			NONCONVERGENCE,

			NUM_ERRORS
		};
	}

}
