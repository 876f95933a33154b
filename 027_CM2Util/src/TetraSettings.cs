/*
 * Holds the CM2 tetrahedral meshing options, with defaults, copying, cloning and serialisation in
 * a fixed field order. Only Strict raises a change notification; the other options are plain
 * fields. The two options added in 1.002 are written last and read back only from documents whose
 * version metadata exceeds 1.0.
 */
using LORRAVIA;

namespace CM2Util
{
    public class TetraSettings :
        PropertyChangedRaiser,
        ICM2Settings,
        System.ICloneable,
        ISerialHierarchicalConvertible
    {
        public const double LOW_TET_QUALITY = 0.1;
        public const double DEFAULT_LENGTH_UPPERBOUND = 1.414;

        /// <summary>
        /// The sub-domain forcing modes, by the index of the options control's combo box: holes,
        /// solids, none. SubDomainForcing holds the value as an int.
        /// </summary>
        public enum SubDomainForceConstr
        {
            holes = 0,
            solids = 1,
            none = 2
        }

        #region FIELDS

        public bool Run;

        private bool _strict;

        /// <summary>
        /// Holds a SubDomainForceConstr value as an int; the default 1 is solids.
        /// </summary>
        public int SubDomainForcing;
        public uint OptimLevel;
        public double MaxGradation;
        public double ShapeQualityWeight;
        public bool SortVolByDomain;
        public double LengthUpperBound;
        public double TetQualityThreshold;

        #endregion FIELDS

        public CM2Interop.CM2TetMeshCLI TetraMesher;

        /// <summary>
        /// A null source gives the defaults; otherwise the options are copied, but TetraMesher is
        /// left unset.
        /// </summary>
        public TetraSettings(TetraSettings s = null)
        {
            if (s == null)
            {
                restoreDefaults();
                return;
            }

            Copy(s);
        }

        /// <summary>
        /// Assigning Strict through its setter raises a change event when the value differs.
        /// </summary>
        public void Copy(TetraSettings s)
        {
            if (s == null) return;

            Run = s.Run;
            Strict = s.Strict;
            SubDomainForcing = s.SubDomainForcing;
            OptimLevel = s.OptimLevel;
            MaxGradation = s.MaxGradation;
            ShapeQualityWeight = s.ShapeQualityWeight;
            SortVolByDomain = s.SortVolByDomain;
            LengthUpperBound = s.LengthUpperBound;
            TetQualityThreshold = s.TetQualityThreshold;
        }

        /// <summary>
        /// The clone shares the same TetraMesher instance.
        /// </summary>
        public object Clone() =>
            new TetraSettings(this) { TetraMesher = this.TetraMesher };

        /// <summary>
        /// On a new object _strict starts false, so setting Strict here raises its change event.
        /// </summary>
        public void restoreDefaults()
        {
            Run = true;
            Strict = true;
            SubDomainForcing = 1;
            OptimLevel = 0;
            MaxGradation = 0.5;
            ShapeQualityWeight = 0.6;
            SortVolByDomain = true;
            LengthUpperBound = DEFAULT_LENGTH_UPPERBOUND;
            TetQualityThreshold = LOW_TET_QUALITY;
        }

        #region SERIALIZABLE

        /// <summary>
        /// The write order is the stored format and must match fromSerialObject field for field.
        /// </summary>
        public SerialHierarchicalObjectElement toSerialObject(
            SerialHierarchicalObjectElement shObject,
            SerialHierarchicalDocumentWithMetadata shDoc)
        {
            shObject.Write(Run);
            shObject.Write(Strict);
            shObject.Write(SubDomainForcing);
            shObject.Write(OptimLevel);
            shObject.Write(MaxGradation);
            shObject.Write(ShapeQualityWeight);
            shObject.Write(SortVolByDomain);


            shObject.Write(LengthUpperBound);
            shObject.Write(TetQualityThreshold);

            return shObject;
        }

        public void fromSerialObject(SerialHierarchicalObjectElement shObject,
            SerialHierarchicalDocumentWithMetadata shDoc)
        {
            Run = shObject.ReadBoolean();
            Strict = shObject.ReadBoolean();
            SubDomainForcing = shObject.ReadInt32();
            OptimLevel = shObject.ReadUInt32();
            MaxGradation = shObject.ReadDouble();
            ShapeQualityWeight = shObject.ReadDouble();
            SortVolByDomain = shObject.ReadBoolean();

            // CHANGELIST: Since 1.002
            double version = shDoc.getVersionMetadata(PersisterConstants.CM2_SETTINGS_VERSION_LABEL);
            // Older documents lack the two trailing doubles, so both keep their current values,
            // which are the defaults for an instance built without a source.
            if (1.0 < version)
            {
                LengthUpperBound = shObject.ReadDouble();
                TetQualityThreshold = shObject.ReadDouble();
            }
        }

        #endregion

        public bool Strict
        {
            get => _strict;
            set
            {
                // Notifies only on an actual change, so assigning the same value raises nothing.
                if (_strict != value)
                {
                    _strict = value;
                    RaisePropertyChanged("Strict");
                }
            }
        }
    }
}
