/*
 * Holds per-stage magnitude factors for a load and the stage window it is applied in.
 * LoadStageFactors pairs one stage with a factor that starts at 1. It saves the stage by UID and
 * resolves it through the document's arbitrary data on load. LoadingStageFactorsSetting keeps an
 * install and a removal stage, holds the removal strictly after the install, and manages a
 * collection of factors whose stages StageFactorsValid checks against that window. Stage order
 * comes from the project's lessThan, lessThanOrEqual and getIndex.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using System.ComponentModel;
namespace LORRAVIA
{
    public class LoadStageFactors : StageableValues
    {
        /// <summary>
        /// Chains to the stage constructor with BEFORE_FIRST; the factor is 1.
        /// </summary>
        public LoadStageFactors() : this(LORRAVIA.Stage.BEFORE_FIRST)
        {
            _MagnitudeFactor = 1;
        }

        public LoadStageFactors(Stage s)
        {
            base.Stage = s;
            _MagnitudeFactor = 1;
        }

        public LoadStageFactors(LoadStageFactors other)
        {
            base.Stage = other.Stage;
            this._MagnitudeFactor = other.MagnitudeFactor;
        }

        private double _MagnitudeFactor;

        [DisplayName("Other : Factor")]
        public double MagnitudeFactor
        {
            get { return _MagnitudeFactor; }
            // Raises "MagnitudeFactor" on every assignment, even when the value is unchanged.
            set { _MagnitudeFactor = value; this.RaisePropertyChanged("MagnitudeFactor"); }
        }

        public override XObjectElement toXML(XObjectElement xLoadStageFactor, XDocumentWithMetadata xDoc)
        {
            // Only the stage's UID is saved; fromXML needs the same Stage registered under that
            // UID in the document's ArbitraryData.
            xLoadStageFactor.Item("Stage", base.Stage.UID);
            xLoadStageFactor.Item("MagnitudeFactor", this.MagnitudeFactor);
            return xLoadStageFactor;
        }


        public override void fromXML(XObjectElement xLoadStageFactor, XDocumentWithMetadata xDoc)
        {
            string uid = xLoadStageFactor.Item("Stage", "");
            // An unknown UID falls back to BEFORE_FIRST, and an entry under that UID that is not a
            // Stage gives null through the as cast.
            this._stage = xDoc.ArbitraryData.ContainsKey(uid) ? xDoc.ArbitraryData[uid] as Stage : LORRAVIA.Stage.BEFORE_FIRST;
            this._MagnitudeFactor = xLoadStageFactor.Item("MagnitudeFactor", this._MagnitudeFactor);
        }
    }

    public class LoadingStageFactorsSetting : PropertyChangedRaiser
    {
        #region Constructors
        public LoadingStageFactorsSetting(StagedProject proj, BoundaryApplicationDuration duration)
        {
            this._proj = proj;

            // A null duration becomes a window from the first project stage to AFTER_LAST, and
            // First() throws if the project has no stages; otherwise a new
            // BoundaryApplicationDuration is built from the given one.
            this._duration = duration == null ? new BoundaryApplicationDuration(this._proj.Stages.First(), Stage.AFTER_LAST) : new BoundaryApplicationDuration(duration);
        }

        public LoadingStageFactorsSetting(LoadingStageFactorsSetting other)
        {
            this._proj = other._proj;
            this._duration = other._duration == null ? new BoundaryApplicationDuration(this._proj.Stages.First(), Stage.AFTER_LAST) : new BoundaryApplicationDuration(other._duration);
            // The factor collection is shared, not copied, so both settings see every add and
            // remove made through either.
            this._stageFactors = other._stageFactors;
        }

        #endregion

        #region Load Setting
        private BoundaryApplicationDuration _duration;
        private StagedProject _proj;
        /// <summary>
        /// Null until InitStageFactorsCollection runs or a copy constructor takes one over;
        /// StageFactors and every method built on it need it set.
        /// </summary>
        private ObservableCollection<LoadStageFactors> _stageFactors;

        public BoundaryApplicationDuration Duration
        {
            get { return _duration; }
        }

        public Stage InstallStage
        {
            get { return this._duration.InstallationStage; }
            set 
            {
                if (this._duration.InstallationStage != value && value != null)
                {
                    this._duration.InstallationStage = value;
                    // Keeps removal after install: with stages S1 to S4, install S1 and removal
                    // S3, setting install to S3 finds S3 <= S3 and moves removal to AFTER_LAST
                    // through its setter.
                    if (this._proj.lessThanOrEqual(RemovalStage, value))
                    {
                        RemovalStage = Stage.AFTER_LAST;
                    }
                    RaisePropertyChanged("InstallStage");
                }
            }
        }

        public ObservableCollection<Stage> RemovalStages
        {
            get
            {
                // A new collection is built on every read: each project stage strictly after the
                // install stage, then AFTER_LAST appended by the collection initializer.
                return new ObservableCollection<Stage>(this._proj.Stages
                    .Where((Stage s) => { return this._proj.lessThan(this.InstallStage, s); }))
                { Stage.AFTER_LAST };
            }
        }

        public Stage RemovalStage
        {
            get { return this._duration.RemovalStage; }
            set 
            {
                // Null, an unchanged value, or a stage not strictly after the install stage is
                // ignored and raises no notification.
                if (this._duration.RemovalStage != value && this._proj.lessThan(InstallStage, value) && value != null)
                {
                    this._duration.RemovalStage = value;
                    RaisePropertyChanged("RemovalStage");
                }
            }
        }

        public ObservableCollection<LoadStageFactors> StageFactors
        {
            get { return _stageFactors; }
        }

        public void InitStageFactorsCollection(IEnumerable<KeyValuePair<Stage,LoadStageFactors>> loadStageFactors)
        {
            this._stageFactors = new ObservableCollection<LoadStageFactors>();

            foreach (var kvPair in loadStageFactors)
            {
                // Each entry is copied and then given the pair's key as its stage, so the key wins
                // over the stage stored in the value.
                LoadStageFactors sf = new LoadStageFactors(kvPair.Value);
                sf.Stage = kvPair.Key;
                this._stageFactors.Add(sf);
            }
        }

        public bool StageFactorsValid()
        {
            bool valid = true;

            HashSet<Stage> stagesLoaded = new HashSet<Stage>();
            foreach (LoadStageFactors loadStageFactor in StageFactors)
            {
                // A factor fails if its stage is before install, at or after removal, or already
                // used, and the first failure ends the loop; with install S2 and removal S4, S2
                // and S3 pass, S4 fails, and a second S3 fails. An empty collection is valid.
                if (this._proj.lessThan(loadStageFactor.Stage, InstallStage) ||
                    this._proj.lessThanOrEqual(RemovalStage, loadStageFactor.Stage) ||
                    stagesLoaded.Contains(loadStageFactor.Stage))
                {
                    valid = false;
                    break;
                }
                stagesLoaded.Add(loadStageFactor.Stage);
            }

            return valid;
        }

        public bool CanAddStageFactors()
        {
            // Compares the count with the number of stages in the whole project, not with the
            // stages inside the install and removal window.
            return (this.StageFactors.Count < this._proj.Stages.Count);
        }

        public LoadStageFactors AddStageFactors()
        {
            LoadStageFactors loadStage = new LoadStageFactors(GetSubsequentStage());
            this.StageFactors.Add(loadStage);
            RaisePropertyChanged("StageFactors");
        
            return loadStage;
        }

        private Stage GetSubsequentStage()
        {
            if (!this.StageFactors.Any())
            {
                return this.InstallStage;
            }
            else
            {
                // Steps one stage past the last entry in the collection, not past the highest
                // stage; with stages S0 to S3 and removal AFTER_LAST the limit is 3, so after S3
                // the next is S3 again, which StageFactorsValid rejects as a duplicate.
                Stage lastAssignedLoad = this.StageFactors.Last().Stage;
                int stageRemovalIndexLimit = GetRemovalStageIndexLimit();
                int currentStageIndex = this._proj.getIndex(lastAssignedLoad);
                currentStageIndex = Math.Min(stageRemovalIndexLimit, ++currentStageIndex);
                return this._proj.Stages[currentStageIndex];
            }
        }

        private int GetRemovalStageIndexLimit()
        {
            if (RemovalStage != Stage.AFTER_LAST)
            {
                // Index of the stage just before removal, floored at 0: removal at index 2 gives
                // 1, and removal at index 0 gives 0.
                return Math.Max(this._proj.getIndex(RemovalStage) - 1, 0);
            }
            else
            {
                return this._proj.Stages.Count - 1;
            }
        }

        public bool CanRemoveStageFactors()
        {
            return this.StageFactors.Any();
        }

        public void RemoveStageFactors(IEnumerable<LoadStageFactors> stageFactors)
        {
            if (stageFactors != null)
            {
                // A null argument is ignored; the removal itself is done by
                // CollectionUtil.RemoveRange.
                CollectionUtil.RemoveRange(this.StageFactors, stageFactors);
            }
        }

        public void RemoveStageFactor(LoadStageFactors stageFactor)
        {
            // A null argument removes the last entry through CollectionUtil.RemoveLast; neither
            // path raises "StageFactors", unlike AddStageFactors.
            if (stageFactor == null) CollectionUtil.RemoveLast(this.StageFactors);
            else this.StageFactors.Remove(stageFactor);
        }
        #endregion
    }
}
