// Stand-in for devDept.Eyeshot.Translators.ReadASC (outside library not served by any registry): the ASCII point reader: one point per line, "x y z" (spaces, tabs, commas or semicolons between), read as point entities; lines that do not start with three numbers are skipped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using devDept.Eyeshot.Entities;

namespace devDept.Eyeshot.Translators
{

    public class ReadASC : ReadFileAsync
    {
        public ReadASC(string fileName)
            : base(fileName)
        {
        }

        public override void DoWork()
        {
            var points = new List<Entity>();
            int skipped = 0;
            using (var reader = new StreamReader(OpenStream()))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] parts = line.Split(new[] { ' ', '\t', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length >= 3
                        && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double x)
                        && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double y)
                        && double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double z))
                        points.Add(new Point(x, y, z));
                    else if (parts.Length > 0)
                        skipped++;
                }
            }

            Entities = points.ToArray();
            PutOnDefaultLayer();
        Result = true;
            Log = "Read " + Entities.Length + " point(s) from " + FileName + (skipped > 0 ? "; skipped " + skipped + " line(s) without coordinates." : ".");
        }
    }
}
