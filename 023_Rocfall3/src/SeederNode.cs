/*
 * Holds seeding parameters as a node in the geometry graph and derives the seeder kind from the
 * runtime type of those parameters. Both constructors set the seeder role and file label and apply
 * the given SeederData to all stages; the first also links a parent operation. ApplyNewParameters
 * copies settings into the existing parameter object instead of swapping it. As a result,
 * seederType and the is*Seeder checks keep answering from the same instance.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using System.Linq;
using System.Diagnostics.Tracing;
using System.Security.Policy;
using System.Security.Cryptography;
using UnitParsingConverter;

namespace Rocfall3
{
    /// <summary>Node in PrimitiveGeomGraph to hold Seeding Params.</summary>
    public class SeederNode : PrimitiveGeomNode
    {
        public const string FILELABEL = "SeederNode";

        /// <summary>
        /// Each member carries a display text and a file label.
        /// </summary>
        public enum eSeederType
        {
            [DescriptionWithFileLabelAttribute("Point", "POINT")]
            POINT,

            [DescriptionWithFileLabelAttribute("Line", "LINE")]
            LINE,

            [DescriptionWithFileLabelAttribute("Plane", "PLANE")]
            PLANE,

            [DescriptionWithFileLabelAttribute("Area", "AREA")]
            AREA
        };

        public SeederNode( string uid,
            string name,
            SeederData seederData,
            SeederParameters parameters,
            OperationNode opNode,
            CAD3DGraph graph, bool initializeLater) :
            base(uid, name, null, null, graph, true, initializeLater, parameters)
        {
            // The parent slot is grown by one before ParentOperation is set. With a null opNode,
            // the node is built with no parent operation, just like the second constructor.
            if (opNode != null)
            {
                growParents(1);
                ParentOperation = opNode;
            }
            Role = Rocfall3ModelGraph.SEEDER_ROLE;
            FileLabel = SeederNode.FILELABEL;
            ApplyPropertyForAllStages(seederData);
        }

        public SeederNode(string uid,
    string name,
    SeederData seederData,
    SeederParameters parameters,
    CAD3DGraph graph, bool initializeLater) :
    base(uid, name, null, null, graph, true, initializeLater, parameters)
        {
            Role = Rocfall3ModelGraph.SEEDER_ROLE;
            FileLabel = SeederNode.FILELABEL;
            ApplyPropertyForAllStages(seederData);
        }

        public SeederParameters seederParameters
        {
            get
            {
                return this.GeometryPrimitiveParameters as SeederParameters;
            }
        }

        /// <summary>
        /// When the current parameters are not SeederParameters, the null-conditional call does
        /// nothing and the node keeps its old settings.
        /// </summary>
        public void ApplyNewParameters( SeederParameters newParams)
        {
            seederParameters?.copy_settings(newParams); 
        }

        public SeederData SeederProperty
        {
            // Only the first applied property is read; the result is null when its value is not a
            // SeederData.
            get { return this.AppliedProperties.FirstOrDefault().Value as SeederData; }
        }


        public eSeederType seederType
        {
            // Order matters here. SeederAreaParameters derives from SeederLineParameters, so an
            // area object also passes isLineSeeder and has to be tested first. With null or
            // unrecognised parameters every check is false, and the result falls back to PLANE.
            get
            {
                if (isPointSeeder)
                {
                    return eSeederType.POINT;
                }
                else if (isAreaSeeder)
                {
                    return eSeederType.AREA;
                }
                else if (isPlaneSeeder)
                {
                    return eSeederType.PLANE;
                }
                else if(isLineSeeder)
                {
                    return eSeederType.LINE;
                }
                else
                {
                    return eSeederType.PLANE;
                }
                
            }
        }

        public bool isPointSeeder
        {
            get
            {
                return this.seederParameters as SeederPointParameters != null;
            }
        }

        public bool isLineSeeder
        {
            get
            {
                // Plane parameters are excluded, so this means line-type but not plane-type; area
                // parameters still pass this check.
                return this.seederParameters as SeederLineParameters != null && !(this.seederParameters as SeederPlaneParameters != null);
            }
        }

        public bool isPlaneSeeder
        {
            get
            {
                return this.seederParameters as SeederPlaneParameters != null;
            }
        }

        public bool isAreaSeeder
        {
            get
            {
                return this.seederParameters as SeederAreaParameters != null;
            }
        }

    }
}
