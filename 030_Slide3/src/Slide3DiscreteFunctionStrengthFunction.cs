using System.Collections.Generic;
using EvviVik;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// A discrete strength function of a slope: data points interpolated over the model (in 3D,
    /// or in one vertical plane), carrying c' and phi' for a drained function, Cu for an undrained
    /// one, or GSI, mi, D and UCS for a Hoek-Brown one.
    /// </summary>
    public class Slide3DiscreteFunctionStrengthFunction : DiscreteFunctionStrengthFunction
    {
        public Slide3DiscreteFunctionStrengthFunction() : base() { }

        /// <summary>
        /// A copy keeps the UUID and data of the other function.
        /// </summary>
        public Slide3DiscreteFunctionStrengthFunction(DiscreteFunctionStrengthFunction other) : base(other) { }

        /// <summary>
        /// The coordinates the function varies over (X and Y in 3D, X or Y in a plane, and Z),
        /// then the strength values of its type.
        /// </summary>
        public override List<string> AllowedEntries
        {
            get
            {
                List<string> allowed_entries = new List<string>();
                string entry;

                if (Is3D)
                {
                    entry = "X";
                    allowed_entries.AddDisplayNameToList(typeof(DiscreteFunctionPoints), entry);
                    entry = "Y";
                    allowed_entries.AddDisplayNameToList(typeof(DiscreteFunctionPoints), entry);
                }
                else if (Plane2D_type == Plane2DType.XZ_PLANE)
                {
                    entry = "X";
                    allowed_entries.AddDisplayNameToList(typeof(DiscreteFunctionPoints), entry);
                }
                else
                {
                    entry = "Y";
                    allowed_entries.AddDisplayNameToList(typeof(DiscreteFunctionPoints), entry);
                }

                entry = "Z";
                allowed_entries.AddDisplayNameToList(typeof(DiscreteFunctionPoints), entry);

                switch (DiscreteFunctionType)
                {
                    case eDiscreteFunctionType.DF_DRAINED:
                        entry = "C";
                        allowed_entries.AddDisplayNameToList(typeof(DiscreteFunctionPoints), entry);
                        entry = "Phi";
                        allowed_entries.AddDisplayNameToList(typeof(DiscreteFunctionPoints), entry);
                        break;
                    case eDiscreteFunctionType.DF_HOEKBROWN:
                        entry = "Gsi";
                        allowed_entries.AddDisplayNameToList(typeof(DiscreteFunctionPoints), entry);
                        entry = "Mi";
                        allowed_entries.AddDisplayNameToList(typeof(DiscreteFunctionPoints), entry);
                        entry = "D";
                        allowed_entries.AddDisplayNameToList(typeof(DiscreteFunctionPoints), entry);
                        entry = "UCS";
                        allowed_entries.AddDisplayNameToList(typeof(DiscreteFunctionPoints), entry);
                        break;
                    default:
                        entry = "Cu";
                        allowed_entries.AddDisplayNameToList(typeof(DiscreteFunctionPoints), entry);
                        break;
                }

                return allowed_entries;
            }
        }

        public override FunctionData clone()
        {
            return new Slide3DiscreteFunctionStrengthFunction(this);
        }
    }
}
