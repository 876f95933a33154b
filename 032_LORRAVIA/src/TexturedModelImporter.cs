/*
 * Imports an OBJ model and keeps its entities, its materials keyed by name, and those materials'
 * texture images. SupportedModelFormats decides which extensions are accepted and also drives
 * GetSupportedFilters. Adding a format there puts it in the filter, but ImportTexturedModel also
 * needs a matching read branch. ImportTexturedModel succeeds only when entities were read and at
 * least one material has a texture image.
 */
using devDept.Eyeshot.Entities;
using LORRAVIA.CSVControls;
using devDept.Eyeshot.Translators;
using devDept.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows;
using devDept.Geometry;
using libxl;
using Exception = System.Exception;
using Alphaleonis.Win32.Filesystem;
using System.Windows.Controls;
using DevExpress.Utils;
using static LORRAVIA.GeomFileDiaglog;
namespace LORRAVIA
{
    public class TexturedModelImporter
    {
        const string DOT = ".";
        private static readonly Dictionary<string, string> SupportedModelFormats = new Dictionary<string, string>
            {
                {GeomFileDiaglog.OBJ_EXT, GeomFileDiaglog.OBJ_LAB}
            };
        public static string GetSupportedFilters()
        {
            var filters = new List<string>();
            foreach (var ct in SupportedModelFormats)
            {
                filters.Add(FileFilterUtil.GetFilter(ct.Value, ct.Key));
            }
            return FileFilterUtil.Merge(filters.ToArray());
        }
        public List<Entity> Entities { get; private set; }
        public Dictionary<string, Material> Materials { get; private set; } = new Dictionary<string, Material>();
        public Dictionary<string, System.Drawing.Image> ImageTextures { get; private set; } = new Dictionary<string, System.Drawing.Image>();

        public bool ImportTexturedModel(string fn, out string errorMsg)
        {
            errorMsg = "";

            string fileExt = Path.GetExtension(fn);
            // Strips the first dot, so ".obj" becomes "obj". A name with no extension gives "" and
            // is rejected as unsupported, and the key lookup is case-sensitive, so ".OBJ" is
            // rejected too.
            if (fileExt.Contains(DOT))
            {
                fileExt = fileExt.Remove(fileExt.IndexOf(DOT), 1);
            }
            if (!SupportedModelFormats.ContainsKey(fileExt))
            {
                errorMsg = "Unsupported file format.";
                return false;
            }
            try
            {
                if (fileExt == GeomFileDiaglog.OBJ_EXT)
                {
                    var translator = new ReadOBJ(fn);
                    translator.DoWork();
                    Entities = translator.Entities.ToList();
                    // Both dictionaries are filled with Add, so a repeated material name,
                    // including one left from an earlier call on the same instance, throws. The
                    // catch below turns that into errorMsg.
                    foreach (var item in translator.Materials)
                    {
                        this.Materials.Add(item.Name, item);
                        if (item.TextureImage != null)
                        {
                            this.ImageTextures.Add(item.Name, item.TextureImage);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                errorMsg = e.Message;
                return false;
            }
            
            if (Entities == null || Entities.Any() == false)
            {
                errorMsg = "Entities imported failed.";
                return false;
            }

            // A model without textures is rejected even though Entities has already been set, so
            // callers must go by the return value.
            if (ImageTextures.Any() == false)
            {
                errorMsg = "No image texture used in this model, please try the regular Geometry Import.";
                return false;
            }

            return true;
        }
    }

}
