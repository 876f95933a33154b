/*
 * Record of one load imprint request: the picked geometry node, projection tolerance settings,
 * wizard parameters, load conditions and application duration. Every value is set once at
 * construction except IsAdded, which stays settable.
 */
using LORRAVIA;

using System;

namespace RS3
{
    public class LoadImprintProperty
    {
        public LoadImprintProperty(GeometryNode pickedGeometryNode,bool isToleranceDefined,double  projectionTolerance, BCApplicationWizardParameters bcParams, RS3LoadConditions loadProp, BoundaryApplicationDuration duration, bool isAdded, string uid = null)
        {
            // sometimes requests for a custom UID come through as an empty string, correct that
            bool generateNewId = uid == null || uid == "" ? true : false;
            // A null or empty uid yields a fresh GUID string; any other value is kept as given.
            UID = generateNewId ? Guid.NewGuid().ToString() : uid;
            this.BCParameters = bcParams;
            this.LoadConditions = loadProp;
            this.Duration = duration;
            this.PickedGeometryNode = pickedGeometryNode;
            this.IsToleranceDefined = isToleranceDefined;
            this.ProjectionTolerance = projectionTolerance;
            this.IsAdded = isAdded;
        }
        public string UID { get; }
        public BCApplicationWizardParameters BCParameters { get;}
        public RS3LoadConditions LoadConditions { get;}
        public BoundaryApplicationDuration Duration { get;}
        public bool IsAdded { get; set; }
        public GeometryNode PickedGeometryNode { get;}
        public bool IsToleranceDefined { get; }

        /// <summary>
        /// Set from the constructor whether or not IsToleranceDefined is true.
        /// </summary>
        public double ProjectionTolerance { get; }
    }
}
