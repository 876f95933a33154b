using BlockModel;
using LORRAVIA;
using Dallatix;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace RS3
{
    /// <summary>
    /// Module to show RS2 integration stage
    /// i.e. export RS2 contour file from planar section data and launch the corresponding RS2 product with this RS2 file.
    /// </summary>
    public class RS2Integration
    {
        /// <summary>
        /// RS2 file extension .fez
        /// </summary>
        public const string RS2_EXTENSION = ".fez";

        /// <summary>
        /// Registry key for RS2 v9 and below
        /// </summary>
        public const string RS2_VERSION_9_REGISTRY = @"Software\Rocscience\Phase2 9.0";

        /// <summary>
        /// Registry key for RS2 v10
        /// </summary>
        public const string RS2_VERSION_10_REGISTRY = @"Software\Rocscience\RS2 10.0";

        /// <summary>
        /// Registry key for RS2 v11
        /// </summary>
        public const string RS2_VERSION_11_REGISTRY = @"SOFTWARE\Rocscience\RS2 11.0";

        /// <summary>
        /// Integration folder name.
        /// </summary>
        public const string RS2_INTEGRATION_FOLDER_NAME = "RS2";

        private RS3Project _rs3Project;
        private Stage _currentStage;
        private SingleSectionData _sectionData;

        /// <summary>
        /// Creates RS2Integration from given RS3 project, stage and section data.
        /// </summary>
        /// <param name="rs3Project"></param>
        /// <param name="currentStage"></param>
        /// <param name="sectionData"></param>
        public RS2Integration(RS3Project rs3Project, Stage currentStage, SingleSectionData sectionData)
        {
            // Holds references only; the project, stage and section are read later when the file
            // path is built and when the export runs.
            _rs3Project = rs3Project;
            _currentStage = currentStage;
            _sectionData = sectionData;
        }

        ///<summary>
        /// Creates rs2 file if it doesn't exist and opens it in the Modeler.
        /// If the file already exists, it will open existing file in Modeler.
        /// If overwrite is true, it will create a new file, overwriting existing file, and open new one.
        /// </summary>
        /// <param name="overwrite"></param>
        /// <param name="errMsg"></param>
        /// <param name="issues"></param>
        /// <returns>true if creating and opening file was successful, or file already exists and open it was successful.</returns>
        public bool CreateRS2FileAndOpenModeler(bool overwrite, out string errMsg, out ImportExportIssuesSet issues)
        {
            // Every out parameter has to be assigned before any return, so errMsg starts empty and
            // is then overwritten by the create and open calls.
            errMsg = "";

            // overwrite is passed through, so a true value rebuilds the file before the Modeler
            // opens it, and false opens whatever file already sits at the default path.
            if (CreateRS2File(overwrite, out string rs2fileLocation, out errMsg, out issues))
            {
                if (OpenRS2ModelerWithFile(rs2fileLocation, out errMsg))
                {
                    return true;
                }
                else
                {
                    // Wraps the launcher's message and keeps the file path, because the export has
                    // already succeeded and the file stays on disk.
                    errMsg = "RS2 file is successfully created but RS2 Modeler cannot open due to the following issue:\n\n\"" + errMsg + "\"\n\nYou can find the exported RS2 file here: " + rs2fileLocation;
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        ///<summary>
        /// Creates rs2 file if it doesn't exist and opens it in the Compute.
        /// If the file already exists, it will open existing file in Compute.
        /// </summary>
        /// <param name="errMsg"></param>
        /// <param name="issues"></param>
        /// <returns>true if creating and opening file was successful, or file already exists and open it was successful.</returns>
        public bool CreateRS2FileAndOpenCompute(out string errMsg, out ImportExportIssuesSet issues)
        {
            errMsg = "";

            // Compute never forces a re-export; an existing file is opened as it stands, even if
            // the section has changed since it was written.
            if (CreateRS2File(false, out string rs2fileLocation, out errMsg, out issues))
            {
                if (OpenRS2ComputeWithFile(rs2fileLocation, out errMsg))
                {
                    return true;
                }
                else
                {
                    errMsg = "RS2 file is successfully created but RS2 Compute cannot open due to the following issue:\n\n\"" + errMsg + "\"\n\nYou can find the exported RS2 file here: " + rs2fileLocation;
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        ///<summary>
        ///Open RS2 Interpret with the file where RS2 file is created together with RS3 file.
        ///</summary>
        /// <param name="errMsg"></param>
        /// <returns>true if open succeeded, or false if RS2 Interpret open failed.</returns>
        public bool OpenInterpret(out string errMsg)
        {
            errMsg = "";

            //get rs2 file and check if it exists
            string rs2file = GetDefaultRS2FileName();
            // When there is no exported file this returns false with errMsg left empty, so the
            // caller can't tell a missing export from a launch failure by the message.
            if (File.Exists(rs2file))
            {
                if (OpenRS2InterpretWithFile(rs2file, out errMsg))
                {
                    return true;
                }
                else
                {
                    errMsg = "RS2 Interpret cannot open due to the following issue:\n\n\"" + errMsg + "\"\n\nYou can find the exported RS2 file here: " + rs2file;
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Create the default RS2 file if it's not already created. If the file already exists,
        /// you can overwrite it by specifying overwrite = true. Then it will creaet another default file. 
        /// Otherwise, specifying overwrite = false will not overwrite the file.
        /// </summary>
        /// <param name="overwrite"></param>
        /// <param name="rs2fileLocation"></param>
        /// <param name="errMsg"></param>
        /// <param name="issues"></param>
        /// <returns></returns>
        public bool CreateRS2File(bool overwrite, out string rs2fileLocation, out string errMsg, out ImportExportIssuesSet issues)
        {
            errMsg = "";
            issues = null;

            //get file location string
            rs2fileLocation = GetDefaultRS2FileName();

            // The file name is empty when the project has never been saved or the section is null,
            // and both cases end in the error branch below.
            if (rs2fileLocation != "" && _sectionData != null)
            {
                // With overwrite false and the file already present, nothing is exported and this
                // counts as success, with issues left null.
                if (overwrite || !File.Exists(rs2fileLocation))
                {
                    //create RS2 file here

                    //NOTE: SectionData geometry is a copy of original geometry. This gets the coordinates correctly.
                    IDictionary<GeometryNode, List<PolygonWithHoles>> geom_bounds = _sectionData.GeometryTo2DContoursInWorldSpace();
                    //geom bounds can return valid obj but empty dictionary

                    //Export RS2 bounds as per total section region (including filling regions), NOT the raw section data!
                    if (geom_bounds is Dictionary<GeometryNode, List<PolygonWithHoles>>)
                    {
                        // The exporter gets the target path and the whole section data, not
                        // geom_bounds, so the written regions come from the exporter's own reading
                        // of the section.
                        PlanarSectionRS2Exporter pse = new PlanarSectionRS2Exporter(rs2fileLocation, _rs3Project, _currentStage, _sectionData);

                        if (pse.Export())
                        {
                            // issues is set only on a successful export; every other path leaves
                            // it null, so callers must check for null before reading it.
                            issues = pse.IssuesSet;
                            return true;
                        }
                        else
                        {
                            errMsg = "Error occurred in planar section rs2 exporter.";
                            return false;
                        }
                    }
                    else
                    {
                        errMsg = "Geometry to 2D Contour Dictionary is null.";
                        return false;
                    }
                }
                else
                {
                    //it's okay not to overerite
                    return true;
                }
            }
            else
            {
                errMsg = "Can't get default RS2 files folder location or section data is null.";
                return false;
            }
        }

        ///<summary>
        /// Returns if we have exported RS2 file. 
        /// </summary>
        /// <returns></returns>
        public bool Exported()
        {
            // Returns false for an unsaved project, because the default name is empty then and
            // File.Exists on an empty path returns false.
            return File.Exists(GetDefaultRS2FileName());
        }

        /// <summary>
        /// Gets the complete file path for default RS2 file
        /// </summary>
        /// <returns></returns>
        public string GetDefaultRS2FileName()
        {
            //return empty if can't find it!
            string name = "";
            //get the rs2 folder
            string path = GetDefaultRS2FilesContainingFolderPath();//use all files in this folder
            // The file name comes from the section name alone, so sections with the same name
            // share one file and overwrite each other.
            if (path != "" && _sectionData != null)
            {
                // Builds <project folder>\<title>\RS2\<section name>.fez. The section name goes in
                // as it stands and is not checked for characters a path cannot hold.
                name = path + @"\" + _sectionData.Name + RS2_EXTENSION;
            }
            return name;
        }

        /// <summary>
        /// Get the default RS2 files containing folder path. This will return the RS2 folder path on the present location,
        /// which contains the RS2 files added for this section and stage. This will return empty string if RS3 project is new.
        /// </summary>
        /// <returns></returns>
        public string GetDefaultRS2FilesContainingFolderPath()
        {
            string path = "";
            //path is the project's path with the filename of RS2
            if (!_rs3Project.IsNewNoLocation)//has been saved before
            {
                // Title is trimmed so that leading or trailing spaces do not form part of the
                // folder name. The folder is a sibling of the project file.
                string rs3FilePath = System.IO.Path.GetDirectoryName(_rs3Project.Location) + @"\" + _rs3Project.Title.Trim();
                if (!Directory.Exists(rs3FilePath))
                {
                    // Building this path creates the folders on disk as a side effect, even for
                    // callers that only want to check whether an export exists.
                    Directory.CreateDirectory(rs3FilePath);
                }

                path = rs3FilePath + @"\" + RS2_INTEGRATION_FOLDER_NAME;
                //create directory if we don't have one already
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            return path;
        }

        public static bool OpenRS2ModelerWithFile(string filename, out string errMsg)
        {
            // Quotes the path so that spaces survive as one argument. The extra flag is passed
            // only to the Modeler, not to Compute or Interpret.
            string runthis = "\"" + filename + "\" " + "-RS3_to_RS2";
            Process rs2_modeler = DallatixProductLauncher.LaunchLatestDallatixApplication(DallatixProductLauncher.eApplications.RS2Modeller, out errMsg, runthis, true);
            // A null process means the launch failed, and the launcher is left to fill errMsg.
            return rs2_modeler != null;
        }

        public static bool OpenRS2ComputeWithFile(string filename, out string errMsg)
        {
            string runthis = "\"" + filename + "\"";
            Process rs2_compute = DallatixProductLauncher.LaunchLatestDallatixApplication(DallatixProductLauncher.eApplications.RS2Engine, out errMsg, runthis, true);
            return rs2_compute != null;
        }

        public static bool OpenRS2InterpretWithFile(string filename, out string errMsg)
        {
            errMsg = "";
            bool opened = false;
            // Unlike the Modeler and Compute launchers, this one checks that the file exists first
            // and returns false with an empty errMsg when it does not.
            if (File.Exists(filename))
            {
                string runthis = "\"" + filename + "\"";
                Process rsinterpret = DallatixProductLauncher.LaunchLatestDallatixApplication(DallatixProductLauncher.eApplications.RS2Interpreter, out errMsg, runthis, true);
                opened = rsinterpret != null;
            }
            return opened;
        }

    }
}
