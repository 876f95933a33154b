using devDept.Geometry;
using Newtonsoft.Json.Linq;
using System;

namespace LORRAVIA
{
    /// <summary>
    /// One layer or interface inside a lining, staged by offsets counted in stages from the
    /// lining's installation.
    /// </summary>
    public class CompositeItem : PropertyChangedRaiser, IXMLConvertible, IRFCProperty
    {
        public IStagedProject Project { get; set; }
        private PropertyData _item;

        [SearchableProperty(true, true)]
        [System.ComponentModel.DisplayName("Item")]
        public PropertyData Item
        {
            get { return _item; }
            set
            {
                if (!value.Equals(_item))
                {
                    _item = value; RaisePropertyChanged("Item");
                }
            }
        }

        public Stage InstallationStage(Stage LinerInstallStage, Stage LinerRemoveStage)
        {
            // Example: offset 2 from the lining install gives the stage two steps later; primary
            // items ignore the offset.
            Stage result = Project.plus(LinerInstallStage, Installation);
            if (IsPrimary)
            {
                // Force primary to be installed with the start of the liner
                result = LinerInstallStage;
            }
            else if (Project.lessThanOrEqual(LinerRemoveStage, result))
            {
                result = Stage.AFTER_LAST;
            }
            return result;
        }

        public Stage RemovalStage(Stage LinerInstallStage, Stage LinerRemoveStage)
        {
            // Removal is clamped to the lining's removal stage, so no item outlives the lining,
            // primary or not.
            Stage result = IsRemoved ? Project.plus(LinerInstallStage, Removal) : Stage.AFTER_LAST;
            if (Project.lessThanOrEqual(LinerRemoveStage, result))
            {
                result = LinerRemoveStage;
            }
            return result;
        }

        public bool IsPrimary { get; private set; }

        private int _installation;

        /// <summary>
        /// Time (indexed from the project's stages) per. which this item
        /// is installed (as distance from liner installation stage).
        /// </summary>
        [System.ComponentModel.DisplayName("Install (Stages After Lining Installation)")]
        public int Installation
        {
            get { return _installation; }
            set { if (!value.Equals(_installation)) { _installation = value; RaisePropertyChanged("Installation"); } }
        }

        private bool _isRemoved = false;

        /// <summary>
        /// Whether or not this item is removed (as distance from liner installation stage).
        /// Primary items are always removed at the liner removal stage even if this is set to false.
        /// </summary>
        [System.ComponentModel.DisplayName("Removed")]
        public bool IsRemoved
        {
            get { return _isRemoved; }
            set { if (!value.Equals(_isRemoved)) { _isRemoved = value; RaisePropertyChanged("IsRemoved"); RaisePropertyChanged("Removal"); } }
        }

        private int _removal;

        private bool _hasInterfaceAbove;

        private bool _hasInterfaceBelow;

        /// <summary>
        /// Time (indexed from the project's stages) per. which this item
        /// is removal (as distance from liner installation stage).
        /// </summary>
        [System.ComponentModel.DisplayName("Remove (Stages After Lining Removal)")]
        public int Removal
        {
            get
            {
                if (!IsRemoved)
                {
                    // When not removed, Removal reports the stage count, one past the last offset,
                    // while the stored _removal is kept for when IsRemoved is set again.
                    return Project.Stages.Count;
                }
                return _removal;
            }
            set { if (!value.Equals(_removal)) { _removal = value; RaisePropertyChanged("Removal"); } }
        }

        /// <summary>
        /// Item in the liner has an interface, i.e. _hasInterfaceAbove || _hasInterfaceBelow
        /// </summary>
        [System.ComponentModel.DisplayName("Has Interface")]
        public bool HasInterface
        {
            get
            {
                return (Item is InterfaceData) ? (false) : (_hasInterfaceAbove || _hasInterfaceBelow);
            }
        }

        /// <summary>
        /// Interface exists above this item, i.e. placed directly below the
        /// interface in the the downwards-direction of composite items.
        /// If the item has type InterfaceData, then the function always returns false.
        /// </summary>
        public bool HasInterfaceAbove
        {
            get
            {
                return (Item is InterfaceData) ? (false) : (_hasInterfaceAbove);
            }
            set
            {
                if (!(Item is InterfaceData) && value != _hasInterfaceAbove)
                {
                    _hasInterfaceAbove = value;
                    RaisePropertyChanged("HasInterface");
                }
            }
        }

        /// <summary>
        /// Interface exists below this item, i.e. placed directly below the
        /// interface in the the up-direction of composite items.
        /// If the item has type InterfaceData, then the function always returns false.
        /// </summary>
        public bool HasInterfaceBelow
        {
            get
            {
                return (Item is InterfaceData) ? (false) : (_hasInterfaceBelow);
            }
            set
            {
                if (!(Item is InterfaceData) && value != _hasInterfaceBelow)
                {
                    _hasInterfaceBelow = value;
                    RaisePropertyChanged("HasInterface");
                }
            }
        }

        public CompositeItem(PropertyData item, IStagedProject project, bool isPrimary = false)
        {
            _item = item;
            this.Project = project;
            IsPrimary = isPrimary;
            restoreDefault();
        }

        /// <summary>
        /// Leaves the offsets at their field defaults and performs no restoreDefault; fromXML is
        /// expected to fill them in.
        /// </summary>
        public CompositeItem(IStagedProject project)
        {
            this.Project = project;
            IsPrimary = false;
        }

        public CompositeItem(CompositeItem c)
        {
            this.Project = c.Project;
            _item = c.Item;
            IsPrimary = c.IsPrimary;
            _installation = c._installation;
            _removal = c._removal;
            _isRemoved = c._isRemoved;
            // Reads through the getters, so copying an interface item stores false for both flags.
            _hasInterfaceAbove = c.HasInterfaceAbove;
            _hasInterfaceBelow = c.HasInterfaceBelow;
        }

        public void restoreDefault()
        {
            _installation = 0;
            _isRemoved = false;
            _removal = Project.Stages.Count;
        }

        public void fromXML(XObjectElement xCompositeItem, XDocumentWithMetadata xDoc)
        {
            string itemId = xCompositeItem.Item("Item", "");

            Item = xDoc.ArbitraryData[itemId] as PropertyData;
            IsPrimary = xCompositeItem.Item("IsPrimary", false);

            // New simplified stage definitions
            if (xCompositeItem.HasItem("Installation") && xCompositeItem.HasItem("Removal"))
            {
                Installation = xCompositeItem.Item("Installation", Installation);
                Removal = xCompositeItem.Item("Removal", Removal);
                IsRemoved = xCompositeItem.Item("IsRemoved", IsRemoved);
            }
            else
            {
                string installID = xCompositeItem.Item("InstallationStage", "");
                Stage installationStage = null;
                if (xDoc.ArbitraryData.ContainsKey(installID))
                    installationStage = xDoc.ArbitraryData[installID] as Stage;
                else
                    installationStage = Project.next(Stage.BEFORE_FIRST);

                string RemovalID = xCompositeItem.Item("RemovalStage", "");
                Stage RemovalStage = null;
                if (xDoc.ArbitraryData.ContainsKey(RemovalID))
                    RemovalStage = xDoc.ArbitraryData[RemovalID] as Stage;
                else
                    RemovalStage = Stage.AFTER_LAST;

                // Counts previous() steps back to BEFORE_FIRST, starting at -1. For example, the
                // first stage takes one step and gives 0.
                _installation = -1;
                while (installationStage != Stage.BEFORE_FIRST)
                {
                    installationStage = Project.previous(installationStage);
                    _installation++;
                }

                // A removal stored as AFTER_LAST means not removed; the offset is still counted by
                // walking back.
                _isRemoved = RemovalStage != Stage.AFTER_LAST;
                _removal = -1;
                while (RemovalStage != Stage.BEFORE_FIRST)
                {
                    RemovalStage = Project.previous(RemovalStage);
                    _removal++;
                }
            }

            if (xCompositeItem.HasItem("HasInterfaceAbove") && xCompositeItem.HasItem("HasInterfaceBelow"))
            {
                _hasInterfaceAbove = xCompositeItem.Item("HasInterfaceAbove", _hasInterfaceAbove);
                _hasInterfaceBelow = xCompositeItem.Item("HasInterfaceBelow", _hasInterfaceBelow);
            }
            else
            {
                // The single HasInterface flag means hasInterfaceAbove, because "hasInterface" is the more common option
                _hasInterfaceAbove = xCompositeItem.Item("HasInterface", _hasInterfaceAbove);
            }
        }

        public XObjectElement toXML(XObjectElement xCompositeItem, XDocumentWithMetadata xDoc)
        {
            // Item must be set here, since Item.ID is read with no null check.
            xCompositeItem.Item("Item", Item.ID);
            xCompositeItem.Item("IsPrimary", IsPrimary);

            // New simplified stage definitions
            xCompositeItem.Item("Installation", Installation);
            xCompositeItem.Item("Removal", Removal);
            xCompositeItem.Item("IsRemoved", IsRemoved);

            // HasInterface is written only so that readers expecting the single flag can still
            // load the file; fromXML prefers the pair.
            xCompositeItem.Item("HasInterface", HasInterface);
            xCompositeItem.Item("HasInterfaceAbove", HasInterfaceAbove);
            xCompositeItem.Item("HasInterfaceBelow", HasInterfaceBelow);

            return xCompositeItem;
        }

        public RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree cit = new RFCPropertyTree(this);
            // The tree built into cit is discarded; the item's own tree is returned, or null if
            // the item has no tree.
            if (Item is IRFCProperty rfcProp)
            {
                return rfcProp.buildTree(proj);
            }
            else
            {
                return null;
            }
        }
    }
}
