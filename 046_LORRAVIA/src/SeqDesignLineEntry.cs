/*
 * Pairs a line name with a polyline path and copies both when cloned.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.ComponentModel;

namespace LORRAVIA {
    public class SeqDesignLineEntry {
        [DisplayName("Line")]
        public string Line { get; set; }
        
        public LinearPath Path { get; set; }

        public SeqDesignLineEntry(string lineName = "") {
            // Without a given path, the entry starts with an empty polyline of no points.
            Path = new LinearPath(new Point3D[] { });
            Line = lineName;
        }
        public SeqDesignLineEntry(LinearPath path, string lineName = "") {
            Path = path;
            Line = lineName;
        }

        public SeqDesignLineEntry clone() {
            // A null Line or Path makes this throw, because Clone is called on each.
            return new SeqDesignLineEntry {
                Line = Line.Clone() as string,
                Path = Path.Clone() as LinearPath
            };
        }
    }
}
