using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using LORRAVIA;
using LORRAVIA.StateModel;

namespace RS3
{
    /// <summary>
    /// represents a joint traction element
    /// </summary>
    class JointTraction
    {
        /// <summary>
        /// Holds the pending new values; they are copied in only when the state leaves UPDATE.
        /// </summary>
        public JointTraction Update; //update to value, only jt's that are already written and have same id can be updated and set to write mode again
        protected StagedValueTracker _stageFactorTracker = new StagedValueTracker();

        /// <summary>
        /// constructur of JT instance variable
        /// Initializes a new instance of the <see cref="JointTraction"/> class.
        /// </summary>
        /// <param name="element_id">Element_ids.</param>
        /// <param name="nid_jid_mu">Nid_jids.</param>
        /// <param name="n">N.</param>
        public JointTraction(int element_id, IReadOnlyList<Tuple<int, int, double>> nid_jid_mu, Vector3D n, InterfaceData prop)
        {
            ElementID = element_id;
            NIDJIDMu = nid_jid_mu;
            Normal = n;
            Prop = prop;
        }

        public void Copy(JointTraction jt)
        {
            if (jt == null)
            {
                return;
            }

            ElementID = jt.ElementID;
            // A copy of the list, so this element does not share the update's list.
            NIDJIDMu = jt.NIDJIDMu.ToList();
            Normal = jt.Normal.Clone() as Vector3D;
            Prop = jt.Prop;
        }

        public void ChangeState(ElementState s)
        {
            // The update's values are applied on leaving UPDATE, so changes count only once the
            // element moves on, e.g. to WRITTEN.
            if (State == ElementState.UPDATE && s != ElementState.UPDATE)
            {
                Copy(Update);
            }
            State = s;
        }

        public int ElementID { get; private set; }
        public IReadOnlyList<Tuple<int, int, double>> NIDJIDMu { get; private set; }
        public Vector3D Normal { get; private set; }
        public ElementState State { get; private set; }

        public InterfaceData Prop { get; private set; }

        /// <summary>
        /// If the BoundaryProperty is staged at the given stage, applies the proper stage factor
        /// If zero, returns false and can be used for bolt loads or excavation
        /// </summary>
        /// <param name="s">S.</param>
        public bool TryApplyingStageFactor(LORRAVIA.Stage s)
        {
            if (s == null || Prop?.StageFactors == null)
            {
                return false;
            }

            // Unstaged or empty factors mean full load: factor 1.
            if (!Prop.IsStaged || !Prop.StageFactors.StageValues.Any())
            {
                updateCurrentStageFactor(1.0);
                return true;
            }

            LORRAVIA.InterfaceStageFactors sv;
            // A missing, null or NaN factor at this stage returns false and leaves the tracked
            // factor as it was.
            var result = Prop.StageFactors.TryGetValue(s, out sv) && sv != null && !double.IsNaN(sv.Other_AdditionalPressureFactor);
            if (result)
            {
                updateCurrentStageFactor(sv.Other_AdditionalPressureFactor);
            }

            return result;
        }

        /// <summary>
        /// applies stage factor if its different from the current factor that is applied
        /// its called when the first stage or when switching to WIRED_IN
        /// </summary>
        /// <param name="f">F.</param>
        protected void updateCurrentStageFactor(double f)
        {
            if (State == ElementState.NEW)
            {
                // A new element starts from 0, so its first delta is the whole factor, e.g. factor
                // 0.5 gives delta 0.5.
                _stageFactorTracker?.Initialize(0.0, f);
                return;
            }

            // Later stages give delta new minus current, e.g. 0.5 then 0.8 gives 0.3.
            _stageFactorTracker?.UpdateCurrent(f);
        }

        /// <summary>
        /// Gets the delta in the stage factor, which determines the additional prestress that needs to be applied.
        /// </summary>
        /// <value>The delta stage factor.</value>
        public double DeltaStageFactor
        {
            get
            {
                if (_stageFactorTracker == null)
                {
                    return 0.0;
                }
                return _stageFactorTracker.Delta;
            }
        }

        /// <summary>
        /// Geta the stage factor that was applied at the last transition.  This is the factor that
        /// must be applied as _negative_ prestress in order to remove prior prestress.
        /// </summary>
        /// <value>The applied factor at removal.</value>
        public double AppliedFactorAtRemoval
        {
            get
            {
                if (_stageFactorTracker == null)
                {
                    return 0.0;
                }
                // Negated so writing it undoes the load now applied, e.g. current 0.8 gives -0.8.
                return -1.0 * _stageFactorTracker.Current;
            }
        }
    }

    /// <summary>
    /// class that contains and manages list od JTs of a project
    /// </summary>
    internal class JointTractionTracker
    {
        //lookup using element id
        public readonly Dictionary<int, JointTraction> JointTractions; //store list of JT's
        public JointTractionTracker()
        {
            JointTractions = new Dictionary<int, JointTraction>();
        }
        /// <summary>
        /// Adds the specified joint traction to tracking, if it is new and not yet tracked
        /// </summary>
        /// <param name="jt">Jt.</param>
        public void Add(JointTraction jt)
        {
            // Only NEW elements are added, and an id already tracked is ignored, so the first
            // element with an id is kept.
            if (JointTractions == null ||
                jt == null ||
                (jt.State != ElementState.NEW) ||
                JointTractions.ContainsKey(jt.ElementID)
                )
            {
                return;
            }

            JointTractions.Add(jt.ElementID, jt);

        }
        /// <summary>
        /// Determines whether this updater can update the required element using the specified identifier
        /// Note that only elements that have been written can be updated.  We cannot update elements that haven't been
        /// written (because we cannot Store new infomation about them).
        /// </summary>
        /// <returns><c>true</c> if this instance can update the specified identifier; otherwise, <c>false</c>.</returns>
        /// <param name="id">Identifier.</param>
        public bool CanUpdate(int id)
        {
            JointTraction jt;
            // Only WRITTEN elements can take an update; NEW, UPDATE, REMOVE or INACTIVE ones
            // cannot.
            return JointTractions != null && JointTractions.TryGetValue(id, out jt) && jt.State == ElementState.WRITTEN;
        }

        /// <summary>
        /// Update the specified element by ID and copy the remaining element
        /// properties of the first element (prior to update)
        /// </summary>
        /// <param name="update">Update.</param>
        public void Update(JointTraction update)
        {
            if (update == null || !CanUpdate(update.ElementID))
            {
                return;
            }

            var jt = JointTractions[update.ElementID];
            jt.Update = update;
            // Update must be set before the state change; the values are copied when the state
            // later leaves UPDATE.
            jt.ChangeState(ElementState.UPDATE);
        }
        /// <summary>
        /// Remove the Joint Traction element from the dictionary (and ensure that written elements are removed from compute file)
        /// </summary>
        /// <param name="id">Identifier of element to be removed.</param>
        public void Remove(int id)
        {
            JointTraction jt;
            if (JointTractions == null || !JointTractions.TryGetValue(id, out jt))
            {
                return;
            }

            //if it has been written to the compute file previously, we must add to list of Joints/traction to remove before next timestep
            if (jt.State == ElementState.WRITTEN)
            {
                // Written elements must be removed from the file, so they go to REMOVE; others
                // just become INACTIVE.
                jt.ChangeState(ElementState.REMOVE);
            }
            else
            {
                jt.ChangeState(ElementState.INACTIVE);
            }
        }
        /// <summary>
        /// Get updated JT's that have previously been written for any updates before the next iteration
        /// </summary>
        /// <returns>The joint tractions to write.</returns>
        public List<JointTraction> GetJointTractionsToWrite(LORRAVIA.Stage s)
        {
            if (JointTractions?.Values == null)
            {
                return null;
            }

            // Already written elements are included only when a factor exists for this stage.
            var ret_list = JointTractions.Values.Where(jt => jt.State == ElementState.WRITTEN && jt.TryApplyingStageFactor(s)).ToList();//elements which are already written and needs to be updated

            //those that have been modified, but unwritten, set to WRITTEN and write them.
            foreach (var jt in JointTractions.Values.Where(jt => jt.State == ElementState.UPDATE))
            {
                // Switched to WRITTEN before the factor is applied, so the copied update values
                // are used and the factor is treated as a change, not a fresh start.
                jt.ChangeState(ElementState.WRITTEN);
                jt.TryApplyingStageFactor(s);
                ret_list.Add(jt);
            }

            //those that are new and yet unwritten, set to WRITTEN and write them.
            var new_jts = JointTractions.Values.Where(jt => jt.State == ElementState.NEW).ToArray();
            // Factor applied while still NEW so the tracker starts from 0; state changes only
            // after.
            foreach (var jt in new_jts)
            {
                jt.TryApplyingStageFactor(s);
                jt.ChangeState(ElementState.WRITTEN);
            }
            ret_list.AddRange(new_jts);

            return ret_list;
        }
        /// <summary>
        /// Get the list of joint tractions that are to be removed
        /// </summary>
        /// <returns>The joint tractions to remove.</returns>
        public List<JointTraction> GetJointTractionsToRemove()
        {
            // Each removal is reported once, since REMOVE becomes INACTIVE here.
            return updateState(ElementState.REMOVE, ElementState.INACTIVE);
        }

        public List<JointTraction> GetJointTractionsToRemoveBeforeUpdate()
        {
            // Must run before GetJointTractionsToWrite, which moves these elements out of UPDATE.
            return JointTractions?.Values?.Where(jt => jt.State == ElementState.UPDATE)?.ToList();
        }

        /// <summary>
        /// Updates the state.  This is a utility function for updating the state and
        /// returning a list of items that were previously in a given state.  The
        /// pattern is used over and over again, so it's modularized here
        /// </summary>
        /// <returns>The state.</returns>
        /// <param name="find">Find.</param>
        /// <param name="change">Change.</param>
        protected List<JointTraction> updateState(ElementState find, ElementState change)
        {
            if (JointTractions == null)
            {
                return null;
            }

            // Listed before changing state, so the list holds the elements that were in the
            // searched state.
            var toRemove = (from jt in JointTractions.Values where jt.State == find select jt).ToList();
            toRemove.ForEach(jt => jt.ChangeState(change));
            return toRemove;
        }
    }
}
