/*
 * View model for one Stage within a StagedProjectViewContext. It exposes the stage's name with a
 * "[R] " prefix when the stage is the context's reference stage. From construction it listens to
 * both the stage and the context and raises change notices for the displayed name and the
 * reference flag. detach must be called when it is discarded, to remove those listeners.
 */
using LORRAVIA;
using System;
using System.Collections.Generic;

namespace LORRAVIA
{
  public class StageViewModel : PropertyChangedRaiser, IStageableValues, ICloneable
  {
    public StageViewModel(Stage stage, StagedProjectViewContext viewContext)
    {
      this.Stage = stage;
      this.Stage.PropertyChangedExtended += OnStageNameChanged;
      this.ViewContext = viewContext;
      this.ViewContext.PropertyChangedExtended += OnReferenceStageChanged;
    }

    public Stage Stage { get; set; }

    public string NameWithReferenceIndicator
    {
      get
      {
        var value = this.Stage.Name;
        if (this.IsReferenceStage)
        {
          value = "[R] " + value;
        }
        return value;
      }
    }

    public bool IsReferenceStage
    {
      // The stage is compared by reference with the context's ReferenceStage.
      get { return this.ViewContext.ReferenceStage == this.Stage; }
    }

    public StagedProjectViewContext ViewContext { get; private set; }

    public void detach()
    {
      this.Stage.PropertyChangedExtended -= OnStageNameChanged;
      this.ViewContext.PropertyChangedExtended -= OnReferenceStageChanged;
    }

    public void OnStageNameChanged(object sender, PropertyChangedExtendedEventArgs args)
    {
      if (args.Properties.ContainsKey("Name"))
      {
        RaisePropertyChanged("NameWithReferenceIndicator");
      }
    }

    public void OnReferenceStageChanged(object sender, PropertyChangedExtendedEventArgs args)
    {
      if (args.Properties.ContainsKey("OnReferenceStageChanged"))
      {
        var oldReferenceStage = (Stage)args.OldValue;
        var newReferenceStage = (Stage)args.NewValue;

        // Only the view models of the old and the new reference stage refresh, not those of every
        // stage.
        if (((oldReferenceStage == this.Stage) || (newReferenceStage == this.Stage)))
        {
          RaisePropertyChanged(new List<Tuple<string, object, object>>() {
              Tuple.Create<string, object, object>("NameWithReferenceIndicator", null, null),
              Tuple.Create<string, object, object>("IsReferenceStage", null, null)
              });
        }
      }
    }

    public object Clone()
    {
      // Shallow copy: the clone shares the same Stage and ViewContext, and no listeners are
      // registered for it.
      return this.MemberwiseClone();
    }
  }
}
