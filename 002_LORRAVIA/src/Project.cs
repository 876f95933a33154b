/*
 * Models an open project: its file location and title, dirty and saved state, scene list and
 * selection, undo/redo manager and active operation name. It also keeps per-project lookups for UI
 * state and number formatting. Subclasses customise behaviour through the virtual hooks, which in
 * this class return null or true, or do nothing. Setting Location normalises the path, clears the
 * new-project flag and resets Title from the file name. Clearing IsModified raises ProjectSaved,
 * and notifyAfterSave records the top undo action's ID as the clean point. DescriptionSettings
 * holds the descriptive header fields and converts them to and from XML.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Scenes;

namespace LORRAVIA
{
    public class Project : PropertyChangedRaiser, IUndoRedoContainer, IActiveOperationContainer, ISceneModelList
    {
        private string _location;
        private string _title;
        private bool _isNewNoLocation = true;
        private bool _isDirty;
        private DescriptionSettings _descriptionSetting;
        /// <summary>
        /// Owned by the project. Callers receive copies from GetSceneModelListCopy and change the
        /// list only through the methods below, which raise sceneModelListChanged.
        /// </summary>
        private List<SceneModel> sceneModelList {  get; set; } = new List<SceneModel>(); 
        /// <summary>
        /// The selection is kept as an ID rather than a reference, so it can be found again after
        /// the list is replaced with new SceneModel objects carrying the same IDs.
        /// </summary>
        public Guid lastSelectedSceneID { get; private set; } = Guid.Empty;
        public DateTime _lastFileSaveTime;

        public bool DisableUndoRedoForTempGeomOperation = false;


        /// <summary>
        /// tempLoc becomes the new-project flag. Title is left unset here; tempTitle only seeds the
        /// project title inside DescriptionSettings.
        /// </summary>
        public Project(string location, bool tempLoc, ILongActionHandler longActionHandler, string tempTitle)
        {
             
            _location = location;
            _isNewNoLocation = tempLoc;
            LongActionHandler = longActionHandler;
            Units = new Units();
            file_saved_version = 0;
            CleanActionID = "";
            UndoRedoManager = new UndoRedoManager(this);
            _descriptionSetting = new DescriptionSettings(tempTitle);
        }

        public List<SceneModel> GetSceneModelListCopy()
        {
            // A new list holding the same SceneModel objects; adding to or removing from it does
            // not affect the project.
            return new List<SceneModel>(sceneModelList);
        }
        public int GetNumScenes()
        {
            return sceneModelList.Count;
        }

        public ISceneModelList.SceneEventHandler selectedSceneChanged { get; set; }

        public ISceneModelList.SceneEventHandler sceneModelListChanged { get; set; }
        public void SetSceneModelList(IEnumerable<SceneModel> newList, SceneModel newSelection)
        {
            sceneModelList.Clear();
            if (newList != null)
            {
                sceneModelList.AddRange(newList);
            }
            // The list-changed event fires before the selection is restored, and it fires even
            // when newList is null and the list is left empty.
            sceneModelListChanged?.Invoke(this);
            // An explicit newSelection wins. Otherwise the previous ID is looked up in the new
            // list; if the scene is gone, GetSceneModel returns null and SetSelectedSceneModel
            // ignores it, keeping the old ID.
            if (newSelection != null)
            {
                SetSelectedSceneModel(newSelection);
            }
            else if (lastSelectedSceneID != Guid.Empty)
            {
                SetSelectedSceneModel(GetSceneModel(lastSelectedSceneID));
            }
        }
        public void AddToSceneModelList(IEnumerable<SceneModel> appendList)
        {
            if (appendList != null)
            {
                sceneModelList.AddRange(appendList);
                // The event fires only when something was actually appended.
                if (appendList.Any())
                {
                    sceneModelListChanged?.Invoke(this);
                }
            }
        }

        public void SetSelectedSceneModel(SceneModel newModel)
        {
            // Null is ignored. There is no check that the model is in the list, and the event
            // fires even when the same ID is selected again.
            if (newModel != null)
            {
                lastSelectedSceneID = newModel.ID;
                selectedSceneChanged?.Invoke(this);
            }
        }

        public SceneModel GetSceneModel(Guid sceneID)
        {
            // Returns the first scene with that ID, or null when none matches.
            return sceneModelList.Where(x => x.ID == sceneID).FirstOrDefault();
        }

        public string Location
        {
            get { return _location; }
            set
            {
                if (_location != value)
                {
                    var oldValue = _location;
                    // The normalised path is what gets stored and reported, so reading Location
                    // back may differ from the assigned string.
                    var newValue = RFCPersistence.getPathWithoutSpacesAtEnd(value, false);
                    _location = newValue;
                    _isNewNoLocation = false;
                    RaisePropertyChanged("Location", oldValue, newValue);
                    // Every location change replaces Title with the derived file name, discarding
                    // any title set earlier.
                    Title = getDefaultTitle();
                }
            }
        }
        public string Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    var oldValue = _title;
                    _title = value;
                    RaisePropertyChanged("Title", oldValue, value);
                }
            }
        }

        public string getDefaultTitle()
        {
            string title;
            try
            {
                // Example: a location ending in "bridge.prj" yields "bridge".
                title = Alphaleonis.Win32.Filesystem.Path.GetFileNameWithoutExtension(_location);
            }
            catch
            {
                title = null;
            }

            // When extraction throws or yields null, the full location is used as the title.
            if (title == null)
            {
                title = Location;
            }

            return title;
        }
        public bool IsNewNoLocation
        {
            get
            {
                return _isNewNoLocation;
            }
            set
            {
                _isNewNoLocation = value;
            }
        }
        public bool IsModified
        {
            get { return _isDirty; }
            set
            {
                if (_isDirty != value)
                {
                    var oldValue = _isDirty;
                    _isDirty = value;
                    RaisePropertyChanged("IsModified", oldValue, value);
                    // Only the transition to false raises ProjectSaved. Going from true to false
                    // raises both PropertyChanged and ProjectSaved, while assigning the current
                    // value raises nothing.
                    if (!_isDirty)
                    {
                        OnChangesSaved();
                    }
                }
            }
        }

        public event EventHandler ProjectSaved;
        private void OnChangesSaved()
        {
            ProjectSaved?.Invoke(this, EventArgs.Empty);
        }
        public DescriptionSettings DescriptionSetting
        {
            get { return _descriptionSetting; }
        }
        public DateTime LastFileSaveTime
        {
            get { return _lastFileSaveTime; }
            set { _lastFileSaveTime = value; }
        }
        
        public UndoRedoManager UndoRedoManager { get; protected set; }
        /// <summary>
        /// Virtual so subclasses can route undo/redo to another manager; the base returns the
        /// project's own.
        /// </summary>
        public virtual UndoRedoManager CurrentUndoRedoManager { get { return UndoRedoManager;} } 
        /// <summary>
        /// Holds the ID of the undo action that was on top of the stack at the last save, or ""
        /// when the stack was empty; set by notifyAfterSave.
        /// </summary>
        public string CleanActionID { get; set; }

        /// <summary>
        /// Retrieves the appropriate UndoableAction to place on the undo/redo stack by name and parameters.
        /// </summary>
        /// <param name="actionName">String representation of the desired action</param>
        /// <param name="ps">An array of parameters to pass along to the Undoable Action</param>
        /// <returns>Undoable Action corresponding to the actionName parameter</returns>
        public virtual UndoableAction GetAppropriateAction(string actionName, params Object[] ps)
        {
            // The base knows no actions and returns null for every name; subclasses map names to
            // actions.
            return null;
        }
        /// <summary>
        /// This function is used to add anything that a general undo action does before the meat of its operation to the undo stack.
        /// </summary>
        public virtual void AddPreActions(UndoableAction action)
        {
        }
        /// <summary>
        /// This function is used to perform anything that a general undo action does before the meat of its operation.
        /// </summary>
        public virtual void DoPreActions(UndoableAction action)
        {
        }

        /// <summary>
        /// This function is used to add anything that a general undo action does after the meat of its operation to the undo stack.
        /// </summary>
        public virtual void AddPostActions(UndoableAction action)
        {
        }
        /// <summary>
        /// This function is used to perform anything that a general undo action does after the meat of its operation.
        /// </summary>
        public virtual void DoPostActions(UndoableAction action)
        {
        }

        public virtual List<string> GetApplicableRoles()
        {
            return null;
        }

        public virtual List<string> GetApplicableCuttingPlaneSpecialLayers()
        {
            return null;
        }

        private ObservableCollection<GroupModel> _definedGroups;
        public ObservableCollection<GroupModel> DefinedGroups
        {
            get { return _definedGroups; }
            set
            {
                if (_definedGroups != value)
                {
                    _definedGroups = value;
                    RaisePropertyChanged("DefinedGroups");
                }
            }
        }
        /// <summary>
        /// Creates "Group 1" to "Group 5" with colors from DefaultColors indexes 0 to 4, so that
        /// array needs at least five entries. Assigning through the property raises the
        /// DefinedGroups change.
        /// </summary>
        protected void InitializeDefaultGroups()
        {
            DefinedGroups = new ObservableCollection<GroupModel>();
            for (int i = 0; i < 5; i++)
            {
                DefinedGroups.Add(new GroupModel(string.Format("Group {0}", i + 1), GroupModel.DefaultColors[i]));
            }
        }

        /// <summary>
        /// returns True if the project was not changed, and can proceed to load with that saved CodeSide... 
        /// returns False if the temporary CodeSide may not be saved on unload
        /// </summary>
        public virtual bool CheckAndWarnCRC(TemporaryPersistence temporaryPersistance) { return true; }

        public virtual void notifyAfterSave()
        {
            IsModified = false;
            // The last element of UndoStack is taken as the most recent action.
            int active_ops_count = UndoRedoManager.UndoStack.Count;
            if (active_ops_count == 0)
                CleanActionID = "";
            else
                CleanActionID = UndoRedoManager.UndoStack[active_ops_count - 1].ID;
        }
        /// <summary>
        /// allow to return an error message if there are problems with saving...
        /// the control flow will suggest retrying the save, canceling, or saving to a different file
        /// if (success_flag is false) { do_something(error_message); }
        /// otherwise: continue
        /// </summary>
        public virtual (bool success_flag, string error_message) SavePostProcess(string oldLocation, string newLocation) { return (true, string.Empty); }
        public virtual void notifyAfterLoad(out string log)
        {
            log = "";
            // A freshly loaded project is marked unmodified; the base writes nothing to the log.
            IsModified = false;
        }

        /// <summary>
        /// Starts idle; IDLE_OPERATION is a const, so using it in this initializer is valid despite
        /// the declaration order.
        /// </summary>
        string _activeOperation = IDLE_OPERATION;
        public const string IDLE_OPERATION = "Idle";

        /// <summary>
        /// Keys of UndoableAction.Affects: whether an action changes the mesh, the computed results
        /// or the material zones.
        /// </summary>
        public const string AFFECTS_MESH = "Mesh";
        public const string AFFECTS_RESULTS = "Results";
        public const string AFFECTS_ZONES = "Zones";

        /// <summary>
        /// This should only be called from ProjectOperationController.DoOperation.
        /// </summary>
        public string ActiveOperation
        {
            get { return _activeOperation; }
            set
            {
                string newValue = value;
                // Null or empty input is normalised to "Idle", so an assignment can never store
                // "".
                if (newValue == null || newValue == "") newValue = IDLE_OPERATION;
                if (_activeOperation != newValue)
                {
                    var oldValue = _activeOperation;
                    _activeOperation = newValue;
                    RaisePropertyChanged("ActiveOperation", oldValue, newValue);
                }
            }
        }
        public bool IsIdleOperation
        {
            get
            {
                // Accepts "" as well as "Idle", so both count as idle.
                return _activeOperation == IDLE_OPERATION || _activeOperation == "";
            }
        }
        public string PreviousOperation { get; set; }

        public double file_saved_version;

        public Units Units { get; private set; }

        protected Dictionary<string, string> windowLastItemSelectedLookup = new Dictionary<string, string>();
        /// <summary>
        /// Blank window or group names are ignored; a later call for the same window overwrites the
        /// earlier group.
        /// </summary>
        public void SetWindowLastItemSelected( string window_name, string item_group_name)
        {
           if (String.IsNullOrWhiteSpace(window_name)) return; // empty strings disallowed
           if (String.IsNullOrWhiteSpace(item_group_name)) return; // empty string disallowed
           windowLastItemSelectedLookup[window_name] = item_group_name;//overwrite it
        }
        public string GetWindowLastItemSelected(string window_name)
        {
            // An unknown or blank window name yields an empty string, never null.
            if (String.IsNullOrWhiteSpace(window_name)) return string.Empty; // empty strings disallowed
            if (windowLastItemSelectedLookup.ContainsKey(window_name)) 
                return windowLastItemSelectedLookup[window_name];
            else
                return string.Empty;
        }

        public ILongActionHandler LongActionHandler { get; private set; }

        protected Dictionary<string, string> formatStringLookup = new Dictionary<string, string>();
        /// <summary>
        ///  example: a decimal place of 3 would output between 0 to ###.### #s
        /// </summary>
        public void SetFormatString(string type, int num_decimal_places)
        {
            // Builds a composite format string with one optional digit per decimal place. Example:
            // 3 gives "{0:0.###}", which prints 2.5 as "2.5" and 2.12345 as "2.123". With 0 places
            // the result is "{0:0.}", which shows a whole number.
            string output = "{0:0.";
            for (int i = 0; i < num_decimal_places; i++)
            {
                output += "#";
            }
            output += "}";
            SetFormatString(type, output);
        }

        public void SetFormatString(string type, string value)
        {
            // Inserts a new type or overwrites the existing string for it.
            if (formatStringLookup.ContainsKey(type))
                formatStringLookup[type] = value;
            else
                formatStringLookup.Add(type, value);
        }
        public string GetFormatString(string type)
        {
            // Unknown types fall back to "{0}", the value's default string form.
            if (formatStringLookup.ContainsKey(type))
                return formatStringLookup[type];
            else
                return "{0}";
        }
        public virtual void update_affects_flags_for_action( UndoableAction action )
        {
        }

        Dictionary<string, Hashtable> _dialogStates;

        /// <summary>
        /// key: string id of dialog searatelly generated, 
        /// value: generic hashtable, fields specific to dialog
        /// </summary>
        public Dictionary<string, Hashtable> DialogStates
        {
            // Created lazily on first read, so the property never returns null.
            get { if (_dialogStates == null) { _dialogStates = new Dictionary<string, Hashtable>(); } return _dialogStates; }
        }
    }

    /// <summary>
    /// Descriptive header fields for a project, with display names for a property grid and
    /// conversion to and from XML elements.
    /// </summary>
    [Serializable()]
    public class DescriptionSettings : IXMLConvertible
    {
        [System.ComponentModel.Category("")]
        [System.ComponentModel.DisplayName("Project Title")]
        public string project_title { get; set; }

        [System.ComponentModel.Category("")]
        [System.ComponentModel.DisplayName("Analysis")]
        public string analysis { get; set; }

        [System.ComponentModel.Category("")]
        [System.ComponentModel.DisplayName("Author")]
        public string author { get; set; }

        [System.ComponentModel.Category("")]
        [System.ComponentModel.DisplayName("Company")]
        public string company { get; set; }

        [System.ComponentModel.Category("")]
        [System.ComponentModel.DisplayName("Date Created")]
        public string date_created { get; set; }

        [System.ComponentModel.Category("")]
        [System.ComponentModel.DisplayName("Comment 1")]
        public string comment1 { get; set; }

        [System.ComponentModel.Category("")]
        [System.ComponentModel.DisplayName("Comment 2")]
        public string comment2 { get; set; }

        [System.ComponentModel.Category("")]
        [System.ComponentModel.DisplayName("Comment 3")]
        public string comment3 { get; set; }

        [System.ComponentModel.Category("")]
        [System.ComponentModel.DisplayName("Comment 4")]
        public string comment4 { get; set; }

        [System.ComponentModel.Category("")]
        [System.ComponentModel.DisplayName("Comment 5")]
        public string comment5 { get; set; }

        /// <summary>
        /// Reads Length on all five comments, so it expects none of them to be null, as the string
        /// constructor and toXML leave them.
        /// </summary>
        public bool anyComments()
        {
            return (comment1.Length > 0 || comment2.Length > 0 || comment3.Length > 0 || comment4.Length > 0 || comment5.Length > 0);
        }
        public string[] GetComments()
        {
            return new string[] { this.comment1, this.comment2, this.comment3, this.comment4, this.comment5 };
        }
        public DescriptionSettings(string project_def_name)
        {
            this.project_title = project_def_name;
            // A null or empty name is replaced by "project title".
            if (this.project_title == null || this.project_title == "")
            {
                this.project_title = "project title";
            }
            this.analysis = "";
            this.author = "";
            this.company = "";
            // The creation stamp is formatted with the current culture when the object is built.
            this.date_created = "Created on " + DateTime.Now.ToString();
            this.comment1 = "";
            this.comment2 = "";
            this.comment3 = "";
            this.comment4 = "";
            this.comment5 = "";
        }
        public DescriptionSettings(Project proj)
        {
            this.project_title = proj.Title;
            this.date_created = "Created on " + DateTime.Now.ToString();
            // copyFrom overwrites every field, including title and date, with the project's
            // current settings.
            copyFrom(proj.DescriptionSetting);
        }
        public DescriptionSettings(DescriptionSettings other)
        {
            // Field-by-field copy; the strings are shared, which is harmless because strings are
            // immutable.
            copyFrom(other);
        }

        public virtual void copyFrom(DescriptionSettings other)
        {
            this.project_title = other.project_title;
            this.analysis = other.analysis;
            this.author = other.author;
            this.company = other.company;
            this.date_created = other.date_created;
            this.comment1 = other.comment1;
            this.comment2 = other.comment2;
            this.comment3 = other.comment3;
            this.comment4 = other.comment4;
            this.comment5 = other.comment5;
        }
        public void fromXML(XObjectElement  xSettings, XDocumentWithMetadata xDoc)
        {
            // Reads back the same ten keys that toXML writes.
            project_title = xSettings.Item("project_title", this.project_title);
            author = xSettings.Item("author", this.author);
            company = xSettings.Item("company", this.company);
            analysis = xSettings.Item("analysis", this.analysis);
            date_created = xSettings.Item("date_created", this.date_created);
            comment1 = xSettings.Item("comment1", this.comment1);
            comment2 = xSettings.Item("comment2", this.comment2);
            comment3 = xSettings.Item("comment3", this.comment3);
            comment4 = xSettings.Item("comment4", this.comment4);
            comment5 = xSettings.Item("comment5", this.comment5);
        }
        public XObjectElement toXML(XObjectElement  xSettings, XDocumentWithMetadata xDoc)
        {
            // Nulls are replaced with "" on this object itself before writing, so after toXML no
            // field is null.
            if (this.project_title == null) { this.project_title = ""; }
            if (this.author == null){ this.author = ""; }
            if (this.company == null){ this.company = ""; }
            if (this.analysis == null){ this.analysis = ""; }
            if (this.date_created == null){ this.date_created = ""; }
            if (this.comment1 == null){ this.comment1 = ""; }
            if (this.comment2 == null){ this.comment2 = ""; }
            if (this.comment3 == null){ this.comment3 = ""; }
            if (this.comment4 == null){ this.comment4 = ""; }
            if (this.comment5 == null){ this.comment5 = ""; }
            xSettings.Item("project_title", this.project_title);
            xSettings.Item("author", this.author);
            xSettings.Item("company", this.company);
            xSettings.Item("analysis", this.analysis);
            xSettings.Item("date_created", this.date_created); 
            xSettings.Item("comment1", this.comment1);
            xSettings.Item("comment2", this.comment2);
            xSettings.Item("comment3", this.comment3);
            xSettings.Item("comment4", this.comment4);
            xSettings.Item("comment5", this.comment5);

            // Returns the same element that was passed in, now filled.
            return xSettings;
        }
    }
}
