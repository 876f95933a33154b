/*
 * Loads a Slide3 result geometry file and adds each entity in it to the graph as a result node.
 * Only a .slide3dresobj extension is read, in any letter case. A leading double is read off the
 * stream, then LegacyEyeshotBinReader loads the entities from the same reader. The method returns
 * true only when at least one node was created; any other extension returns false with an empty
 * node list and an empty log.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Windows;
using System.IO;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot;
using Path = Alphaleonis.Win32.Filesystem.Path;
using File = Alphaleonis.Win32.Filesystem.File;
using System.Windows.Media.Media3D;
using devDept.Eyeshot.Translators;
using System.Collections;

namespace LORRAVIA
{
    public class ImportSlideResults
    {
        public const string ROCSCI_SLIDERESULT_GEOM_OBJECT_EXTENSION = "slide3dresobj";
        public const string ROCSCI_SLIDERESULT_VERSION_LABEL = "SLIDE_RESULT_VERSION";

        public static bool importSlide3DResults(CAD3DGraph graph, PropertyData appliedProperty, string filePath, string role, out IList<Slide3DResultNode> newNodes, out string log, bool convertToSolid = true)
        {
            bool res = false;
            Entity[] ents = null;
            log = "";

            string file_ext = Path.GetExtension(filePath).ToLower();
            BinaryReader reader = null;
            newNodes = new List<Slide3DResultNode>();

            if (file_ext == ".slide3dresobj")
            {
                // FileShare.ReadWrite lets the file open while another process has it open for
                // writing, and the using block closes the stream on every exit.
                using (reader = new BinaryReader(File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    // Consuming this double puts the stream where the element reader expects to
                    // begin.
                    var version = reader.ReadDouble();
                    LegacyEyeshotBinReader ber;
                    ber = new LegacyEyeshotBinReader(reader);
                    ents = ber.LoadElements();

                    if (ents == null)
                    {
                        res = false;
                        log = "Could not find geometry.";
                    }
                    else
                    {
                        int count = 0;
                        foreach (var ent in ents)
                        {
                            // When an entity has no MaterialName, its name falls back to a 1-based
                            // counter with no space, so the third such entity gets "Slide
                            // Result3". A non-empty MaterialName replaces it, and each entity is
                            // passed as both arguments to addSlide3dResult.
                            string name = "Slide Result" + (count + 1).ToString();
                            if (ent.MaterialName != null && ent.MaterialName.Length > 0)
                            {
                                name = ent.MaterialName;
                            }

                            newNodes.Add(graph.addSlide3dResult(ent, ent, name));
                            count++;
                        }
                        log = "Read " + ents.Length + " entities.";
                    }
                    if (newNodes.Count > 0)
                    {
                        res = true;
                    }
                }
            }

            return res;
        }
    }
}
