/*
 * Adapts a LORRAVIA boundary refiner to Examine3 user settings. The constructor stores those
 * settings and passes null to the base. applyUserSettings copies them into a given boundary
 * remesher's settings: element sizes follow the chosen size type, then gradation is set.
 */
using System.Collections.Generic;

/* functions used in boundary refining remesher for Examine3D */

namespace Examine3
{
    /* defines a group of remesh settings to be applied during the MeshBoundary step */
    public class Examine3Mesher : LORRAVIA.BoundaryRefiner
    {
        protected Examine3MeshSettings examineMeshUserSettings;

        public Examine3Mesher(IList<LORRAVIA.IMeshRefinement> mrs, Examine3MeshSettings mset) :
            base(mrs, null)
        {
            examineMeshUserSettings = mset;
        }
        protected override void applyUserSettings(LORRAVIA.BoundaryRemesher br)
        {
            // With no user settings, the remesher keeps whatever settings it already has.
            if (examineMeshUserSettings == null)
                return;

            applySetting(br.BoundaryRemesherSettings, examineMeshUserSettings);
        }

        protected void applySetting(LORRAVIA.BoundaryRemesherSettings rset, Examine3MeshSettings ex3ms)
        {
            if (rset == null || ex3ms == null)
                return;

            /* ex3ms as defined by boundary settings UI */
            switch (ex3ms.MeshElementSizeType)
            {
                case LORRAVIA.eElementSize.RELATIVE:
                    {
                        gradedSetting(rset, ex3ms.RelativeMinElementSize, ex3ms.RelativeMaxElementSize);
                    }
                    break;
                case LORRAVIA.eElementSize.ABSOLUTE:
                    {
                        setAbsoluteSizes(rset, ex3ms.AbsoluteMinElementSize, ex3ms.AbsoluteMaxElementSize);
                    }
                    break;
                // Any other size type leaves the element sizes unchanged.
                default:
                    break;
            }

            // Gradation is applied for every size type, including those the switch skips.
            setGradation(rset, ex3ms.Gradation1D, ex3ms.Gradation2D);
        }
    }
}
