/*
 * Moves the bound view context's CurrentStageIndex one stage back, one forward, to the first stage
 * or to the last, as chosen by Type. A reference stage, when set, acts as a lower bound:
 * DECREASE_ONE never lands on or before its index, and FIRST goes to the stage right after it.
 * Indexes are read from StagedProject.getIndex and NumStages at the moment of the click, so each
 * click works on the project's current state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using LORRAVIA;

namespace LORRAVIA
{
    public class ChangeActiveStageButton : SimpleButton
    {
        public StagedProjectViewContext ActiveProjectViewContext
        {
            get { return GetValue(ActiveProjectViewContextProperty) as StagedProjectViewContext; }
            set { SetValue(ActiveProjectViewContextProperty, value); }
        }
        static public readonly DependencyProperty ActiveProjectViewContextProperty = DependencyProperty.Register("ActiveProjectViewContext", typeof(StagedProjectViewContext), typeof(ChangeActiveStageButton));
        /// <summary>
        /// Type is a plain CLR property rather than a dependency property, so it cannot be the
        /// target of a binding.
        /// </summary>
        public ChangeActiveStageButtonTypes Type { get; set; }

        public enum ChangeActiveStageButtonTypes
        {
            INCREASE_ONE,
            DECREASE_ONE,
            FIRST,
            LAST
        }
        public ChangeActiveStageButton()
        {
        }

        protected override void OnClick()
        {
            base.OnClick();
            // ActiveProjectViewContext is used without a null check, so it must be bound before
            // the button can be clicked.
            var stagedProject = ActiveProjectViewContext.StagedProject;
            var currStageIndex = ActiveProjectViewContext.CurrentStageIndex;
            // A value of -1 stands for no reference stage, which reduces the DECREASE_ONE bound to
            // currStageIndex - 1 > -1, that is, index 0.
            var refStageIndex = -1;
            if (ActiveProjectViewContext.ReferenceStage != null)
            {
                refStageIndex = stagedProject.getIndex(ActiveProjectViewContext.ReferenceStage);
            }
            switch (Type)
            {
                case ChangeActiveStageButtonTypes.DECREASE_ONE:
                    // Example: with the reference stage at index 2 and the current stage at 3, 3 -
                    // 1 = 2 is not greater than 2, so the index stays at 3.
                    if (currStageIndex > 0 && currStageIndex - 1 > refStageIndex)
                        ActiveProjectViewContext.CurrentStageIndex = currStageIndex - 1;
                    break;
                case ChangeActiveStageButtonTypes.INCREASE_ONE:
                    // This stops at the last stage: with NumStages 5 and the current index 4, 5 <
                    // 5 fails and nothing changes.
                    if (currStageIndex + 1 < stagedProject.NumStages)
                        ActiveProjectViewContext.CurrentStageIndex = currStageIndex + 1;
                    break;
                case ChangeActiveStageButtonTypes.FIRST:
                    if (refStageIndex != -1)
                        ActiveProjectViewContext.CurrentStageIndex = refStageIndex + 1;
                    else ActiveProjectViewContext.CurrentStageIndex = 0;
                    break;
                case ChangeActiveStageButtonTypes.LAST:
                    // LAST does not consult the reference stage; only the stage count decides the
                    // target.
                    ActiveProjectViewContext.CurrentStageIndex = stagedProject.NumStages - 1;
                    break;
            }
        }
    }
}
