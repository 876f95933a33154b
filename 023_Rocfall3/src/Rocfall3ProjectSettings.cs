/*
 * Holds the project-wide Rocfall3 analysis settings and writes most of them straight into one
 * RF3Engine.EngineConditionWrapper. The constructor hands that same wrapper to the nested
 * EngineConditions and StatisticsSettings objects, so they share it. Property setters write the
 * wrapper and raise change notifications, and restore_defaults and its helpers seed the wrapper
 * with values that depend on the units and the analysis type. buildTree and GetPropertyListGroups
 * turn the settings into property-list groups and record selected group nodes in groupToTreeNode.
 * fromXML, toXML and copy_settings move the settings in a fixed order, and fromXML can also offer
 * to move legacy rigid-body files from the old sphere option to the newer shape library.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using LORRAVIA;
using LORRAVIA.UserInterface;
using System.Drawing;
using Point = devDept.Geometry.Point3D;
using Vector = devDept.Geometry.Vector3D;

using IRFCProperty = LORRAVIA.IRFCProperty;
using UnitSystem = LORRAVIA.Units.UnitSystem;

using RF3Engine;

namespace Rocfall3
{
    /// <summary>
    /// The unit choice lives in the shared Units object, the physics switches live in the engine
    /// wrapper, and the gravity, drag, export and barrier flags are plain auto-properties on this
    /// class.
    /// </summary>
    public class Rocfall3ProjectSettings : PropertyChangedRaiser, IXMLConvertible, IRFCProperty, ICopyableSettings, IPropertyListItemGroupGenerator, IHasDefaultsIO   
    {
        public const double ADVANCED_RIGID_BODY_OPTIONS_VERSION = 1.008;
        /// <summary>
        /// These are the unit choices shown to the user; each maps onto a LORRAVIA UnitSystem
        /// through rocfallUnitsToStandard and back through standardUnitsToRocfall.
        /// </summary>
        public enum eRocfallUnits
        {
            [DescriptionWithFileLabelAttribute("Metric (m, kg, kJ)", "Metric")]
            RF_METRIC = 0,
            [DescriptionWithFileLabelAttribute("Imperial Foot-Pounds (ft, lbm, ft-lbf)", "ImperialFootPounds")]
            RF_IMPERIAL_FTLB,
            [DescriptionWithFileLabelAttribute("Imperial Poundal-Feet (ft, lbm, pdl-ft)", "ImperialFootPounds")]
            RF_IMPERIAL_POUNDALFT,
        }
        public enum RockfallAnalysisType
        {
            [DescriptionWithFileLabelAttribute("Lump Mass", "LumpMass")]
            LUMP_MASS,
            [DescriptionWithFileLabelAttribute("Rigid Body", "RigidBody")]
            RIGID_BODY,
        }

        /// <summary>
        /// Maps the displayed choice to the UnitSystem stored in Units: metric goes to METRIC_KPA,
        /// foot-pounds to IMPERIAL_PSF and poundal-feet to IMPERIAL_KSF, and any other value falls
        /// back to METRIC_KPA.
        /// </summary>
        public static UnitSystem rocfallUnitsToStandard(eRocfallUnits value)
        {
            UnitSystem rc = UnitSystem.LORRAVIA_METRIC_KPA;
            switch (value)
            {
                case (eRocfallUnits.RF_METRIC):
                    rc = UnitSystem.LORRAVIA_METRIC_KPA;
                    break;
                case (eRocfallUnits.RF_IMPERIAL_FTLB):
                    rc = UnitSystem.LORRAVIA_IMPERIAL_PSF;
                    break;
                case (eRocfallUnits.RF_IMPERIAL_POUNDALFT):
                    rc = UnitSystem.LORRAVIA_IMPERIAL_KSF;
                    break;
                default:
                    rc = UnitSystem.LORRAVIA_METRIC_KPA;
                    break;
            }
            return rc;
        }

        /// <summary>
        /// The inverse mapping is many-to-one, because METRIC_MPA reports as RF_METRIC and
        /// IMPERIAL_TONS as RF_IMPERIAL_FTLB, so a round trip through rfUnits does not keep them;
        /// for example, with unitSystem at METRIC_MPA, assigning rfUnits = RF_METRIC leaves
        /// unitSystem at METRIC_KPA.
        /// </summary>
        public static eRocfallUnits standardUnitsToRocfall(UnitSystem value)
        {
            switch (value)
            {
                case (UnitSystem.LORRAVIA_METRIC_KPA):
                case (UnitSystem.LORRAVIA_METRIC_MPA):
                    return eRocfallUnits.RF_METRIC;
                case (UnitSystem.LORRAVIA_IMPERIAL_PSF):
                case (UnitSystem.LORRAVIA_IMPERIAL_TONS):
                    return eRocfallUnits.RF_IMPERIAL_FTLB;
                case (UnitSystem.LORRAVIA_IMPERIAL_KSF):
                    return eRocfallUnits.RF_IMPERIAL_POUNDALFT;
                default:
                    return eRocfallUnits.RF_METRIC;
            }
        }

        /// <summary>
        /// The bit values run from 1 to 32 and are cast to byte as groupToTreeNode keys, so any new
        /// group must stay within the low eight bits or its key would be truncated by that cast.
        /// </summary>
        public enum eDisplayGroups
        {
            UNITS = (1 << 0),
            METHODS = (1 << 1),
            PROBABILITY = (1 << 2),
            SOLVER_OPTIONS = (1 << 3),
            RESULTS = (1 << 4),
            GEOMETRY = (1 << 5),
        }
        /// <summary>
        /// The explicit values 0 and 1 are stored as int in the wrapper's dissipation_mode;
        /// restore_defaults writes 1, which reads back as MAX_ENERGY_DISSIPATION.
        /// </summary>
        public enum eFrictionalDissipationMethods
        {
            [DescriptionWithFileLabelAttribute("Maximum instantaneous rate of energy dissipation", "MaxInstantaneousRateEnergyDissipation")]
            MAX_INSTANTANEOUS_RATE_ENERGY_DISSIPATION = 0,
            [DescriptionWithFileLabelAttribute("Maximum energy dissipation", "MaxEnergyDissipation")]
            MAX_ENERGY_DISSIPATION = 1
        }

        /// <summary>
        /// This is the engine condition model shared with engineConditions and statsSettings; every
        /// wrapper-backed property below reads and writes it directly.
        /// </summary>
        private RF3Engine.EngineConditionWrapper _engineConditionsModel;

        /// <summary>
        /// Units must be assigned and both nested settings objects created before restore_defaults
        /// runs, because it reads Units.IsMetric and writes engineConditions.slopePartition and
        /// statsSettings.sampling_method.
        /// </summary>
        public Rocfall3ProjectSettings(Units units)
        {
            Units = units;

            _engineConditionsModel = new RF3Engine.EngineConditionWrapper();
            engineConditions = new EngineConditions(_engineConditionsModel);
            statsSettings = new StatisticsSettings(_engineConditionsModel);

            restore_defaults();
        }


        public RF3Engine.EngineConditionWrapper EngineConditionsModel => _engineConditionsModel;
        public Vector GravityDirection { get; protected set; }


        [DisplayProperty("Units", "unitSystem")]
        [ComboProperty(typeof(LORRAVIA.Units.UnitSystem))]
        [ResettingProperty()]
        public LORRAVIA.Units.UnitSystem unitSystem
        {
            get
            {
                return Units.Unit_System;
            }
            set
            {
                // Only the wrapper's metric flag follows the new unit system; the velocity scale
                // factor, cutoffs and gravity keep their old numbers until setDefaultsForUnits is
                // called.
                Units.Unit_System = value;
                _engineConditionsModel.b_metric = Units.IsMetric;
            }
        }

        public Units Units { get; protected set; }


        /// <summary>
        /// This property has no storage of its own: reads and writes go through unitSystem and the
        /// two mapping methods above.
        /// </summary>
        [DisplayProperty("Units", "rfUnits")]
        [ComboProperty(typeof(eRocfallUnits))]
        [ResettingProperty()]
        public eRocfallUnits rfUnits
        {
            get
            {
                return standardUnitsToRocfall(unitSystem);
            }
            set
            {
                unitSystem = rocfallUnitsToStandard(value);
            }
        }

        [DisplayProperty("Analysis Type", "AnalysisType")]
        [ComboProperty(typeof(RockfallAnalysisType))]
        [ResettingProperty()]
        public RockfallAnalysisType AnalysisType
        {
            get
            {
                // The enum is cast by number to and from eSimulationModeWrapper, so the order of
                // RockfallAnalysisType must match the wrapper's numbering.
                return (RockfallAnalysisType)_engineConditionsModel.simulationMode;
            }
            set
            {
                _engineConditionsModel.simulationMode = (RF3Engine.eSimulationModeWrapper)value;
                RaisePropertyChanged("AnalysisType");
                // Changing the type resets max_steps_per_rock and max_timestep; for example,
                // switching to RIGID_BODY gives 100000 steps and a 0.001 maximum timestep,
                // replacing whatever was set before.
                restore_analysis_type_dependent_defaults();
            }
        }

        public bool IsLumpMass => AnalysisType == RockfallAnalysisType.LUMP_MASS;

        [DisplayProperty("Consider Rotational Velocity", "considerRotationalVelocity")]
        public bool considerRotationalVelocity
        {
            get
            {
                return _engineConditionsModel.b_use_angular_vel;
            }
            set
            {
                _engineConditionsModel.b_use_angular_vel = value;
                RaisePropertyChanged("considerRotationalVelocity");               
            }
        }

        /// <summary>
        /// This flag is not displayed; the list shows its inverse, NonSlidingSpheres, so the setter
        /// raises both notifications to let bindings on either name refresh.
        /// </summary>
        public bool useSlidingSpheres
        {
            get
            {
                return _engineConditionsModel.sliding_spheres;
            }
            set
            {
                _engineConditionsModel.sliding_spheres = value;
                RaisePropertyChanged("useSlidingSpheres");
                RaisePropertyChanged("NonSlidingSpheres");
            }
        }

        /// <summary>
        /// This is an inverted view of useSlidingSpheres, and its setter goes through that property
        /// so that both change notices are raised.
        /// </summary>
        [DisplayProperty("Use Spheres v1.005 and earlier", "NonSlidingSpheres")]
        public bool NonSlidingSpheres
        {
            get
            {
                return !useSlidingSpheres;
            }
            set
            {
                useSlidingSpheres = !value;
            }
        }

        public StatisticsSettings statsSettings { get; }
        public EngineConditions engineConditions { get; }

        [DisplayProperty("Scale Rn By Velocity", "scaleRnByVelocity")]
        [ResettingProperty()]
        public bool scaleRnByVelocity
        {
            get
            {
                return _engineConditionsModel.b_use_scale_rn_vel;
            }
            set
            {
                _engineConditionsModel.b_use_scale_rn_vel = value;
                RaisePropertyChanged("scaleRnByVelocity");
            }
        }

        /// <summary>
        /// This persisted flag decides whether fromXML asks about the legacy sphere option; it is
        /// cleared when the user ticks the do-not-show box.
        /// </summary>
        bool warnAboutUsingOldShapes
        {
            get;set;
        }

        [DisplayProperty("Scale Rn By Mass", "scaleRnByMass")]
        [ResettingProperty()]
        public bool scaleRnByMass
        {
            get
            {
                return _engineConditionsModel.b_use_scale_rn_mass;
            }
            set
            {
                _engineConditionsModel.b_use_scale_rn_mass = value;
                RaisePropertyChanged("scaleRnByMass");
            }
        }

        /// <summary>
        /// Per the displayed formula, with the metric default K = 9.144, a rock moving at 9.144
        /// gets Rn/(1+1) = Rn/2.
        /// </summary>
        [DisplayProperty("Rn(scaled) = Rn/(1+(Vrock/K)^2) where K=", "scaleKCoefficient")]
        public double scaleKCoefficient
        {
            get
            {
                return _engineConditionsModel.vel_scale_factor;
            }
            set
            {
                _engineConditionsModel.vel_scale_factor = value;
                RaisePropertyChanged("scaleKCoefficient");
            }
        }

        /// <summary>
        /// This is the mass counterpart of K; restore_defaults sets C to 1000, so by the displayed
        /// formula a rock of mass 1000 has its Rn halved.
        /// </summary>
        [DisplayProperty("Rn(scaled) = Rn/(1+(Mrock/C)^2) where C=", "scaleCCoefficient")]
        public double scaleCCoefficient
        {
            get
            {
                return _engineConditionsModel.mass_scale_factor;
            }
            set
            {
                _engineConditionsModel.mass_scale_factor = value;
                RaisePropertyChanged("scaleCCoefficient");
            }
        }

        public bool applyBarrierResultsDataSettingsToAll { get; set; }
        public bool applyBarrierResultsDisplaySettingsToAll { get; set; }


        [DisplayProperty("Frictional Dissipation Method", "FrictionalDissipationMethod")]
        [ComboProperty(typeof(eFrictionalDissipationMethods))]
        [ResettingProperty()]
        public eFrictionalDissipationMethods FrictionalDissipationMethod
        {
            get
            {
                return (eFrictionalDissipationMethods)_engineConditionsModel.dissipation_mode;
            }
            set
            {
                _engineConditionsModel.dissipation_mode = (int)value;
                RaisePropertyChanged("FrictionalDissipationMethod");
            }
        }

        [DisplayProperty("Couple normal and tangential impulses", "CoupleImpulses")]
        [ResettingProperty()]
        public bool CoupleImpulses
        {
            get
            {
                return _engineConditionsModel.couple_impulses;
            }
            set
            {
                _engineConditionsModel.couple_impulses = value;
                RaisePropertyChanged("CoupleImpulses");
            }
        }

        /// <summary>
        /// The Units group holds a single node, and that node is bound to rfUnits rather than to
        /// unitSystem.
        /// </summary>
        public RFCPropertyTree buildUnitsTree(IStagedProject proj)
        {
            var tree = new RFCPropertyTree(this);
            var thisNode = tree.AddNodeToRoot("rfUnits");
            return tree;
        }

        /// <summary>
        /// The root node is renamed to statsSettings so that it names this object's property; if
        /// the root is not an RFCPropertyNode, the tree is returned unchanged.
        /// </summary>
        public RFCPropertyTree buildStatsTree(IStagedProject proj)
        {
            var tree = statsSettings.buildTree(proj);
            if (tree.GetRootNode() is RFCPropertyNode rootNode)
            {
                rootNode.thisVariableName = "statsSettings";
            }
            return tree;
        }

        /// <summary>
        /// This does the same as buildStatsTree for engineConditions, and it is also the builder
        /// delegate handed to the Solver Options group.
        /// </summary>
        public RFCPropertyTree buildEngineConditionsTree(IStagedProject proj)
        {
            var tree = engineConditions.buildTree(proj);
            if (tree.GetRootNode() is RFCPropertyNode rootNode)
            {
                rootNode.thisVariableName = "engineConditions";
            }
            return tree;
        }

        /// <summary>
        /// Stays null until buildTree first runs; after that it maps an eDisplayGroups value, cast
        /// to byte, to that group's tree node.
        /// </summary>
        public Dictionary<byte, RFCTreeNode> groupToTreeNode { get; set; } = null;

        /// <summary>
        /// Rebuilds groupToTreeNode from scratch on each call. The Methods group depends on current
        /// values: considerRotationalVelocity appears only for LUMP_MASS, and K and C appear only
        /// when their scaling switches are on, so the tree shows the state at the time of the call.
        /// </summary>
        public virtual RFCPropertyTree buildTree(IStagedProject proj)
        {
            var root = new RFCPropertyTree(this);
            groupToTreeNode = new Dictionary<byte, RFCTreeNode>();

            RFCPropertyTree unitsTree = buildUnitsTree(proj);
            // UNITS and SOLVER_OPTIONS record their subtree's current node, while PROBABILITY
            // records the root node of the statistics tree.
            groupToTreeNode[(byte)eDisplayGroups.UNITS] = unitsTree.GetCurrentNode();
            root.AddSubTreeToRoot(unitsTree);

            RFCPropertyTree methodTree = new RFCPropertyTree(this);
            methodTree.AddNodeToRoot("AnalysisType");
            if (AnalysisType == RockfallAnalysisType.LUMP_MASS)
                methodTree.AddNodeToRoot("considerRotationalVelocity");
            methodTree.AddNodeToRoot("scaleRnByVelocity");
            if (scaleRnByVelocity)
                methodTree.AddNodeToRoot("scaleKCoefficient");
            methodTree.AddNodeToRoot("scaleRnByMass");
            if (scaleRnByMass)
                methodTree.AddNodeToRoot("scaleCCoefficient");
            methodTree.AddNodeToRoot("NonSlidingSpheres");
            methodTree.AddNodeToRoot("FrictionalDissipationMethod");
            methodTree.AddNodeToRoot("CoupleImpulses");

            root.AddSubTreeToRoot(methodTree);

            RFCPropertyTree statsTree = buildStatsTree(proj);

            // Statistics and Solver Options each get a labelled root node, and their nested trees
            // are attached beneath it as children.
            int thisindex = root.AddNodeToRoot("Statistics");
            root.AddSubTreeAsChild(thisindex, statsTree);
            groupToTreeNode[(byte)eDisplayGroups.PROBABILITY] = statsTree.GetRootNode();

            RFCPropertyTree engineTree = buildEngineConditionsTree(proj);
            thisindex = root.AddNodeToRoot("Solver Options");
            root.AddSubTreeAsChild(thisindex, engineTree);
            groupToTreeNode[(byte)eDisplayGroups.SOLVER_OPTIONS] = engineTree.GetCurrentNode();

            // The Geometry group is an empty tree, added only so that a node can be registered for
            // GEOMETRY.
            RFCPropertyTree empty = new RFCPropertyTree(this);
            groupToTreeNode[(byte)eDisplayGroups.GEOMETRY] = empty.GetCurrentNode();
            root.AddSubTreeToRoot(empty);

            return root;
        }

        /// <summary>
        /// buildTree is called only to refresh groupToTreeNode, and its returned tree is discarded.
        /// Solver Options is the one group built from engineConditions and a tree builder; the
        /// other groups name a user control type by an assembly-qualified string.
        /// </summary>
        public IList<PropertyListItemGroup> GetPropertyListGroups(IStagedProject proj)
        {
            buildTree(proj);

            return new List<PropertyListItemGroup>()
            {
                new PropertyListItemGroup("Units", "AnnotationMeasure", "Rocfall3.UnitsUserControl, Rocfall3", null),
                new PropertyListItemGroup("Methods", "DocGear", "Rocfall3.AnalysisMethodsUserControl, Rocfall3", null),
                new PropertyListItemGroup("Statistics", "Chart", "Rocfall3.StatisticsSettingsUserControl, Rocfall3", null),
                new PropertyListItemGroup("Solver Options", "Calculator", engineConditions, this.buildEngineConditionsTree,  false),
                new PropertyListItemGroup("Geometry", "Cutsplit", "Rocfall3.GeometrySettingsUserControl, Rocfall3", null),
                new PropertyListItemGroup("Results", "ResultsProjectSettings", "Rocfall3.ResultsSettingsUserControl, Rocfall3", null)
            };
        }

        /// <summary>
        /// Each item falls back to its current value when missing, so absent entries keep the
        /// defaults already in place; _useSlidingSpheres and _warnAboutUsingOldShapes are the
        /// exceptions and fall back to true. A null element leaves everything unchanged.
        /// </summary>
        public void fromXML(XObjectElement xOE, XDocumentWithMetadata xDoc)
        {
            if (xOE == null)
                return;

            // AnalysisType is assigned first because its setter resets the step limit and
            // timestep; the nested engineConditions element is read afterwards, so nothing it
            // loads is overwritten by that reset.
            AnalysisType = xOE.Item<RockfallAnalysisType>("_AnalysisType", AnalysisType);
            unitSystem = xOE.Item<UnitSystem>("unitSystem", unitSystem);

            considerRotationalVelocity = xOE.Item("_considerRotationalVelocity", considerRotationalVelocity);
            scaleRnByVelocity = xOE.Item("_scaleRnByVelocity", scaleRnByVelocity);
            scaleRnByMass = xOE.Item("_scaleRnByMass", scaleRnByMass);
            scaleKCoefficient = xOE.Item("_scaleKCoefficient", scaleKCoefficient);
            scaleCCoefficient = xOE.Item("_scaleCCoefficient", scaleCCoefficient);

            FrictionalDissipationMethod = xOE.Item<eFrictionalDissipationMethods>("_FrictionalDissipationMethod", FrictionalDissipationMethod);
            CoupleImpulses = xOE.Item("_CoupleImpulses", CoupleImpulses);

            // A missing entry is read as true here, and the check further down then tells the
            // legacy case apart by asking HasItem.
            useSlidingSpheres = xOE.Item("_useSlidingSpheres", true);
            warnAboutUsingOldShapes = xOE.Item("_warnAboutUsingOldShapes", true);
            userDefinedGravityValue = xOE.Item("userDefinedGravityValue", userDefinedGravityValue);
            useCustomGravityVector = xOE.Item("useCustomGravityVector", useCustomGravityVector);
            useCustomDragCoefficient = xOE.Item("useCustomDragCoefficient", useCustomDragCoefficient);
            exportRotation = xOE.Item("exportRotation", exportRotation); 
            applyBarrierResultsDataSettingsToAll = xOE.Item("applyBarrierResultsDataSettingsToAll", applyBarrierResultsDataSettingsToAll);
            applyBarrierResultsDisplaySettingsToAll = xOE.Item("applyBarrierResultsDisplaySettingsToAll",applyBarrierResultsDisplaySettingsToAll);

            // The nested settings are read from the child elements named exactly as toXML writes
            // them.
            var s1 = xOE.ObjectElement("statsSettings");
            statsSettings.fromXML(s1, xDoc);
            var s2 = xOE.ObjectElement("engineConditions");
            engineConditions.fromXML(s2, xDoc);

            // This branch is entered when the file stored false or has no _useSlidingSpheres item
            // at all; in the second case the fallback above made the flag true, so it is set back
            // to false before the question is asked.
            if (!useSlidingSpheres || xOE.HasItem("_useSlidingSpheres") == false)
            {
                // Lump mass files, and files whose warning has been turned off, skip the dialog
                // and keep the value that was read.
                if (AnalysisType == RockfallAnalysisType.RIGID_BODY && warnAboutUsingOldShapes)
                {
                    useSlidingSpheres = false;  // default is to use sliding spheres but because it is unchecked, the file did not contain this item
                    WarningDialog wd = new WarningDialog(Application.Current.MainWindow, "Your file is using the the legacy sphere option.  Do you want to access the newer shape library?", SystemIcons.Question);
                    wd.Title = "New Shape Library Available";
                    wd.DialogIsAQuestion = true;
                    wd.ShowDialog();

                    // Answering yes switches to the newer shape library; otherwise the legacy
                    // sphere option stays.
                    if (wd.ModelessResult)
                    {
                        useSlidingSpheres = true;
                    }

                    // Ticking the do-not-show box clears the flag, which toXML saves, so the next
                    // load of the same file skips this question.
                    warnAboutUsingOldShapes = !wd.DoNotShowWarningCheck;
                }
            }
        }

        /// <summary>
        /// Writes each item that fromXML reads, under the same key, and nests the two sub-settings
        /// as typed child elements; it returns the same element it was given.
        /// </summary>
        public XObjectElement toXML(XObjectElement xOE, XDocumentWithMetadata xDoc)
        {
            xOE.Item("_AnalysisType", AnalysisType);

            xOE.Item("unitSystem", unitSystem);
            xOE.Item("_considerRotationalVelocity", considerRotationalVelocity);
            xOE.Item("_scaleRnByVelocity", scaleRnByVelocity);
            xOE.Item("_scaleRnByMass", scaleRnByMass);
            xOE.Item("_scaleKCoefficient", scaleKCoefficient);
            xOE.Item("_scaleCCoefficient", scaleCCoefficient);
            xOE.Item("_FrictionalDissipationMethod", FrictionalDissipationMethod);
            xOE.Item("_CoupleImpulses", CoupleImpulses);

            xOE.Item("_useSlidingSpheres", useSlidingSpheres);
            xOE.Item("_warnAboutUsingOldShapes", warnAboutUsingOldShapes);
            xOE.Item("userDefinedGravityValue", userDefinedGravityValue);
            xOE.Item("useCustomGravityVector", useCustomGravityVector);
            xOE.Item("useCustomDragCoefficient", useCustomDragCoefficient);
            xOE.Item("exportRotation", exportRotation);
            xOE.Item("applyBarrierResultsDisplaySettingsToAll", applyBarrierResultsDisplaySettingsToAll);
            xOE.Item("applyBarrierResultsDataSettingsToAll", applyBarrierResultsDataSettingsToAll);

            xOE.Add(statsSettings.toXML(new XObjectElement("statsSettings", typeof(StatisticsSettings)), xDoc));
            xOE.Add(engineConditions.toXML(new XObjectElement("engineConditions", typeof(EngineConditions)), xDoc));

            return xOE;
        }

        /// <summary>
        /// Assigns through the public setters, so AnalysisType first resets the step limit and
        /// timestep, and engineConditions.copy_settings runs last; otherObj must be a
        /// Rocfall3ProjectSettings, because the cast result is used without a check.
        /// </summary>
        public void copy_settings(object otherObj)
        {
            Rocfall3ProjectSettings ps = otherObj as Rocfall3ProjectSettings;

            AnalysisType = ps.AnalysisType;
            unitSystem = ps.unitSystem;
            considerRotationalVelocity = ps.considerRotationalVelocity;
            scaleRnByVelocity = ps.scaleRnByVelocity;
            scaleRnByMass = ps.scaleRnByMass;
            scaleKCoefficient = ps.scaleKCoefficient;
            scaleCCoefficient = ps.scaleCCoefficient;

            FrictionalDissipationMethod = ps.FrictionalDissipationMethod;
            CoupleImpulses = ps.CoupleImpulses;

            useSlidingSpheres = ps.useSlidingSpheres;
            warnAboutUsingOldShapes = ps.warnAboutUsingOldShapes;
            userDefinedGravityValue = ps.userDefinedGravityValue;
            useCustomGravityVector = ps.useCustomGravityVector;
            useCustomDragCoefficient = ps.useCustomDragCoefficient;
            exportRotation = ps.exportRotation;

            statsSettings.copy_settings(ps.statsSettings);
            engineConditions.copy_settings(ps.engineConditions);
        }

        /// <summary>
        /// This file name is passed to HasDefaultsExtension.io_defaults when these settings are
        /// saved or loaded as user defaults.
        /// </summary>
        public string DEFAULTS_FILENAME => "RF3ProjectSettingsDefaults.txt";
        /// <summary>
        /// setDefaultForGravity writes this positive gravity magnitude together with the wrapper's
        /// g_z, which holds the same number negated.
        /// </summary>
        public double userDefinedGravityValue { get; set; }
        public bool useCustomGravityVector { get; set; }

        public bool useCustomDragCoefficient { get; set; }

        public bool exportRotation { get; set; }

        /// <summary>
        /// The step limit and timestep depend on the wrapper's current simulationMode: LumpedMass
        /// gives 20000 steps at 0.01, and any other mode gives 100000 steps at 0.001. The analysis
        /// type and unit system are not changed. The unit-dependent velocity and gravity values
        /// come last, through setDefaultsForUnits, which relies on the metric flag synced on the
        /// first line.
        /// </summary>
        public void restore_defaults()
        {
            _engineConditionsModel.b_metric = Units.IsMetric;
            _engineConditionsModel.max_steps_per_rock = _engineConditionsModel.simulationMode == RF3Engine.eSimulationModeWrapper.LumpedMass ? 20000 : 100000;
            _engineConditionsModel.max_timestep = _engineConditionsModel.simulationMode == RF3Engine.eSimulationModeWrapper.LumpedMass ? 0.01 : 0.001;
            _engineConditionsModel.switch_velocity = -1E-9;
            _engineConditionsModel.b_use_scale_rn_vel = false;
            _engineConditionsModel.b_use_scale_rn_mass = false;
            _engineConditionsModel.mass_scale_factor = 1000;
            _engineConditionsModel.b_use_angular_vel = true;
            _engineConditionsModel.b_limit_pt_by_friction = true;
            _engineConditionsModel.sample_method = 0;
            _engineConditionsModel.seed_mode = 1;
            _engineConditionsModel.specific_seed = 12345234;
            _engineConditionsModel.b_use_specific_seed = false;
            _engineConditionsModel.b_initial_rock_projection = true;
            _engineConditionsModel.sliding_spheres = true;
            _engineConditionsModel.dissipation_mode = 1;
            _engineConditionsModel.couple_impulses = true;
            _engineConditionsModel.interpolation_timestep = .16;
            // These two assignments go through the nested objects rather than the wrapper, which
            // is why the constructor must create them before calling restore_defaults.
            engineConditions.slopePartition = EngineConditions.eSlopeParition.GRID_3D;
            statsSettings.sampling_method = StatisticsSettings.SamplingMethod.LATIN_HYPERCUBE;


            useCustomGravityVector = false;
            useCustomDragCoefficient = false;
            exportRotation = false;
            warnAboutUsingOldShapes = true;
            applyBarrierResultsDataSettingsToAll = true;
            applyBarrierResultsDisplaySettingsToAll = true;

            setDefaultForDragCoefficient();
            setDefaultsForUnits();
        }

        /// <summary>
        /// Runs the same two expressions as restore_defaults, but from the AnalysisType setter, so
        /// only the step limit and timestep follow the new type.
        /// </summary>
        void restore_analysis_type_dependent_defaults()
        {
            _engineConditionsModel.max_steps_per_rock = (_engineConditionsModel.simulationMode == RF3Engine.eSimulationModeWrapper.LumpedMass) ? 20000 : 100000;
            _engineConditionsModel.max_timestep = (_engineConditionsModel.simulationMode == RF3Engine.eSimulationModeWrapper.LumpedMass) ? 0.01 : 0.001;
        }

        /// <summary>
        /// The metric and imperial defaults describe the same speeds: 30 ft is exactly 9.144 m, and
        /// the 0.33 cutoff is close to 0.1 m expressed in feet, which is about 0.328.
        /// </summary>
        public void setDefaultsForUnits()
        {
            if (Units.IsMetric)
            {
                _engineConditionsModel.vel_scale_factor = 9.144;
                _engineConditionsModel.stopped_vel_cutoff = .1;
                _engineConditionsModel.normal_vel_cutoff = .1;
            }
            else
            {
                _engineConditionsModel.vel_scale_factor = 30.0;
                _engineConditionsModel.stopped_vel_cutoff = .33;
                _engineConditionsModel.normal_vel_cutoff = .33;
            }

            setDefaultForGravity();
        }

        /// <summary>
        /// The drag defaults do not depend on units: angular drag is 0.1 and contact drag is 0.0.
        /// </summary>
        public void setDefaultForDragCoefficient()
        {
            _engineConditionsModel.angular_drag_coeff = 0.1;
            _engineConditionsModel.contact_drag_coeff = 0.0;
        }

        /// <summary>
        /// Gravity points along negative z, with magnitude 9.80665, standard gravity, in metric or
        /// 32.174105 otherwise; both the magnitude field and the wrapper vector are overwritten, so
        /// any custom gravity is replaced.
        /// </summary>
        public void setDefaultForGravity()
        {
            userDefinedGravityValue = Units.IsMetric ? 9.80665 : 32.174105;
            _engineConditionsModel.g_x = 0;
            _engineConditionsModel.g_y = 0;
            _engineConditionsModel.g_z = Units.IsMetric ? -9.80665 : -32.174105;
        }

        // default io


        public void io_defaults(bool read, IStagedProject proj)
        {
            // If the running application is not an RFCApp, for example when Application.Current is
            // null, nothing is read or written.
            RFCApp app = Application.Current as RFCApp;
            if (app == null)
                return;

            // The read flag chooses between loading and saving, and the application's post name
            // from get_app_string is passed along with the defaults file name.
            HasDefaultsExtension.io_defaults(read, proj, this, DEFAULTS_FILENAME, app.get_app_string(eRFC_AppStrings.APP_POST_NAME));
        }
    }
}
