/*
 * Plain carriers for a file read: the arguments hold only the file name, while the result starts
 * with error_code 0 and an empty entity list and layer collection, so a fresh result shows no
 * error and has no entries.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using System.Collections.Generic;
using System.Windows;
using UnitParsingConverter;

namespace LORRAVIA
{
    public class SlowFileReaderResult
    {
        public List<Entity> new_ents;
        public LayerKeyedCollection new_layers;
        public int error_code;

        public SlowFileReaderResult()
        {
            error_code = 0;
            new_ents = new List<Entity>();
            new_layers = new LayerKeyedCollection();
        }
    }
    public class SlowFileReaderArguments
    {
        public string file_name;
        public SlowFileReaderArguments(string file_name_)
        {
            file_name = file_name_;
        }
    }
}
