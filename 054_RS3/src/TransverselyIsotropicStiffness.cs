/*
 * Holds a transversely isotropic stiffness as two data sets, one for loading and one for
 * unloading, both created in the constructor. Defaults, cloning, XML save and load, unit
 * conversion and copying all touch the same fields on both sets: ShearModulus, E1E3, E2,
 * E2Direction, V12 and V13. A new field therefore has to be added to each of those methods.
 * updateERM overwrites the moduli with the Hoek-Brown ERM, and buildTree assembles the grid from
 * this object's toggles plus each data set's subtree.
 */
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using LORRAVIA;
using LORRAVIA.StageFactors;

namespace RS3
{
    public class TransverselyIsotropicStiffness : MaterialStiffness, IMaterialStiffnessWithUnloading
    {
        public TransverselyIsotropicStiffnessData LoadingData { get; set; }
        public StiffnessData GetLoadingData()
        {
            return LoadingData;
        }

        public TransverselyIsotropicStiffnessData UnloadingData { get; set; }
        public StiffnessData GetUnloadingData()
        {
            return UnloadingData;
        }

        /// <summary>
        /// Both data sets receive this object as parent and differ only in the isUnloading flag.
        /// </summary>
        public TransverselyIsotropicStiffness(MaterialData m) : base(m)
        {
            LoadingData = new TransverselyIsotropicStiffnessData(this, false);
            UnloadingData = new TransverselyIsotropicStiffnessData(this, true);
        }

        /// <summary>
        /// After base.updateERM, this writes the same GsiParameters.ERM value into E1E3 and E2 of
        /// both sets. Any moduli entered on either set are overwritten each time it runs while
        /// strength is Hoek-Brown.
        /// </summary>
        public override void updateERM()
        {
            if (StrengthIsGHB)
            {
                base.updateERM();
                LoadingData.E1E3 = (material.Strength as GeneralizedHoekBrownStrength).GsiParameters.ERM;
                UnloadingData.E1E3 = (material.Strength as GeneralizedHoekBrownStrength).GsiParameters.ERM;
                LoadingData.E2 = (material.Strength as GeneralizedHoekBrownStrength).GsiParameters.ERM;
                UnloadingData.E2 = (material.Strength as GeneralizedHoekBrownStrength).GsiParameters.ERM;
            }
        }

        public override void updateERMResidual()
        {

        }

        /// <summary>
        /// Builds a fresh instance for material m, copies base settings, then assigns each data
        /// field from this object. Any field not listed here keeps the state the constructor gave
        /// it.
        /// </summary>
        public override MaterialStiffness clone(MaterialData m)
        {
            TransverselyIsotropicStiffness b = new TransverselyIsotropicStiffness(m);
            b.copyBasePropertiesForClone(this);
            b.LoadingData.ShearModulus = this.LoadingData.ShearModulus;
            b.LoadingData.E1E3 = this.LoadingData.E1E3;
            b.LoadingData.E2 = this.LoadingData.E2;
            b.LoadingData.E2Direction = this.LoadingData.E2Direction;
            b.LoadingData.V12 = this.LoadingData.V12;
            b.LoadingData.V13 = this.LoadingData.V13;
            b.UnloadingData.ShearModulus = this.UnloadingData.ShearModulus;
            b.UnloadingData.E1E3 = this.UnloadingData.E1E3;
            b.UnloadingData.E2 = this.UnloadingData.E2;
            b.UnloadingData.E2Direction = this.UnloadingData.E2Direction;
            b.UnloadingData.V12 = this.UnloadingData.V12;
            b.UnloadingData.V13 = this.UnloadingData.V13;

            return b;
        }

        /// <summary>
        /// Large-default units start from 20000 and 8333.33 before pressure conversion; other units
        /// start from 20 and 8.33333. E2 and V13 are then copied from E1E3 and V12, so those
        /// assignments must stay after the ones they read.
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            if (units.UseLargeDefaults)
            {
                LoadingData.E1E3 = units.convert_pressure(20000.0, 0);
                UnloadingData.E1E3 = units.convert_pressure(20000.0, 0);
                LoadingData.ShearModulus = units.convert_pressure(8333.33, 2);
                UnloadingData.ShearModulus = units.convert_pressure(8333.33, 2);
            }
            else
            {
                LoadingData.E1E3 = units.convert_pressure(20.0, 0);
                UnloadingData.E1E3 = units.convert_pressure(20.0, 0);
                LoadingData.ShearModulus = units.convert_pressure(8.33333, 2);
                UnloadingData.ShearModulus = units.convert_pressure(8.33333, 2);
            }

            LoadingData.E2 = LoadingData.E1E3;
            UnloadingData.E2 = UnloadingData.E1E3;
            // Direction 2 defaults to the unit Y axis on both sets.
            LoadingData.E2Direction = new Vector3D(0, 1, 0);
            UnloadingData.E2Direction = new Vector3D(0, 1, 0);
            LoadingData.V12 = 0.2;
            UnloadingData.V12 = 0.2;
            LoadingData.V13 = LoadingData.V12;
            UnloadingData.V13 = UnloadingData.V12;
        }

        /// <summary>
        /// Loading values are written under plain keys and unloading values under the same names
        /// prefixed with Un. fromXML reads these exact keys, so renaming one side breaks the round
        /// trip.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xStiffness, XDocumentWithMetadata xDoc)
        {
            base.toXML(xStiffness, xDoc);
            xStiffness.Item("UseUnloading", UseUnloading);
            xStiffness.Item("UnloadingStiffness", UnloadingStiffness);

            xStiffness.Item("ShearModulus", LoadingData.ShearModulus);
            xStiffness.Item("E1E3", LoadingData.E1E3);
            xStiffness.Item("E2", LoadingData.E2);
            xStiffness.Item("E2Direction", LoadingData.E2Direction);
            xStiffness.Item("V12", LoadingData.V12);
            xStiffness.Item("V13", LoadingData.V13);

            xStiffness.Item("UnShearModulus", UnloadingData.ShearModulus);
            xStiffness.Item("UnE1E3", UnloadingData.E1E3);
            xStiffness.Item("UnE2", UnloadingData.E2);
            xStiffness.Item("UnE2Direction", UnloadingData.E2Direction);
            xStiffness.Item("UnV12", UnloadingData.V12);
            xStiffness.Item("UnV13", UnloadingData.V13);
            return xStiffness;
        }

        public override void fromXML(XObjectElement xStiffness, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStiffness, xDoc);
            // Each read passes the current value as the second argument to Item.
            UseUnloading = xStiffness.Item("UseUnloading", UseUnloading);
            UnloadingStiffness = xStiffness.Item("UnloadingStiffness", UnloadingStiffness);

            LoadingData.ShearModulus = xStiffness.Item("ShearModulus", LoadingData.ShearModulus);
            LoadingData.E1E3 = xStiffness.Item("E1E3", LoadingData.E1E3);
            LoadingData.E2 = xStiffness.Item("E2", LoadingData.E2);
            LoadingData.E2Direction = xStiffness.Item("E2Direction", LoadingData.E2Direction);
            LoadingData.V12 = xStiffness.Item("V12", LoadingData.V12);
            LoadingData.V13 = xStiffness.Item("V13", LoadingData.V13);

            // Unloading keys are read only when the file's RS3_FILE_VERSION metadata is at least
            // 3.0. For a file marked 2.0, UnloadingData keeps whatever it held before this call.
            if (xDoc.getVersionMetadata("RS3_FILE_VERSION") >= 3.0)
            {
                UnloadingData.ShearModulus = xStiffness.Item("UnShearModulus", UnloadingData.ShearModulus);
                UnloadingData.E1E3 = xStiffness.Item("UnE1E3", UnloadingData.E1E3);
                UnloadingData.E2 = xStiffness.Item("UnE2", UnloadingData.E2);
                UnloadingData.E2Direction = xStiffness.Item("UnE2Direction", UnloadingData.E2Direction);
                UnloadingData.V12 = xStiffness.Item("UnV12", UnloadingData.V12);
                UnloadingData.V13 = xStiffness.Item("UnV13", UnloadingData.V13);
            }
        }

        /// <summary>
        /// Only pressure quantities are converted, with 3 as the last argument. V12 and V13 are
        /// unitless and E2Direction is a direction, so they stay unchanged.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            LoadingData.ShearModulus = Units.SpecialConversions(LoadingData.ShearModulus, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            LoadingData.E1E3 = Units.SpecialConversions(LoadingData.E1E3, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            LoadingData.E2 = Units.SpecialConversions(LoadingData.E2, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);

            UnloadingData.ShearModulus = Units.SpecialConversions(UnloadingData.ShearModulus, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            UnloadingData.E1E3 = Units.SpecialConversions(UnloadingData.E1E3, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            UnloadingData.E2 = Units.SpecialConversions(UnloadingData.E2, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
        }

        /// <summary>
        /// Copies another stiffness's loading values into this object's unloading set. When
        /// fileStiff is not a TransverselyIsotropicStiffness, nothing changes.
        /// </summary>
        public override void CopyLoadingToUnloading(MaterialStiffness fileStiff)
        {
            if (fileStiff is TransverselyIsotropicStiffness fileAniso)
            {
                UnloadingData.ShearModulus = fileAniso.LoadingData.ShearModulus;
                UnloadingData.E1E3 = fileAniso.LoadingData.E1E3;
                UnloadingData.E2 = fileAniso.LoadingData.E2;
                UnloadingData.E2Direction = fileAniso.LoadingData.E2Direction;
                UnloadingData.V12 = fileAniso.LoadingData.V12;
                UnloadingData.V13 = fileAniso.LoadingData.V13;
            }
        }

        /// <summary>
        /// The unloading toggle comes first. UnloadingStiffness and the unloading subtree are added
        /// only when UseUnloading is on, while the loading subtree is always added.
        /// </summary>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            var tree = new RFCPropertyTree(this);
            tree.AddNodeToRoot("UseUnloading", eRFCPropertyTreeFilters.NONE);
            if (UseUnloading)
            {
                tree.AddNodeToRoot("UnloadingStiffness", eRFCPropertyTreeFilters.NONE);
            }
            tree.AddSubTreeToRoot(LoadingData.buildTree(proj));
            if (UseUnloading)
            {
                tree.AddSubTreeToRoot(UnloadingData.buildTree(proj));
            }

            // The Hoek-Brown group appears only for that strength, and its children narrow step by
            // step. GHBMethod shows only with the rock elastic method, and UsingEI only for the
            // generalized Hoek-Diederichs method. Then either EI or MR is shown, depending on
            // UsingEI.
            if (StrengthIsGHB)
            {
                int indexGHB = tree.AddNodeToRoot("Generalized Hoek-Brown Estimation", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeAsChild(indexGHB, "UseRockElasticMethod", eRFCPropertyTreeFilters.NONE);
                if (UseRockElasticMethod)
                {
                    tree.AddNodeAsChild(indexGHB, "GHBMethod", eRFCPropertyTreeFilters.NONE);
                    if (GHBMethod == GeneralizedHoekBrownStrength.GSIParameters.RockMassElasticModulusMethod.GENERALIZED_HOEK_DIEDERICHS)
                    {
                        tree.AddNodeAsChild(indexGHB, "UsingEI", eRFCPropertyTreeFilters.NONE);
                        if (UsingEI)
                        {
                            tree.AddNodeAsChild(indexGHB, "EI", eRFCPropertyTreeFilters.NONE);
                        }
                        else
                        {
                            tree.AddNodeAsChild(indexGHB, "MR", eRFCPropertyTreeFilters.NONE);
                        }
                    }
                }
            }
            return tree;
        }
    }
}
