/*
 * Provides a button that passes clicks to the bound view context's addStageButtonClick and turns
 * itself on only while the bound project's ActiveOperation is "Idle". Setting StagedProject moves
 * the PropertyChangedExtended subscription from the old value to the new one. This happens only
 * when those values are Project instances; for any other IStagedProject the handler is never
 * attached and IsEnabled keeps its last value.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using LORRAVIA;
using RFCCollections;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    public class AddStageButton : SimpleButton
    {
        public IStagedProject StagedProject
        {
            get { return GetValue(StagedProjectProperty) as IStagedProject; }
            set { SetValue(StagedProjectProperty, value); }
        }

        static public readonly DependencyProperty StagedProjectProperty = DependencyProperty.Register("StagedProject", typeof(IStagedProject), typeof(AddStageButton), new PropertyMetadata(OnStagedProjectChanged));
        static public readonly DependencyProperty ActiveProjectViewContextProperty = DependencyProperty.Register("ActiveProjectViewContext", typeof(StagedProjectViewContext), typeof(AddStageButton));

        static public void OnStagedProjectChanged(DependencyObject dependencyObject,
                                              DependencyPropertyChangedEventArgs e)
        {
            var button = dependencyObject as AddStageButton;
            // Detaching from the replaced project means it can no longer change this button's
            // enabled state after rebinding.
            if (e.OldValue is Project oldValueAsProject)
            {
                oldValueAsProject.PropertyChangedExtended -= button.OnProjectActiveOperationChanged;
            }
            if (e.NewValue is Project newValueAsProject)
            {
                newValueAsProject.PropertyChangedExtended += button.OnProjectActiveOperationChanged;
            }
        }

        public StagedProjectViewContext ActiveProjectViewContext
        {
            get { return GetValue(ActiveProjectViewContextProperty) as StagedProjectViewContext; }
            set { SetValue(ActiveProjectViewContextProperty, value); }
        }


        protected override void OnClick()
        {
            base.OnClick();
            // With no view context bound, a click does nothing beyond the base behaviour.
            ActiveProjectViewContext?.addStageButtonClick();
        }

        public void OnProjectActiveOperationChanged(object sender,
                                                    PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == "ActiveOperation")
            {
                var projectStatus = args.NewValue as string;
                // Any other string, or a non-string value (which becomes null), disables the
                // button.
                IsEnabled = projectStatus == "Idle";
            }
        }
    }
}
