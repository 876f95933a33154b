/*
 * Lets the user map Up, Forward and Right each to one of six signed axes, with Z, Y and X as the
 * defaults. OK and Preview are enabled only while the three choices cover X, Y and Z in some sign.
 * Preview raises DataChanged with a copy of the entity list, then disables itself until the next
 * combo-box change. ToIndex and ToSign turn a choice into a component index and a sign.
 */
using LORRAVIA.UserInterface;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Point = System.Windows.Point;

namespace LORRAVIA
{
  /// <summary>
  /// Interaction logic for AxisConverter.xaml
  /// </summary>
  public partial class AxisConverter : ModelessWindow
  {
    /// <summary>
    /// With a null or empty entity list, the Preview button is collapsed.
    /// </summary>
    private IList<Entity> _entities;
    private ObservableCollection<string> _axisOptions;
    /// <summary>
    /// Subscribers receive a TransformationEventArgs holding the entities when Preview is pressed.
    /// </summary>
    public PropertyChangedExtendedEventHandler DataChanged;
    public AxisConverter(Window parent, IList<Entity> ents) : base(parent, false)
    {
      DataContext = this;
      _entities = ents;
      _axisOptions = new ObservableCollection<String>();
      _axisOptions.Add("X");
      _axisOptions.Add("-X");
      _axisOptions.Add("Y");
      _axisOptions.Add("-Y");
      _axisOptions.Add("Z");
      _axisOptions.Add("-Z");
      // The default mapping keeps the axes as they are: Up Z, Forward Y, Right X.
      this.UpAxis = "Z";
      this.ForwardAxis = "Y";
      this.RightAxis = "X";
      InitializeComponent();
      if (ents == null || !ents.Any())
      {
        previewButton.Visibility = Visibility.Collapsed;
      }
    }

    public ObservableCollection<String> AxisOptions
    {
      get
      {
        return _axisOptions;
      }
    }

    public String UpAxis { get; set; }
    public String ForwardAxis { get; set; }
    public String RightAxis { get; set; }

    /// <summary>
    /// Sends a new list holding the same entities, so subscribers never hold _entities itself. The
    /// preview stays disabled until a selection change turns it back on.
    /// </summary>
    public void previewButtonHandler(Object sender, RoutedEventArgs args)
    {
      List<Entity> dataEnts = new List<Entity>();
      if (this._entities != null && this._entities.Any())
      {
        dataEnts.Capacity = dataEnts.Count;
        foreach (Entity ent in this._entities)
        {
          dataEnts.Add(ent);
        }
      }
      TransformationEventArgs eventData = new TransformationEventArgs(dataEnts);
      this.DataChanged?.Invoke(this, eventData);
      this.previewButton.IsEnabled = false;

    }


    /// <summary>
    /// Ignores the sign: "-Y" and "Y" both give 1, and any other string gives int.MinValue.
    /// </summary>
    public int ToIndex(string axis)
    {
      if (axis.Equals("X") || axis.Equals("-X"))
      {
        return 0;
      }
      if (axis.Equals("Y") || axis.Equals("-Y"))
      {
        return 1;
      }
      if (axis.Equals("Z") || axis.Equals("-Z"))
      {
        return 2;
      }
      return int.MinValue;
    }
    /// <summary>
    /// Any string containing a minus gives -1, so "-Z" gives -1 and "X" gives 1.
    /// </summary>
    public int ToSign(string axis)
    {
      if (!axis.Contains("-"))
      {
        return 1;
      }
      return -1;
    }

    /// <summary>
    /// Valid when each letter appears among the three choices in some sign. Z, -Y, X passes, while
    /// X, -X, Y fails because Z is missing.
    /// </summary>
    private bool isAxisConversionValid()
    {
      var userSet = new HashSet<string>(StringComparer.Ordinal) { this.UpAxis, this.ForwardAxis, this.RightAxis };
      if (userSet.Contains("-X") || userSet.Contains("X"))
      {
        if (userSet.Contains("-Y") || userSet.Contains("Y"))
        {
          if (userSet.Contains("-Z") || userSet.Contains("Z"))
          {
            return true;
          }
        }
      }
      return false;
    }


    private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Selection changes can fire while InitializeComponent is still running, before the named
      // buttons are assigned.
      if (this.previewButton == null || this.okayButton == null)
      {
        return;
      }
      if (isAxisConversionValid())
      {
        this.previewButton.IsEnabled = true;
        this.okayButton.IsEnabled = true;
      }
      else
      {
        this.previewButton.IsEnabled = false;
        this.okayButton.IsEnabled = false;
      }
    }
  }
}
