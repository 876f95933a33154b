/*
 * Describes one embankment layer: its side type, bench widths, side angles, height, and the
 * materials before and after a change stage, plus lists that hold its solids and point sets. The
 * constructor sets its defaults through the property setters, so the angle and height checks also
 * guard the initial values.
 */
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;


namespace RS3 {
    public class EmbankmentLayer {
        public enum EmbankmentType { SYMMETRICAL, LEFT, RIGHT }

        // Member Variables
        private double _leftAngle;
        private double _rightAngle;
        private double _height;

        // Properties
        public int Id { get; }
        public EmbankmentType Type { get; }
        /// <summary>
        /// Prefixes the side only for one-sided layers: RIGHT with Id 3 gives "Right Layer 3",
        /// while SYMMETRICAL gives "Layer 3"; an enum value outside the three named cases throws.
        /// </summary>
        public string Name {
            get {
                string typeString;
                switch (Type) {
                    case EmbankmentType.SYMMETRICAL: typeString = ""; break;
                    case EmbankmentType.LEFT: typeString = "Left "; break;
                    case EmbankmentType.RIGHT: typeString = "Right "; break;
                    default: throw new System.NotImplementedException();
                }

                return $"{typeString}Layer {Id.ToString()}";
            }
        }

        public LORRAVIA.Stage ChangeStage { get; set; }
        public EmbankmentMaterial BeforeMaterial { get; set; }
        public EmbankmentMaterial AfterMaterial { get; set; }
        public double LeftBench { get; set; }
        public double RightBench { get; set; }
        public double LeftAngle {
            get { return _leftAngle; }
            // Angles are in degrees and must lie strictly between 0 and 180; a rejected value
            // leaves the previous angle in place.
            set { if (value <= 0 || value >= 180) throw new System.ArgumentException("Angle must be between 0 and 180 degrees, exclusive"); _leftAngle = value; }
        }
        public double RightAngle {
            get { return _rightAngle; }
            set { if (value <= 0 || value >= 180) throw new System.ArgumentException("Angle must be between 0 and 180 degrees, exclusive"); _rightAngle = value; }
        }
        public double Height {
            get { return _height; }
            // Only exactly zero is rejected, so negative heights are accepted.
            set { if (value == 0) throw new System.ArgumentException("Height cannot be zero"); _height = value; }
        }
        public List<Entity> Solids { get; set; }
        public List<List<Point3D>> Points { get; set; }

        // Constructor
        public EmbankmentLayer(int id, EmbankmentType type) {
            Id = id;
            Type = type;
            LeftBench = 0;
            RightBench = 0;
            LeftAngle = 45;
            RightAngle = 45;
            Height = 1;
            // Both lists start empty rather than null.
            Solids = new List<Entity>();
            Points = new List<List<Point3D>>();
        }
    }
}
