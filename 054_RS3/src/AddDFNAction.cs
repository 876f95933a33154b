/*
 * Undoable actions that change the project's DFN sets and tool data. DefineDFNAction swaps the
 * whole DFN library for a new list. AddDFNAction preprocesses DFN data and attaches the resulting
 * DFN set nodes to the model graph. ReplaceToolDataAction swaps one tool data item for a new one.
 * Each action records in Affects whether it touches the mesh and the results, and reports the
 * outcome through Log and its bool return. DefineDFNAction and ReplaceToolDataAction catch
 * exceptions and return false.
 */
using devDept.Geometry;

using DFN3DModel;

using LORRAVIA;

using System;
using System.Collections.Generic;
using System.Linq;


using CroppingMesh = LORRAVIA.EdgyMesh;

namespace RS3
{
    /// <summary>
    /// Replaces the project's DFN library as a whole; it is marked as affecting results but not the
    /// mesh.
    /// </summary>
    public class DefineDFNAction : UndoableAction
    {
        RS3Project _proj;
        IList<DFNSetModel> _oldDFN;
        IReadOnlyList<DFNSetModel> _newDFN;

        public DefineDFNAction(RS3Project proj, IReadOnlyList<DFNSetModel> dfns)
            : base("Define DFN")
        {
            _proj = proj;
            _newDFN = dfns;
            // Copied into a new list at construction, so Undo restores the library as it stood
            // when the action was built, not when Do first ran.
            _oldDFN = _proj.DFNLibrary.ToList();

            Log = "";
            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
        }

        public override bool Do()
        {
            try
            {
                bool done = true;

                // &= does not short-circuit, so every remove and add is attempted even after one
                // fails, and the result is true only if all succeeded. Old sets are removed before
                // new ones are added, so a set present in both lists ends up added.
                foreach (DFNSetModel m in _oldDFN)
                    done &= _proj.RemoveToolData(m);


                foreach (DFNSetModel m in _newDFN)
                    done &= _proj.AddToolData(m);

                return done;

            }
            catch (Exception)
            {
            }

            // Any exception is swallowed and reported only as a false return, with Log left empty.
            return false;
        }

        public override bool Undo()
        {
            try
            {
                bool done = true;

                // Do in reverse: the new sets come out first, then the saved library goes back in.
                foreach (DFNSetModel m in _newDFN)
                    done &= _proj.RemoveToolData(m);

                foreach (DFNSetModel m in _oldDFN)
                    done &= _proj.AddToolData(m);

                return done;
            }
            catch (Exception)
            {
            }

            return false;
        }
    }

	public partial class AddDFNAction : UndoableAction ,IAsyncAction
	{
		/// <summary>
		/// Passed to DFN preprocessing and to GUI marshalling; it stays null unless Worker is
		/// assigned before Do.
		/// </summary>
		private RFCBackgroundWorker _bw;
		RS3Project _proj;
		DFNApplicationSettings _dfn_settings;
		IReadOnlyList<DFNData> _dfn_data;
		/// <summary>
		/// Null until the first successful Do; whether it is set decides between the first run and
		/// a redo.
		/// </summary>
		IList<DFNSetNode> _DFNSubTree;

		public AddDFNAction(RS3Project proj, DFNApplicationSettings dfn_args, IReadOnlyList<DFNData> dfn_data)
			: base("Apply DFN")
		{
			_proj = proj;
			_dfn_settings = dfn_args;
			_dfn_data = dfn_data;

            Log = "";
			Affects.Add("Mesh", true);
			Affects.Add("Results", true);
		}

		public override bool Do()
		{
            Log = "";

			// preprocess and create proto-node
			if (_DFNSubTree == null)
			{
				// First run: preprocessing may return null or an empty list, for example when
				// cancelled, and both count as failure.
				IReadOnlyList<DFNData> dfn_applied = DFNUtil.PreProcessDFN(_proj, _dfn_settings, _dfn_data, _bw);

				if (dfn_applied == null || !dfn_applied.Any())
				{
					Log = "Can not apply DFN or operation canceled.";
					return false;
				}

				// Graph nodes are built on the GUI thread when possible. Success on this first run
				// depends only on a subtree being produced.
				RFCBackgroundWorker.RunOnGUIIfPossible(new Action(() => { _DFNSubTree = _proj.RS3ModelGraph.addDFN(_dfn_settings, dfn_applied); }), _bw);
				return _DFNSubTree != null;
			}
			else
			{
				// the first time around the nodes are created but don't get added since the background thread is still running.
				bool success = _proj.RS3ModelGraph.addExistingNodes(_DFNSubTree.Cast<CAD3DNode>());

				// hide the geometry for this DFN because it can be confusing. The background mesher will hide the generated DFNMesh and just show the FEM
				foreach (var subDFNodes in _DFNSubTree)
					subDFNodes.IsVisibleOverride = false;

				if (!success)
				{
					Log = "Unable to add dfn";
				}
				return success;
			}
        }


        /// <summary>
        /// Removes each stored subtree node from the graph and attempts all of them even if one
        /// fails. It relies on a prior successful Do, because _DFNSubTree is only set there.
        /// </summary>
        public override bool Undo()
        {
            Log = "";
            // remove prototype nodes
            bool done = true;
            foreach (DFNSetNode m in _DFNSubTree)
            {
                done &= _proj.RS3ModelGraph.removeSubTreeFromGraph(m, null);
            }
            if (!done)
            {
                Log = "Failed to remove DFN";
            }
            return done;
        }

       public RFCBackgroundWorker Worker
       {
           get
           {
               return _bw;
           }

           set
           {
               _bw = value;
           }
       }
    }


    /// <summary>
    /// Swaps one tool data item in the project and can put the previous one back on Undo.
    /// </summary>
    public class ReplaceToolDataAction : UndoableAction
    {
        RS3Project _proj;
        Tooler.ToolData _tooldata;
        Tooler.ToolData _oldtooldata = null;

        /// <summary>
        /// Marks the mesh as affected by default.
        /// </summary>
        public ReplaceToolDataAction(RS3Project proj, Tooler.ToolData tooldata)
            : this(proj, tooldata, true)
        {
        }

        public ReplaceToolDataAction(RS3Project proj, Tooler.ToolData tooldata, bool affects_mesh)
            : base("Replace ToolData")
        {
            _proj = proj;
            _tooldata = tooldata;
            Affects.Add("Mesh", affects_mesh);
            Affects.Add("Results", true);
        }

        /// <summary>
        /// Lets the caller supply the previous item directly, and Do then keeps it instead of
        /// looking it up.
        /// </summary>
        public ReplaceToolDataAction(RS3Project proj, Tooler.ToolData newtooldata, Tooler.ToolData oldtooldata, bool affects_mesh) : this(proj, newtooldata, affects_mesh)
        {
            _oldtooldata = oldtooldata;
        }

        public override bool Do()
        {
            try
            {
                // get old tooldata to restore for undo
                DFN3DModel.DFNSetModel w;
                // On the first Do without a supplied old item, the previous version is looked up
                // by ID among the project's DFN sets only. If none is found, _oldtooldata stays
                // null and Undo returns false.
                if (_oldtooldata == null && _proj.GetDFN(_tooldata.ID, out w) && w != null)
                {
                    _oldtooldata = w;
                }
                if (!_proj.ReplaceToolData(_tooldata))
                {
                    Log = "Unexpected error updating " + _tooldata.Name;
                    return false;
                }
                else
                {
                    Log = "";
                    return true;
                }

            }
            catch(Exception e)
            {
                // Log gets the exception message plus the runtime type name of the tool data.
                Log = e.Message + System.Environment.NewLine +
                      "Failed to replace property on geometry: " + _tooldata.GetType().ToString();
                return false;
            }
        }

        public override bool Undo()
        {
            try
            {

                // Having nothing saved to restore counts as a failed undo.
                if (_oldtooldata == null)
                    return false;
                if (!_proj.ReplaceToolData(_oldtooldata))
                {
                    Log = "Unexpected error replacing " + _tooldata.Name;
                    return false;
                }
                else
                {
                    Log = "";
                    return true;
                }
            }
            catch(Exception e)
            {
                Log = e.Message + System.Environment.NewLine +
                      "Failed to undo replace property on geometry: " + _tooldata.GetType().ToString();
                return false;
            }
        }
    }
}
