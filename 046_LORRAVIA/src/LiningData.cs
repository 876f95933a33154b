/*
 * Holds a lining as an ordered, observable list of CompositeItem layers, each wrapping a liner
 * layer, an interface or another property item together with install and removal offsets counted
 * from the liner's installation. Every change to that list is re-raised as a
 * "LinerCompositionChanged" notification, and the lining's colour follows its first layer. The
 * stage queries turn each layer's offsets into concrete stages through
 * CompositeItem.InstallationStage and RemovalStage for a given application install/remove pair.
 * They then scan toward lower indices ("above") or higher indices ("below") for interfaces or
 * liner layers whose stage interval overlaps. XML conversion, the property tree and two validation
 * checks walk the same list in order.
 */
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Media;

namespace LORRAVIA
{
    public class LiningData : PropertyData, IRFCProperty, IImportableProperty
    {
        /// <summary>
        /// Backing list for Composition; init replaces it, and the Composition getter creates it
        /// lazily, in both cases with LinerCompositionChanged attached.
        /// </summary>
        private ObservableCollection<CompositeItem> _composition;

        /// <summary>
        /// Stage-change handlers are subscribed only when the copy belongs to a different project
        /// than other, so a copy in the same project does not add a second subscription; init runs
        /// before copyFrom so the copy is filled into a fresh, hooked composition.
        /// </summary>
        public LiningData(LiningData other, IStagedProject project) : base(other.Name, other.Colour, other.PropertyType, project)
        {
            init(project != other.StagedProject);

            copyFrom(other);
        }

        public LiningData(IStagedProject project) : base("Lining", project)
        {
            init();
        }

        public LiningData(IStagedProject project, string name, Color colour, CompositeItem linerlayer) : base(name, colour, "Lining", project)
        {
            init();

            // The given layer is always added, so the Any check below always passes and the stored
            // colour becomes that layer item's colour.
            Composition.Add(linerlayer);

            if (Composition.Any())
            {
                Colour = Composition.First().Item.Colour;
            }
        }

        #region Methods
        /// <summary>
        /// Nothing to reset here; the composition is left exactly as it is.
        /// </summary>
        public void restoreDefaults(Units units)
        {
        }

        public override object Clone()
        {
            return new LiningData(this, StagedProject);
        }

        /// <summary>
        /// other must be a LiningData. Each layer is rebuilt with the CompositeItem copy
        /// constructor, so the layer objects are new but still point to the same item and project;
        /// every Add raises a composition-changed notification.
        /// </summary>
        public override void copyProperties(PropertyData other)
        {
            Composition.Clear();

            foreach (CompositeItem c in (other as LiningData).Composition)
            {
                Composition.Add(new CompositeItem(c));
            }
        }

        public override string GetContextIndependentIconPath()
        {
            return @"/ScientificComputing;component/Icons/Entities/liner.ico";
        }

        /// <summary>
        /// Empty hook subscribed in init when subscribe is true; subclasses can override it to
        /// react before the project's stage list changes.
        /// </summary>
        public virtual void OnPreviewStagesChange(object sender, NotifyCollectionChangedEventArgs args)
        {
        }

        /// <summary>
        /// Empty hook subscribed to the project's Stages collection in init; override to react
        /// after stages change.
        /// </summary>
        public virtual void OnStagesChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
        }

        #endregion Methods
        [DisplayProperty("Colour", "Colour")]
        public override Color Colour
        {
            // With no layers the base colour is returned; otherwise the first layer's item colour
            // always wins, whatever the stored colour is.
            get
            {
                return Composition.Any() ? Composition.First().Item.Colour : base.Colour;
            }
        }

        #region XML

        /// <summary>
        /// Each child of "Composition" becomes a new CompositeItem built without defaults, since
        /// its fromXML sets every stage field; the layers are appended in file order to the
        /// existing list, and the base properties are read afterwards.
        /// </summary>
        public override void fromXML(XObjectElement xCompositeLinerData, XDocumentWithMetadata xDoc)
        {
            xCompositeLinerData.Item("CompositionCount", 0);
            XObjectElement xComposition = xCompositeLinerData.ObjectElement("Composition");
            if (xComposition != null)
            {
                foreach (XObjectElement x in xComposition.ObjectElements())
                {
                    CompositeItem ci = new CompositeItem(StagedProject);
                    // The layer looks up its item by ID in xDoc.ArbitraryData, so the referenced
                    // items must already be registered there.
                    ci.fromXML(x, xDoc);
                    Composition.Add(ci);
                }
            }

            base.fromXML(xCompositeLinerData, xDoc);
        }

        /// <summary>
        /// Base properties are written first, then one "One_Composition_Item" child per layer in
        /// list order, which fromXML reads back in the same order.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xCompositeLinerData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xCompositeLinerData, xDoc);

            xCompositeLinerData.Item("CompositionCount", Composition.Count);
            XObjectElement xComposition = new XObjectElement("Composition", typeof(List<CompositeItem>));
            foreach (CompositeItem c in Composition)
            {
                xComposition.Add(c.toXML(new XObjectElement("One_Composition_Item", typeof(CompositeItem)), xDoc));
            }
            xCompositeLinerData.Add(xComposition);

            return xCompositeLinerData;
        }

        #endregion XML

        #region Private functions

        /// <summary>
        /// When subscribe is false, stage events are not hooked; the handler is removed from any
        /// previous list so the discarded collection can no longer raise notifications for this
        /// object.
        /// </summary>
        private void init(bool subscribe = true)
        {
            if (subscribe && StagedProject != null)
            {
                StagedProject.PreviewStageCollectionChange += new NotifyCollectionChangedEventHandler(OnPreviewStagesChange);
                StagedProject.Stages.CollectionChanged += new NotifyCollectionChangedEventHandler(OnStagesChanged);
            }

            if (_composition != null)
            {
                _composition.CollectionChanged -= LinerCompositionChanged;
            }

            _composition = new ObservableCollection<CompositeItem>();

            Composition.CollectionChanged += LinerCompositionChanged;

            FileLabel = "Liner Property";
        }

        /// <summary>
        /// Relays any add, remove, move or reset in the composition as a property change under the
        /// name "LinerCompositionChanged".
        /// </summary>
        private void LinerCompositionChanged(object sender, EventArgs args)
        {
            RaisePropertyChanged("LinerCompositionChanged");
        }

        #endregion Private functions

        #region Properties

        [SearchableCollectionProperty(typeof(CompositeItem))]
        public ObservableCollection<CompositeItem> Composition
        {
            get { if (_composition == null) { _composition = new ObservableCollection<CompositeItem>(); _composition.CollectionChanged += LinerCompositionChanged; } return _composition; }
            // value must not be null; the change handler moves from the old list to the new one so
            // only the current list raises notifications.
            set
            {
                if (!value.Equals(_composition))
                {
                    _composition.CollectionChanged -= LinerCompositionChanged;
                    _composition = value;
                    _composition.CollectionChanged += LinerCompositionChanged;
                    RaisePropertyChanged("Composition");
                }
            }
        }

        /// <summary>
        /// True as soon as any layer's item is an interface; unlike CompositeItem.HasInterface this
        /// ignores the per-layer above/below flags.
        /// </summary>
        public bool HasInterface
        {
            get
            {
                foreach (CompositeItem c in Composition)
                {
                    if (c.Item is InterfaceData)
                        return true;
                }

                return false;
            }
        }

        public string DisplayNameOfType
        {
            get
            {
                return "Lining";
            }
        }
        #endregion Properties

        #region Stage related functions

        /// <summary>
        /// Returns stage intervals in which the layer has an active interface above (i.e. the interface properties are used
        /// for cut and cover, rather than the thinnest liner)
        /// </summary>
        public bool IsAfterInterface(int layer_i, Stage application_install, Stage application_remove, out List<Tuple<int, Stage, Stage>> interface_staging)
        {
            // The out list is created before the index check, so an out-of-range layer_i yields
            // false and an empty list.
            interface_staging = new List<Tuple<int, Stage, Stage>>();
            if (layer_i < 0 || layer_i >= _composition.Count) { return false; }

            // Staging starts from the interval of `layer_i`
            Stage current_install = new Stage(_composition[layer_i].InstallationStage(application_install, application_remove));
            Stage current_remove = new Stage(_composition[layer_i].RemovalStage(application_install, application_remove));
            // Intervals start as the single span from the layer's install stage to its removal
            // stage.
            StageIntervals intervals = new StageIntervals(StagedProject);

            // Split the staging by the interfaces above `layer_i`
            List<Tuple<Stage, Stage>> remaining_intervals = new List<Tuple<Stage, Stage>>() {
                new Tuple<Stage, Stage>(current_install, current_remove)
            };
            // Scanning from the nearest layer upward lets the closest interface claim an overlap
            // first; farther interfaces only see the parts of the span that are still unclaimed.
            for (int layer_j = layer_i - 1; layer_j >= 0; layer_j--)
            {
                if (_composition[layer_j].Item is InterfaceData)
                {
                    Stage interface_install = _composition[layer_j].InstallationStage(application_install, application_remove);
                    Stage interface_remove = _composition[layer_j].RemovalStage(application_install, application_remove);
                    List<Tuple<Stage, Stage>> remaining_intervals_temp = new List<Tuple<Stage, Stage>>();
                    foreach (Tuple<Stage, Stage> r_interval in remaining_intervals)
                    {
                        // A non-null overlap is recorded against interface layer_j, and only the
                        // leftover pieces from Difference stay as candidates; spans with no
                        // overlap are kept whole.
                        Tuple<Stage, Stage> ordered_intersection = intervals.Intersect(r_interval.Item1, r_interval.Item2, interface_install, interface_remove);
                        if (ordered_intersection != null)
                        {
                            interface_staging.Add(new Tuple<int, Stage, Stage>(layer_j, ordered_intersection.Item1, ordered_intersection.Item2));
                            remaining_intervals_temp.AddRange(intervals.Difference(r_interval.Item1, r_interval.Item2, interface_install, interface_remove));
                        }
                        else
                        {
                            remaining_intervals_temp.Add(r_interval);
                        }
                    }
                    remaining_intervals = remaining_intervals_temp;
                }
            }

            // If the interval of `layer_i` is affected in some way by an interface, return true
            bool result = interface_staging.Any();

            // Add the remaining intervals to the results, indexed by "-1"
            interface_staging.AddRange(remaining_intervals.Select(c => new Tuple<int, Stage, Stage>(-1, c.Item1, c.Item2)).ToList());

            // The result is true when any interface claimed part of the span; for example, a layer
            // partly covered by one interface gets one entry for that interface and one -1 entry
            // for each uncovered remainder.
            return result;
        }

        /// <summary>
        /// Returns whether no interface after the layer overlaps the layer's staging
        /// </summary>
        public bool IsLastActiveInterface(int layer_i, Stage application_install, Stage application_remove)
        {
            // Same interval splitting as IsAfterInterface but toward higher indices, with the list
            // kept local; only whether any overlap was recorded decides the result.
            List<Tuple<int, Stage, Stage>> interface_staging = new List<Tuple<int, Stage, Stage>>();
            if (layer_i < 0 || layer_i >= _composition.Count) { return false; }

            // Staging starts from the interval of `layer_i`
            Stage current_install = new Stage(_composition[layer_i].InstallationStage(application_install, application_remove));
            Stage current_remove = new Stage(_composition[layer_i].RemovalStage(application_install, application_remove));
            StageIntervals intervals = new StageIntervals(StagedProject);

            // Split the staging by the interfaces after `layer_i`
            List<Tuple<Stage, Stage>> remaining_intervals = new List<Tuple<Stage, Stage>>() {
                new Tuple<Stage, Stage>(current_install, current_remove)
            };
            for (int layer_j = layer_i + 1; layer_j < _composition.Count; layer_j++)
            {
                if (_composition[layer_j].Item is InterfaceData)
                {
                    Stage interface_install = _composition[layer_j].InstallationStage(application_install, application_remove);
                    Stage interface_remove = _composition[layer_j].RemovalStage(application_install, application_remove);
                    List<Tuple<Stage, Stage>> remaining_intervals_temp = new List<Tuple<Stage, Stage>>();
                    foreach (Tuple<Stage, Stage> r_interval in remaining_intervals)
                    {
                        Tuple<Stage, Stage> ordered_intersection = intervals.Intersect(r_interval.Item1, r_interval.Item2, interface_install, interface_remove);
                        if (ordered_intersection != null)
                        {
                            interface_staging.Add(new Tuple<int, Stage, Stage>(layer_j, ordered_intersection.Item1, ordered_intersection.Item2));
                            remaining_intervals_temp.AddRange(intervals.Difference(r_interval.Item1, r_interval.Item2, interface_install, interface_remove));
                        }
                        else
                        {
                            remaining_intervals_temp.Add(r_interval);
                        }
                    }
                    remaining_intervals = remaining_intervals_temp;
                }
            }

            // If the interval of `layer_i` is affected in some way by an interface, return false
            bool result = interface_staging.Any();

            // Add the remaining intervals to the results, indexed by "-1"
            interface_staging.AddRange(remaining_intervals.Select(c => new Tuple<int, Stage, Stage>(-1, c.Item1, c.Item2)).ToList());

            // True when no interface at a higher index overlaps this layer's span; an out-of-range
            // index returns false earlier.
            return !result;
        }

        public bool IsInterface(int layer_i)
        {
            // Out-of-range indices, negative or too large, count as not being an interface.
            if (layer_i < 0 || _composition.Count <= layer_i) { return false; }
            return _composition[layer_i].Item is InterfaceData;
        }

        public bool IsInterfaceAttachedToLiner(int layer_i, Stage in_stage, Stage rm_stage)
        {
            if (!IsInterface(layer_i)) { return false; }
            // The first and last positions cannot be attached because they have no layer on one
            // side.
            if (layer_i == 0 || layer_i + 1 >= _composition.Count) { return false; }

            // Both sides are tested at the interface's own installation stage.
            return IsLinerPrev(layer_i, in_stage, rm_stage) && IsLinerAfter(layer_i, in_stage, rm_stage);
        }

        public bool IsLinerPrev(int layer_i, Stage in_stage, Stage rm_stage)
        {
            if (layer_i >= _composition.Count) { return false; }
            Stage s = _composition[layer_i].InstallationStage(in_stage, rm_stage);
            // Tests liner layers at lower indices against this layer's installation stage.
            return IsLinerPrevAtStage(layer_i, in_stage, rm_stage, s);
        }

        /// <summary>
        /// A liner layer counts as present at s when its install stage is at or before s and its
        /// removal stage is strictly after s. For example, a layer installed at S2 and removed at
        /// S4 is present at S2 and S3 but not at S4. The scan returns true at the first present
        /// layer found.
        /// </summary>
        public bool IsLinerPrevAtStage(int layer_i, Stage in_stage, Stage rm_stage, Stage s)
        {
            for (int layer_j = layer_i - 1; layer_j >= 0; layer_j--)
            {
                if (_composition[layer_j].Item is LinerLayerData)
                {
                    Stage layer_in = _composition[layer_j].InstallationStage(in_stage, rm_stage);
                    Stage layer_rm = _composition[layer_j].RemovalStage(in_stage, rm_stage);
                    if (StagedProject.lessThan(s, layer_in) || StagedProject.lessThanOrEqual(layer_rm, s))
                    {
                        continue;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool IsLinerAfter(int layer_i, Stage in_stage, Stage rm_stage)
        {
            if (layer_i >= _composition.Count) { return false; }
            Stage s = _composition[layer_i].InstallationStage(in_stage, rm_stage);
            // Same as IsLinerPrev but looks at higher indices.
            return IsLinerAfterAtStage(layer_i, in_stage, rm_stage, s);
        }

        /// <summary>
        /// Uses the same half-open test, install at or before s and removal after s, scanning
        /// upward in index from layer_i + 1.
        /// </summary>
        public bool IsLinerAfterAtStage(int layer_i, Stage in_stage, Stage rm_stage, Stage s)
        {
            for (int layer_j = layer_i + 1; layer_j < _composition.Count; layer_j++)
            {
                if (_composition[layer_j].Item is LinerLayerData)
                {
                    Stage layer_in = _composition[layer_j].InstallationStage(in_stage, rm_stage);
                    Stage layer_rm = _composition[layer_j].RemovalStage(in_stage, rm_stage);
                    if (StagedProject.lessThan(s, layer_in) || StagedProject.lessThanOrEqual(layer_rm, s))
                    {
                        continue;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the lowest-index interface whose half-open stage span contains s, or -1 if none
        /// is active.
        /// </summary>
        public int GetFirstActiveInterfaceLayer(Stage s, Stage application_install, Stage application_remove)
        {
            int ind = -1;
            for (int i = 0; i < _composition.Count; i++)
            {
                Stage in_stage = _composition[i].InstallationStage(application_install, application_remove);
                Stage rm_stage = _composition[i].RemovalStage(application_install, application_remove);
                if (_composition[i].Item is InterfaceData
                    && StagedProject.lessThanOrEqual(in_stage, s)
                    && StagedProject.lessThan(s, rm_stage))
                {
                    ind = i;
                    break;
                }
            }
            return ind;
        }

        /// <summary>
        /// Mirror of GetFirstActiveInterfaceLayer: scans from the end, so it returns the
        /// highest-index active interface, or -1.
        /// </summary>
        public int GetLastActiveInterfaceLayer(Stage s, Stage application_install, Stage application_remove)
        {
            int ind = -1;
            for (int i = _composition.Count() - 1; i >= 0; i--)
            {
                Stage in_stage = _composition[i].InstallationStage(application_install, application_remove);
                Stage rm_stage = _composition[i].RemovalStage(application_install, application_remove);
                if (_composition[i].Item is InterfaceData
                    && StagedProject.lessThanOrEqual(in_stage, s)
                    && StagedProject.lessThan(s, rm_stage))
                {
                    ind = i;
                    break;
                }
            }
            return ind;
        }

        /// <summary>
        /// Counts every interface layer regardless of staging.
        /// </summary>
        public int GetNumberInterfaces()
        {
            int count = 0;
            foreach (CompositeItem c in _composition)
            {
                if (c.Item is InterfaceData)
                {
                    count++;
                }
            }
            return count;
        }

        #endregion

        #region Validation and Tree
        /// <summary>
        /// Name is added for the dialog only, and Colour for both the info viewer and the dialog.
        /// Each layer adds its item's subtree only when the item implements IRFCProperty; null
        /// layers and other items are skipped.
        /// </summary>
        public RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree lpt = new RFCPropertyTree(this);
            lpt.AddNodeToRoot("Name", eRFCPropertyTreeFilters.DIALOG);
            lpt.AddNodeToRoot("Colour", new RFCPropertyFilter(eRFCPropertyTreeFilters.INFOVIEWER, eRFCPropertyTreeFilters.DIALOG));

            for (int i = 0; i < Composition.Count; i++)
            {
                RFCPropertyTree node = Composition[i]?.buildTree(proj);
                if (node != null)
                {
                    lpt.AddSubTreeToRoot(node);
                }
            }
            return lpt;
        }

        /// <summary>
        /// Fails on the first pair of consecutive interfaces; for example, [liner, interface,
        /// interface] fails at i = 2. A single interface, or an empty list, passes.
        /// </summary>
        public bool validateNoAdjacentJoints()
        {
            for (int i = 1; i < Composition.Count; i++)
            {
                if (Composition[i - 1].Item is InterfaceData && Composition[i].Item is InterfaceData)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Compares raw integer offsets, which are both measured from the liner installation stage.
        /// A removed liner layer with Removal 3 makes any later liner layer with Installation 3 or
        /// less invalid, while Installation 4 passes. Layers that are not removed and earlier
        /// layers are not checked.
        /// </summary>
        public bool validateLinerInstallationRemovalStages()
        {
            for (int i = 0; i < Composition.Count; i++)
            {
                if (Composition[i].Item is LinerLayerData)
                {
                    CompositeItem ci = Composition[i];
                    if (ci.IsRemoved)
                    {
                        int removal = ci.Removal;
                        for (int j = i + 1; j < Composition.Count; j++)
                        {
                            if (Composition[j].Item is LinerLayerData && Composition[j].Installation <= removal)
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }
        #endregion
    }
}
