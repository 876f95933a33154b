using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using LORRAVIA;

namespace Rocfall3
{
    /// <summary>
    /// Class to manage a UI command to change one or more material properties 
    /// with command pattern Undo/Redo feature
    /// </summary>
    public class DefineMultiplePropertiesAction : UndoableAction
    {
        /// <summary>
        /// Kept as the reference for both Do and Undo, so the same project must be passed to every
        /// call on this action.
        /// </summary>
        private readonly Rocfall3Project _proj;
        private readonly System.Collections.ObjectModel.ObservableCollection<PropertyData> _newProps;
        private List<PropertyData> _oldProps;
        /// <summary>
        /// This lookup is never read or written by the methods shown here.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, bool> propLookupDict = new System.Collections.Generic.Dictionary<string, bool>();
        private readonly List<Type> _propTypes;

        /// <summary>
        /// Class Constructor
        /// </summary>
        /// <param name="proj">Project associated with command</param>
        /// <param name="newProps">List of new material properties to use in place of values in provided project</param>
        /// <param name="propTypes">List of the new prop types</param>
        public DefineMultiplePropertiesAction(Rocfall3Project proj, List<PropertyData> newProps, string propName, List<Type> propTypes)
          : base("Define Properties")
        {
            Name = "Define " + propName;
            _proj = proj;
            // Copied into a new collection, so later edits to the caller's list do not change what
            // Do applies on redo.
            _newProps = new System.Collections.ObjectModel.ObservableCollection<PropertyData>(newProps);
            _oldProps = null;
            _propTypes = propTypes;
            Affects.Add("Results", true);
        }


        /// <summary>
        /// Executes the first time the command is run.  Makes a backup of old material properties.
        /// </summary>
        /// <returns> true if the command did anything </returns>
        public override bool Do()
        {
            // The backup is taken only on the first Do. A redo after Undo reapplies _newProps and
            // leaves the first snapshot in place, so Undo keeps restoring the state from before
            // the first run.
            if(_oldProps == null) // Only need to do this the first time this command executes
            {
                _oldProps = new List<PropertyData>(_proj.PropertyLibrary.Count);
                // Only exact runtime types in _propTypes are backed up. A subclass of a listed
                // type is neither saved nor removed later.
                foreach(Type propType in _propTypes)
                {
                    // Backup up everything
                    foreach(PropertyData backup_prop in _proj.PropertyLibrary.Where(m => m.GetType() == propType))
                    {
                        // Cloned so that later updates to the live library objects cannot change
                        // the snapshot.
                        _oldProps.Add((PropertyData)backup_prop.Clone());
                    }
                }
            }

            // Applies the new set: each entry is updated by ID, and library entries of the listed
            // types that are missing from the set are removed.
            return updateProjectPropertiesWith(_newProps);

        }

        /// <summary>
        /// Executes when the command is undone.  Returns material properties to the original ones.
        /// </summary>
        /// <returns> true if the command did anything </returns>
        public override bool Undo()
        {
            // _oldProps is set only inside Do, so Undo must not run before Do.
            return updateProjectPropertiesWith(_oldProps);
        }


        /// <summary>
        /// Updates the project with the given material properties
        /// </summary>
        /// <param name="Props"> Backup material properties</param>
        /// <returns>True if success</returns>
        private bool updateProjectPropertiesWith(IEnumerable<PropertyData> Props)
        {
            // First update everything to the proper values
            foreach(PropertyData prop in Props)
            {
                // Updates run before removals, so an entry whose ID appears in Props is kept even
                // if it was not in the library before.
                _proj.UpdatePropertyData(prop);
            }

            // Then clear any remaining old materials
            var propsToRemove = new List<PropertyData>();
            // Removals are collected first and applied after the loop, because removing while
            // enumerating PropertyLibrary would invalidate the enumerator.
            foreach(PropertyData testProp in _proj.PropertyLibrary)
            {
                foreach(Type propType in _propTypes)
                {
                    if( testProp.GetType() == propType &&
                      testProp != null)
                    {
                        var M = testProp;
                        // Matching is by ID only. An empty Props marks every library entry of the
                        // listed types for removal.
                        if(!Props.Any(m => (m.ID == testProp.ID)))
                        {
                            propsToRemove.Add(M);
                        } // else obviously no need to delete
                    }

                }
            }

            foreach(var p in propsToRemove)
            {
                var mtrl = p as MaterialData;
                // Derived materials are skipped, so they stay in the library even when they are
                // absent from Props.
                if(mtrl == null || !mtrl.isDerivedMaterial)
                    _proj.RemovePropertyData(p); // don't delete materials that were not defined by the user
            }

            // After the update, the view order follows the sequence of Props.
            _proj.UpdatePropertyDataViewOrder(Props);
            return true;
        }
    }

    /// <summary>
    /// Class to manage a UI command to change one or more user defined barrier properties 
    /// with command pattern Undo/Redo feature
    /// </summary>
    public class DefineBarrierUserDefinedPropertiesAction : UndoableAction
    {
        private readonly Rocfall3Project _proj;
        private readonly List<PropertyData> _newProps;
        private List<PropertyData> _oldProps;

        /// <summary>
        /// Class Constructor
        /// </summary>
        /// <param name="proj">Project associated with command</param>
        /// <param name="newProps">List of new user defined barrier properties to use in place of values in provided project</param>
        public DefineBarrierUserDefinedPropertiesAction(Rocfall3Project proj, IEnumerable<PropertyData> newProps) : base("Define User-Defined Barrier Properties")
        {
            _proj = proj;
            // Copied so that later changes to the caller's sequence do not alter what a redo
            // applies.
            _newProps = new List<PropertyData>(newProps);
            _oldProps = null;
            Affects.Add("Results", true);
        }


        /// <summary>
        /// Executes the first time the command is run.  Makes a backup of old user defined barrier properties.
        /// </summary>
        /// <returns> true if the command did anything </returns>
        public override bool Do()
        {
            // The snapshot is taken only on the first Do. A redo keeps the original backup so Undo
            // restores the pre-command state.
            if(_oldProps == null) // Only need to do this the first time this command executes
            {
                // Only user-defined barrier entries are backed up. Built-in barrier entries are
                // never touched by this action.
                var backup_props = _proj.PropertyLibrary.Where(m =>
                {
                    var b = m as BarrierLibraryPropData;
                    return b != null && b.IsUserDefined;
                });
                // Count() enumerates the deferred query once to size the list, and the loop below
                // enumerates it again.
                _oldProps = new List<PropertyData>(backup_props.Count());
                // Backup up all the properties
                foreach(PropertyData backup_prop in backup_props)
                {
                    _oldProps.Add((PropertyData)backup_prop.Clone());
                }
            }

            // Applies the new set: entries are updated by ID, and user-defined barrier entries
            // whose IDs are missing from _newProps are removed.
            return updateProjectPropertiesWith(_newProps);

        }

        /// <summary>
        /// Executes when the command is undone.  Returns material properties to the original ones.
        /// </summary>
        /// <returns> true if the command did anything </returns>
        public override bool Undo()
        {
            return updateProjectPropertiesWith(_oldProps);
        }


        /// <summary>
        /// Updates the project with the given material properties
        /// </summary>
        /// <param name="Props"> Backup material properties</param>
        /// <returns>True if success</returns>
        private bool updateProjectPropertiesWith(IEnumerable<PropertyData> Props)
        {
            // First update everything to the proper values
            foreach(PropertyData prop in Props)
            {
                // Updates run before the removal pass, so entries in Props are never removed by
                // it.
                _proj.UpdatePropertyData(prop);
            }

            // Then clear any remaining old materials
            var propsToRemove = new List<PropertyData>();
            foreach(PropertyData testProp in _proj.PropertyLibrary)
            {
                var propLibraryBarrierProp = testProp as BarrierLibraryPropData;
                if(propLibraryBarrierProp != null && propLibraryBarrierProp.IsUserDefined)
                {
                    // Matching is by ID. An empty Props removes every user-defined barrier entry.
                    if(!Props.Any(m => (m.ID == testProp.ID)))
                    {
                        propsToRemove.Add(propLibraryBarrierProp);
                    } // else obviously no need to delete
                }
            }

            // Applied after the scan so the library is not modified while it is being enumerated.
            foreach(var p in propsToRemove)
            {
                _proj.RemovePropertyData(p);
            }

            _proj.UpdatePropertyDataViewOrder(Props);
            return true;
        }
    }

    /// <summary>
    /// Class to manage a UI command to change one or more material properties 
    /// with command pattern Undo/Redo feature
    /// </summary>
    public class DefinePropertiesAction : UndoableAction
    {
        private readonly Rocfall3Project _proj;
        private readonly List<PropertyData> _newProps;
        private List<PropertyData> _oldProps;
        private readonly Type _propType;

        /// <summary>
        /// Class Constructor
        /// </summary>
        /// <param name="proj">Project associated with command</param>
        /// <param name="newProps">List of new material properties to use in place of values in provided project</param>
        public DefinePropertiesAction(Rocfall3Project proj, IEnumerable<PropertyData> newProps, string propName, Type propType)
            : base("Define Properties")
        {
            Name = "Define " + propName;
            _proj = proj;
            // Copied so that a redo applies the same set even if the caller's sequence changes
            // later.
            _newProps = new List<PropertyData>(newProps);
            _oldProps = null;
            _propType = propType;
            Affects.Add("Results", true);
        }


        /// <summary>
        /// Executes the first time the command is run.  Makes a backup of old material properties.
        /// </summary>
        /// <returns> true if the command did anything </returns>
        public override bool Do()
        {
            // The backup is taken on the first Do only, and redo reuses it.
            if(_oldProps == null) // Only need to do this the first time this command executes
            {
                // Exact type match: subclasses of _propType are not backed up, and they are not
                // removed below either.
                var backup_props = _proj.PropertyLibrary.Where(m => m.GetType() == _propType);
                _oldProps = new List<PropertyData>(backup_props.Count());
                // Backup up all the properties
                foreach(PropertyData backup_prop in backup_props)
                {
                    _oldProps.Add((PropertyData)backup_prop.Clone());
                }
            }

            return updateProjectPropertiesWith(_newProps);

        }

        /// <summary>
        /// Executes when the command is undone.  Returns material properties to the original ones.
        /// </summary>
        /// <returns> true if the command did anything </returns>
        public override bool Undo()
        {
            return updateProjectPropertiesWith(_oldProps);
        }


        /// <summary>
        /// Updates the project with the given material properties
        /// </summary>
        /// <param name="Props"> Backup material properties</param>
        /// <returns>True if success</returns>
        private bool updateProjectPropertiesWith(IEnumerable<PropertyData> Props)
        {
            // First update everything to the proper values
            foreach(PropertyData prop in Props)
            {
                _proj.UpdatePropertyData(prop);
            }

            // Then clear any remaining old properties
            var propsToRemove = new List<PropertyData>();
            var anyMaterialsChanged = false;
            // Collected first and removed after the loop, so PropertyLibrary is not changed during
            // enumeration.
            foreach(PropertyData testProp in _proj.PropertyLibrary)
            {
                if(testProp.GetType() == _propType &&
                  testProp != null)
                {
                    var M = testProp;
                    if(!Props.Any(m => (m.ID == testProp.ID)))
                    {
                        propsToRemove.Add(M);
                    } // else obviously no need to delete

                    // Set when any remaining entry of the type is a MaterialData, even if nothing
                    // about it changed. This flags the materials dependency conservatively.
                    if(testProp is MaterialData) anyMaterialsChanged = true;

                }
            }

            foreach(var p in propsToRemove)
            {
                _proj.RemovePropertyData(p);
            }

            _proj.UpdatePropertyDataViewOrder(Props);

            // Don't forget to update materials - this change could affect the legend
            if(anyMaterialsChanged)
            {
                // The flag is only ever set to true here. Once raised, it stays raised for later
                // Do and Undo calls on this action.
                if(Affects.ContainsKey(Rocfall3Project.AFFECTS_MATERIALS))
                    Affects[Rocfall3Project.AFFECTS_MATERIALS] = true;
                else
                    Affects.Add(Rocfall3Project.AFFECTS_MATERIALS, true);
            }


            return true;
        }
    }
}
