/*
 * Renders a viewport as a stack of DrawingVisual layers ordered by priority and sub-priority, with
 * a message overlay visual kept above them. m_layers and m_children move in step: AddLayer inserts
 * at the same index in both, and SortLayers rebuilds m_children from the sorted list before
 * appending the messages visual. Entities get their own layer through _entityToLayer. Draw
 * re-renders the layers that match a change, then the messages, then the container's siblings.
 * Mouse input is converted to world points through Transform and passed to public delegates.
 * Middle-drag pans and the wheel zooms, and both defer redraws through timers while anti-aliasing
 * is off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Controls;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
  public delegate bool EventActionHandler(UIEventHandler event_handler, UIEventAction event_action);
  /// <summary>
  /// This is the signature of the mouse delegates at the end of WpfDrawingLayers; they are invoked
  /// with world coordinates from Transform.to_world_point, not device pixels.
  /// </summary>
  public delegate void CADHostMouseEventHandler(System.Windows.Point clickPoint);
  public delegate void CADHostMouseEventWithContextHandler<TContext>(TContext context, System.Windows.Point clickPoint);

  public interface ICanEnterCoordinatesAsCommand
  {
    bool ShouldDisplayCoordinatesMode();
  }

  public class WpfLayerInfo
  {
    /// <summary>
    /// Draw re-renders a layer when the change includes Redraw, or when the layer's NotifyOnChange
    /// contains every bit of the change. For example, a change of Scroll reaches a layer with
    /// Redraw|Scroll but not a layer with only Redraw.
    /// </summary>
    [Flags]
    public enum ChangeType
    {
      Redraw = 1 << 0,
      Resize = 1 << 1,
      Scroll = 1 << 2,
    }
    /// <summary>
    /// Lower priorities come earlier in the visual collection and so render behind higher ones; -1
    /// is the hit-test layer that the WpfDrawingLayers constructor adds below the background.
    /// </summary>
    public const int INVISIBLE_LAYER = -1;
    public const int BACKGROUND_LAYER = 0;
    public const int GRID_LAYER = 1;
    public const int ANNOTATION_LOWEST = 2;
    public const int ANNOTATION_HIGHEST = 1000;

    public WpfLayerInfo(int priority, int subPriority, Action<DrawingContext, DBTransform> draw, DrawingVisual visual, ChangeType notifyOnChange)
    {
      NotifyOnChange = notifyOnChange;
      Priority = priority;
      SubPriority = subPriority;
      Visual = visual;
      Draw = draw;
    }

    public void SetDrawDelegate(Action<DrawingContext, DBTransform> draw) { Draw = draw; }

    public void SetNewPriority(int newPriority, int newSubPriority)
    {
      Priority = newPriority;
      SubPriority = newSubPriority;
    }

    /// <summary>
    /// Orders by Priority and then SubPriority, both ascending; an argument that is not a layer
    /// goes to int.CompareTo(object) against Priority alone.
    /// </summary>
    public int CompareTo(object obj)
    {
      WpfLayerInfo layer = obj as WpfLayerInfo;
      if (layer != null)
      {
        if (Priority == layer.Priority) return SubPriority.CompareTo(layer.SubPriority);
        return Priority.CompareTo(layer.Priority);
      }
      else
      {
        return Priority.CompareTo(obj);
      }
    }

    public ChangeType NotifyOnChange { get; private set; }
    public int Priority { get; private set; }
    public int SubPriority { get; private set; }  // For sorting within a Priority
    public DrawingVisual Visual { get; private set; }
    public Action<DrawingContext, DBTransform> Draw { get; private set; }
  }

  public class WpfDrawingLayers : FrameworkElement
  {
    private System.Windows.Point _last_mousept;
    private readonly DispatcherTimer _zoomInOutInvalidationTimer;
    private readonly List<WpfLayerInfo> m_layers = new List<WpfLayerInfo>();
    /// <summary>
    /// Holds the layer visuals in the same order as m_layers, with _messagesVisual last so messages
    /// render above every layer; AddLayer, RemoveLayerForEntity, SortLayers and ClearAll all keep
    /// this order.
    /// </summary>
    private readonly VisualCollection m_children;

    // Note: multiple strong references to WpfLayerInfo may exist here
    private Dictionary<RFC2DEntity, WpfLayerInfo> _entityToLayer = new Dictionary<RFC2DEntity, WpfLayerInfo>();
    /// <summary>
    /// The key is a priority, so one setting covers every layer that shares that priority;
    /// priorities without an entry fall back to drawLayerDefault.
    /// </summary>
    private Dictionary<int, bool> _layerCanDraw = new Dictionary<int, bool>(); //I would like to combine this 'can draw' logic into WpfLayerInfo, but due to the way Draw functions get added, this can't necessarily be done
    public bool drawLayerDefault { get; set; } = true;
    public DBTransform Transform { get; set; } = new DBTransform();

    #region Viewport Messages
    private DispatcherTimer _messagesTimer;
    private const double MESSAGE_DURATION = 4; // Measured in seconds.
    private DrawingVisual _messagesVisual;
    private Typeface _messagesTypeface;
    private int _messagesFontSize = 14;
    /// <summary>
    /// Set when messages are cleared so the next RenderMessages empties _messagesVisual once; with
    /// no messages and no flag the visual is left as it is.
    /// </summary>
    private bool bClearViewportMessages;
    private List<ViewportMessage> viewportMessages = new List<ViewportMessage>();
    private const double TEXT_PADDING = 5;
    private const double TEXT_ARROW_OFFSET = 10;
    #endregion Viewport Messages

    /// <summary>
    /// Holds the owning CAD2DViewport; the Loaded handler, the CurrentCursor getter, RenderMessages
    /// and ToggleAntiAliasing dereference it, so it must be set before those run.
    /// </summary>
    public static readonly DependencyProperty ContainerProperty =
        DependencyProperty.Register("Container", typeof(CAD2DViewport),
        typeof(WpfDrawingLayers), null);

    private DispatcherTimer _invalidationTimer;
    private Cursor _currentCursor;

    public CAD2DViewport Container
    {
      get { return (CAD2DViewport)GetValue(ContainerProperty); }
      set { SetValue(ContainerProperty, value); }
    }

    public WpfDrawingLayers()
    {
      // m_children must exist before initViewportMessages and AddLayer, which both add visuals to
      // it.
      m_children = new VisualCollection(this);
      CurrentCursor = Cursors.Arrow;
      initViewportMessages();

      // Wheel zoom restarts this 0.1 s timer on every notch, so anti-aliasing returns and a full
      // redraw happens only 0.1 s after the last notch.
      _zoomInOutInvalidationTimer = new DispatcherTimer();
      _zoomInOutInvalidationTimer.Interval = TimeSpan.FromSeconds(0.1);
      _zoomInOutInvalidationTimer.Tick += ZoomInOutTimerTrigger;

      Loaded += WpfDrawingLayers_Loaded;
      // InvalidateViewport starts this 0.01 s timer and its tick stops it before drawing, so many
      // invalidations inside one interval end in a single Draw.
      _invalidationTimer = new DispatcherTimer();
      _invalidationTimer.Interval = TimeSpan.FromSeconds(0.01);
      _invalidationTimer.Tick += InvalidationTimerTick;

      //invisible layer to always react to mouse events
      AddLayer(WpfLayerInfo.INVISIBLE_LAYER, DrawInvisibleCanvas, WpfLayerInfo.ChangeType.Redraw, null);
    }

    /// <summary>
    /// Runs once: it registers this element with the container under its Name, sets up the
    /// transform and detaches itself. It then adds the priority-0 background layer and renders it
    /// at once instead of waiting for a full Draw.
    /// </summary>
    private void WpfDrawingLayers_Loaded(object e, RoutedEventArgs __)
    {
      Container.SetControl(this, Name);
      Transform.init_setup(this);
      Loaded -= WpfDrawingLayers_Loaded;
      WpfLayerInfo background = AddLayer(
        WpfLayerInfo.BACKGROUND_LAYER,
        DrawCanvas,
        WpfLayerInfo.ChangeType.Redraw
      );
      this.RedrawLayer(background);
    }

    private void WpfDrawingLayers_Unloaded(object e, RoutedEventArgs __)
    {
      if (!IsVisible)
      {
        Container.SetControl(null, Name);
        Unloaded -= WpfDrawingLayers_Unloaded;
      }
    }




    /// <summary>
    /// Stops itself so it fires only once, restores anti-aliasing and redraws every layer after
    /// zooming has paused.
    /// </summary>
    private void ZoomInOutTimerTrigger(object sender, EventArgs e)
    {
      _zoomInOutInvalidationTimer?.Stop();
      ToggleAntiAliasing(true);
      Draw(WpfLayerInfo.ChangeType.Redraw);
    }

    protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
    {
      base.OnDpiChanged(oldDpi, newDpi);
      Transform.SetDPI(newDpi.PixelsPerDip);
    }

    /// <summary>
    /// The new size goes into the transform's view extent before the redraw, so the layers and
    /// RenderMessages use the current size.
    /// </summary>
    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
      base.OnRenderSizeChanged(sizeInfo);
      Transform?.set_view_extent(sizeInfo.NewSize.Width, sizeInfo.NewSize.Height);
      Draw(WpfLayerInfo.ChangeType.Redraw);
    }

    /// <summary>
    /// In WPF a transparent brush, unlike a null one, is hit-testable, so this rectangle lets the
    /// element receive mouse events over its whole area even where nothing else is drawn.
    /// </summary>
    private void DrawInvisibleCanvas(DrawingContext context, DBTransform transform)
    {
      context.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, ActualWidth, ActualHeight));
    }

    private void DrawCanvas(DrawingContext context, DBTransform transform)
    {
      context.DrawRectangle(ThemeControl.CurrentModeColorDictionary["ViewportBackgroundColor"], null, new Rect(0, 0, ActualWidth, ActualHeight));
    }

    /// <summary>
    /// Keyed by priority: for example, SetLayerCanDraw(2, false) blanks every layer at priority 2
    /// on the next Draw or redraw.
    /// </summary>
    public void SetLayerCanDraw(int layer_id, bool draw)
    {
      if (_layerCanDraw.ContainsKey(layer_id))
      {
        _layerCanDraw[layer_id] = draw;
      }
      else
      {
        _layerCanDraw.Add(layer_id, draw);
      }
    }
    public bool GetLayerCanDraw(WpfLayerInfo layer)
    {
      if (_layerCanDraw.ContainsKey(layer.Priority))
        return _layerCanDraw[layer.Priority];
      else
        return drawLayerDefault;
    }

    /// <summary>
    /// Takes the priority from LayerLookup, adds a new layer on top of that priority with
    /// entity.Draw as its delegate, maps the entity to it and draws it at once. Calling this twice
    /// for one entity adds a second layer, and the map keeps only the newer one.
    /// </summary>
    public void AddLayerForEntity(RFC2DEntity entity)
    {
      int layerID = LayerLookup.GetPriority(entity);
      WpfLayerInfo layer = AddLayer(layerID, entity.Draw);
      _entityToLayer[entity] = layer;
      RedrawEntity(entity);
    }

    /// <summary>
    /// Removes the layer from m_layers, the map and m_children together so the lists stay aligned;
    /// an unknown entity is ignored.
    /// </summary>
    public void RemoveLayerForEntity(RFC2DEntity entity)
    {
      WpfLayerInfo layer;
      if (_entityToLayer.TryGetValue(entity, out layer))
      {
        m_layers.Remove(layer);
        _entityToLayer.Remove(entity);
        m_children.Remove(layer.Visual);
      }
    }

    /// <summary>
    /// Sorts in descending order, higher Priority and SubPriority first. Equal keys return 0, and
    /// entities without a layer compare as 0.
    /// </summary>
    public int EntityLayerCompare(RFC2DEntity x, RFC2DEntity y)
    {
      WpfLayerInfo xLayer;
      WpfLayerInfo yLayer;

      // The operands are swapped relative to WpfLayerInfo.CompareTo to give descending order. For
      // example, priorities 5 and 2 give 2.CompareTo(5) = -1, so the priority-5 entity sorts
      // first.
      if (_entityToLayer.TryGetValue(x, out xLayer) && _entityToLayer.TryGetValue(y, out yLayer))
      {
        if (xLayer.Priority == yLayer.Priority)
        {
          return yLayer.SubPriority.CompareTo(xLayer.SubPriority);
        }
        else
        {
          return yLayer.Priority.CompareTo(xLayer.Priority);
        }
      }

      return 0;
    }



    /// <summary>
    /// Moving to ANNOTATION_LOWEST puts the entity at the bottom of that priority: every layer
    /// already there moves up one sub-priority and this one takes 0, so subs 0 and 1 become 1 and
    /// 2. Any other priority puts it on top with the maximum plus one. An unknown entity is
    /// ignored, and the layers are re-sorted because their keys changed.
    /// </summary>
    public void SetEntityLayer(RFC2DEntity entity, int newLayer)
    {
      WpfLayerInfo layer;
      if (_entityToLayer.TryGetValue(entity, out layer))
      {
        int newSubPriority = 0;
        if (newLayer == WpfLayerInfo.ANNOTATION_LOWEST)
        {
          foreach (WpfLayerInfo item in m_layers.Where(x => x.Priority == newLayer)) { item.SetNewPriority(newLayer, item.SubPriority + 1); }
        } 
        else
        {
          newSubPriority = GetMaxSubPriority(newLayer) + 1;
        }
        layer.SetNewPriority(newLayer, newSubPriority);
        SortLayers();
      }
    }
    /// <summary>
    /// Sets both keys exactly as given, so duplicate keys are possible; SortLayers runs even when
    /// the entity has no layer.
    /// </summary>
    public void SetEntityLayer(RFC2DEntity entity, int newLayer, int subPriority)
    {
      WpfLayerInfo layer;
      if (_entityToLayer.TryGetValue(entity, out layer))
      {
        layer.SetNewPriority(newLayer, subPriority);
      }
      SortLayers();
    }

    /// <summary>
    /// An entity without a layer reports ANNOTATION_LOWEST, the same as a real layer at that
    /// priority, so the result alone cannot show whether a layer exists.
    /// </summary>
    public int GetEntityLayer(RFC2DEntity entity)
    {
      WpfLayerInfo layer;
      if (_entityToLayer.TryGetValue(entity, out layer))
      {
        return layer.Priority;
      }
      //Entity didn't have an associated layer; return the default
      return WpfLayerInfo.ANNOTATION_LOWEST;
    }

    public int GetEntityLayer(RFC2DEntity entity, out int subPriority)
    {
      // subPriority stays 0 when the entity has no layer.
      subPriority = 0;
      WpfLayerInfo layer;
      if (_entityToLayer.TryGetValue(entity, out layer))
      {
        subPriority = layer.SubPriority;
        return layer.Priority;
      }
      //Entity didn't have an associated layer; return the default
      return WpfLayerInfo.ANNOTATION_LOWEST;
    }


    /// <summary>
    /// Swaps sub-priorities with the nearest layer of the same priority in the chosen direction.
    /// For example, with subs 0, 3 and 5 and the entity at 3 moving up, the neighbour at 5 becomes
    /// 3 and the entity becomes 5. At the top or bottom no neighbour is found and nothing changes;
    /// only the helpers' out layer is used, not their return value.
    /// </summary>
    public void MoveEntityUpDownInLayer(RFC2DEntity entity, bool moveUp)
    {
      WpfLayerInfo layer;
      if (_entityToLayer.TryGetValue(entity, out layer))
      {
        WpfLayerInfo nextLayer = null;
        if (moveUp)
        {
          GetHigherSubPriority(layer.Priority, layer.SubPriority, out nextLayer);
        }
        else
        {
          GetLowerSubPriority(layer.Priority, layer.SubPriority, out nextLayer);
        }
        
        if(nextLayer != null)
        {
          int prevLayer = nextLayer.SubPriority;
          nextLayer.SetNewPriority(nextLayer.Priority, layer.SubPriority);
          layer.SetNewPriority(layer.Priority, prevLayer);
        }
      }
      SortLayers();
    }

    /// <summary>
    /// Returns -1 when no layer has this priority, so the first layer added at a priority gets
    /// sub-priority 0.
    /// </summary>
    private int GetMaxSubPriority(int Priority)
    {
      int maxSub = -1;
      foreach (WpfLayerInfo item in m_layers.Where(x => x.Priority == Priority))
      {
        maxSub = Math.Max(maxSub, item.SubPriority);
      }
      return maxSub;
    }
    /// <summary>
    /// Finds the smallest sub-priority strictly above the current one within the priority; when
    /// there is none it returns the current value and a null layer.
    /// </summary>
    private int GetHigherSubPriority(int Priority, int currentSubPriority, out WpfLayerInfo nextHighestLayer)
    {
      int minPriority = Int32.MaxValue; //default to max integer
      nextHighestLayer = null;
      IEnumerable<WpfLayerInfo> samePriorityLayers = m_layers.Where(x => x.Priority == Priority);
      foreach (WpfLayerInfo item in samePriorityLayers)
      {
        if (item.SubPriority > currentSubPriority && item.SubPriority < minPriority)
        {
          minPriority = item.SubPriority;
          nextHighestLayer = item;
        }
      }
      return minPriority != Int32.MaxValue ? minPriority : currentSubPriority;
    }
    /// <summary>
    /// Works like GetHigherSubPriority in the other direction: it finds the largest sub-priority
    /// strictly below the current one, and the out parameter holds the layer just below.
    /// </summary>
    private int GetLowerSubPriority(int Priority, int currentSubPriority, out WpfLayerInfo nextHighestLayer)
    {
      int maxPriority = Int32.MinValue + 1; //default to minimum integer
      nextHighestLayer = null;
      IEnumerable<WpfLayerInfo> samePriorityLayers = m_layers.Where(x => x.Priority == Priority);
      foreach (WpfLayerInfo item in samePriorityLayers)
      {
        if (item.SubPriority < currentSubPriority && item.SubPriority > maxPriority)
        {
          maxPriority = item.SubPriority;
          nextHighestLayer = item;
        }
      }
      return maxPriority != Int32.MinValue + 1 ? maxPriority : currentSubPriority;
    }
    /// <summary>
    /// The new layer goes on top of its priority, with a sub-priority one above the maximum. It is
    /// inserted before the first layer that sorts after it, at the same index in m_layers and
    /// m_children, so the messages visual stays last. For example, priorities [-1, 0, 2] and a new
    /// priority 1 insert at index 2; when no layer sorts after it, FindIndex gives -1 and the layer
    /// is appended.
    /// </summary>
    public WpfLayerInfo AddLayer(
      int priority,
      Action<DrawingContext, DBTransform> draw,
      WpfLayerInfo.ChangeType notifyOnChange = WpfLayerInfo.ChangeType.Redraw,
      TransformGroup trans = null)
    {
      var visual = new DrawingVisual();
      visual.Transform = trans;
      int subPriority = GetMaxSubPriority(priority) + 1;
      var layerInfo = new WpfLayerInfo(priority, subPriority, draw, visual, notifyOnChange);
      int pos = m_layers.FindIndex(
        l =>
        {
          if (l.Priority != layerInfo.Priority) return l.Priority > layerInfo.Priority;
          return l.SubPriority > layerInfo.SubPriority;
        }
      );
      if (pos < 0) pos = m_layers.Count;
      m_layers.Insert(pos, layerInfo);
      m_children.Insert(pos, layerInfo.Visual);
      return layerInfo;
    }

    public void ClearAll()
    {
      // Clears the layers and entity map; only the messages visual stays in m_children.
      m_layers.Clear();
      _entityToLayer.Clear();
      m_children.Clear();
      // The hit-test and background layers are removed as well, while _layerCanDraw keeps its
      // settings.
      m_children.Add(_messagesVisual);
    }

    public void SortLayers()
    {
      // Sorts ascending by Priority and then SubPriority and rebuilds m_children from scratch in
      // that order; capacity covers the layers plus the messages visual appended last.
      m_layers.Sort(
        (x, y) =>
        {
          return x.CompareTo(y);
        }
      );
      m_children.Clear();
      m_children.Capacity = m_layers.Count + 1;
      for (int i = 0; i < m_layers.Count; ++i)
      {
        m_children.Add(m_layers[i].Visual);
      }
      m_children.Add(_messagesVisual);
    }

    public void AddViewportMessage(string text, LORRAVIA2DPoint point, Pen outline_color = null)
    {
      // A null outline falls back to the theme's error pen. Stopping and restarting the timer
      // resets the 4 s countdown, so all messages disappear together 4 s after the latest one is
      // added.
      if (outline_color == null) outline_color = ThemeControl.CurrentModePenDictionary["ErrorPen"];
      viewportMessages.Add(new ViewportMessage(text, point, outline_color));
      _messagesTimer?.Stop();
      _messagesTimer?.Start();
      InvalidateViewport();
    }

    // Initialize the viewport messages timer and visual.
    private void initViewportMessages()
    {
      _messagesTimer = new DispatcherTimer();
      _messagesTypeface = DrawingOverlay.OverlayTypeface;
      _messagesTimer.Interval = TimeSpan.FromSeconds(MESSAGE_DURATION);
      _messagesTimer.Tick += _messagesTimer_Tick;
      _messagesVisual = new DrawingVisual();
      // Added before any layer exists; AddLayer inserts at indices no greater than the layer
      // count, so this visual stays last in m_children.
      m_children.Add(_messagesVisual);
    }

    /// <summary>
    /// Clears all viewport messages
    /// </summary>
    public void clearViewportMessages(bool bInvalidate = true)
    {
      if (viewportMessages.Count > 0)
      {
        viewportMessages.Clear();
        // The flag lets RenderMessages blank the visual once; with bInvalidate false the old
        // drawing stays until some later Draw.
        bClearViewportMessages = true;

        if (bInvalidate)
          InvalidateViewport();
      }
    }

    private void _messagesTimer_Tick(object sender, EventArgs e)
    {
      // Stops so it fires once after the 4 s, then clears the messages and schedules a redraw.
      _messagesTimer?.Stop();
      clearViewportMessages();
    }

    private void RenderMessages()
    {
      // Called only from Draw, so message boxes are re-placed from the current transform after
      // every pan or zoom.
      if (viewportMessages.Count > 0)
      {
        LORRAVIA2DPoint viewportPoint = new LORRAVIA2DPoint();
        System.Windows.Point screenSize = Transform.get_view_extent();

        double xMin = 0.0;
        double yMin = 0.0;

        // Ruler offset
        if (Container.Rulers?.IsVisible ?? false)
        {
          // With rulers visible, text keeps 20 units off the left edge and the usable height
          // shrinks by 40.
          xMin = 20;
          screenSize.Y -= 40;
        }

        DrawingContext dc = _messagesVisual.RenderOpen();

        // Draw messages
        for (int i = 0; i < viewportMessages.Count; ++i)
        {
          ViewportMessage message = viewportMessages.ElementAt(i);

          // Draw message text
          System.Windows.Point messagePoint = Transform.to_device_point(message.point, false);
          // Clamped so that text never starts left of or above the usable area.
          viewportPoint.X = Math.Max(xMin, messagePoint.X);
          viewportPoint.Y = Math.Max(yMin, messagePoint.Y);

          FormattedText textString = new FormattedText(message.text,
            System.Globalization.CultureInfo.GetCultureInfo("en-us"),
            FlowDirection.LeftToRight,
            _messagesTypeface,
            _messagesFontSize,
            ThemeControl.CurrentModeColorDictionary["ProgramTextColor"],
            VisualTreeHelper.GetDpi(this).PixelsPerDip);

          // Translate X if text is too long
          if (textString.Width + messagePoint.X + TEXT_ARROW_OFFSET > screenSize.X)
          {
            // Shifts left by the overflow, measured from the unclamped point. For example, width
            // 800, point x 700 and text width 150 give 150+700+10-800 = 60, so x becomes 640 and
            // the text, drawn 10 further right at 650, ends at 800.
            viewportPoint.X -= (textString.Width + messagePoint.X + TEXT_ARROW_OFFSET - screenSize.X);
          }

          // Translate Y if text is too tall.
          if (textString.Height + messagePoint.Y > screenSize.Y)
          {
            // Same shift for height, measured without the arrow offset.
            viewportPoint.Y -= textString.Height + messagePoint.Y - screenSize.Y;
          }

          // Calculate final device point of text string.
          System.Windows.Point textLocation = new System.Windows.Point(
            viewportPoint.X + TEXT_ARROW_OFFSET,
            viewportPoint.Y + TEXT_ARROW_OFFSET);

          // Calculate actual text size with padding.
          Rect textRect = new Rect(
            new System.Windows.Point(textLocation.X - TEXT_PADDING, textLocation.Y - TEXT_PADDING),
            new System.Windows.Point(textLocation.X + textString.Width + TEXT_PADDING, textLocation.Y + textString.Height + TEXT_PADDING));

          // Draw outline of text with arrow.
          dc.DrawLine(message.outline_color, messagePoint, textLocation);
          // Drawn after the line and filled with the viewport background, so the box hides the
          // drawing beneath it and the part of the line inside it.
          dc.DrawRectangle(ThemeControl.CurrentModeColorDictionary["ViewportBackgroundColor"], message.outline_color, textRect);

          dc.DrawText(textString, textLocation);
        }

        dc.Close();
      }
      else
      {
        if (bClearViewportMessages)
        {
          // Opening and closing without drawing empties the visual.
          DrawingContext dc = _messagesVisual.RenderOpen();
          dc.Close();
          bClearViewportMessages = false;
        }
      }
    }
    public void Draw(WpfLayerInfo.ChangeType change = WpfLayerInfo.ChangeType.Redraw)
    {
      // Re-renders the layers that have a delegate and match the change, in Priority and then
      // SubPriority order. Disabled layers are rendered empty so their old content disappears. The
      // messages and then the container's sibling elements, given the same change, are redrawn
      // afterward.
      foreach (var l in m_layers
        .Where(l => l.Draw != null && (change.HasFlag(WpfLayerInfo.ChangeType.Redraw) || l.NotifyOnChange.HasFlag(change)))
                     .OrderBy(l => l.Priority)
                     .ThenBy(l => l.SubPriority))
      {
        if (!GetLayerCanDraw(l))
        {
          l.Visual.RenderOpen().Close();
          continue;
        }
        DrawingContext context = l.Visual.RenderOpen();
        l.Draw.Invoke(context, Transform);
        context.Close();
      }

      RenderMessages();

      Container?.DrawSiblings(change, this);
    }

    public void InvalidateViewport(bool forceImmediate = false)
    {
      // forceImmediate draws synchronously; otherwise the draw is deferred through
      // _invalidationTimer.
      if (forceImmediate)
      {
        Draw(WpfLayerInfo.ChangeType.Redraw);
      }
      else
      {
        _invalidationTimer.Start();
      }
    }

    /// <summary>
    /// Re-renders this one layer without touching the messages or siblings; a disabled layer is
    /// emptied.
    /// </summary>
    public void RedrawLayer(WpfLayerInfo layer)
    {
      if (!GetLayerCanDraw(layer))
      {
        layer.Visual.RenderOpen().Close();
        return;
      }
      DrawingContext context = layer.Visual.RenderOpen();
      if (layer.Draw != null)
      {
        layer.Draw(context, Transform);
      }
      context.Close();
    }

    public void RedrawEntity(RFC2DEntity entityToDraw)
    {
      WpfLayerInfo layer;
      // Same as RedrawLayer, for the layer mapped to the entity; an entity without a layer is
      // ignored.
      if (_entityToLayer.TryGetValue(entityToDraw, out layer))
      {
        if (!GetLayerCanDraw(layer))
        {
          layer.Visual.RenderOpen().Close();
          return;
        }
        DrawingContext context = layer.Visual.RenderOpen();
        if (layer.Draw != null)
        {
          layer.Draw(context, Transform);
        }
        context.Close();
      }
    }

    public void RedrawEntities(IEnumerable<RFC2DEntity> entitiesToDraw)
    {
      foreach (RFC2DEntity entity in entitiesToDraw)
      {
        RedrawEntity(entity);
      }
    }

    public void InvalidationTimerTick(object sender, EventArgs args)
    {
      _invalidationTimer.Stop();
      Draw();
    }

    /// <summary>
    /// WPF renders and hit-tests only the visuals reported here, so m_children sets both what
    /// appears and its z-order.
    /// </summary>
    protected override int VisualChildrenCount { get { return m_children.Count; } }
    protected override Visual GetVisualChild(int index)
    {
      if (index < 0 || index >= m_children.Count)
      {
        throw new ArgumentOutOfRangeException("index");
      }
      else
      {
        return m_children[index];
      }
    }

    public Cursor CurrentCursor
    {
      // The container's cursor action, when it returns one, wins over the stored cursor.
      // OnMouseMove reassigns Cursor from this getter on each move, so an action cursor shows
      // without being set here.
      get
      {
        Cursor action_cursor = Container.GetCursorAction?.Invoke();
        if(action_cursor != null)
        {
          return action_cursor;
        }
        return _currentCursor;
      }
      set
      {
        _currentCursor = value;
        Cursor = _currentCursor;
      }
    }

    private void ToggleAntiAliasing(bool enable)
    {
      // Aliased edges are used while panning or zooming and Unspecified restores the default;
      // nothing changes when the container turns toggling off.
      if (Container.ShouldToggleAntiAliasing)
      {
        SetValue(RenderOptions.EdgeModeProperty, enable ? EdgeMode.Unspecified : EdgeMode.Aliased);
      }
    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
      base.OnMouseLeftButtonDown(e);

      // A second click is reported as a double click instead of another button-down.
      if (e.ClickCount == 2)
      {
        LORRAVIAMouseLeftButtonDoubleClick?.Invoke(Transform.to_world_point(e.GetPosition(this)));
      }
      else
      {
        LORRAVIAMouseLeftButtonDown?.Invoke(Transform.to_world_point(e.GetPosition(this)));
      }
    }

    protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
    {
      base.OnMouseRightButtonDown(e);
      LORRAVIAMouseRightButtonDown?.Invoke(Transform.to_world_point(e.GetPosition(this)));
    }

    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
    {
      base.OnMouseLeftButtonUp(e);

      // Only the release of a single click is forwarded, so the release that ends a double click
      // is not.
      if (e.ClickCount == 1)
      {
        LORRAVIAMouseLeftButtonUp?.Invoke(Transform.to_world_point(e.GetPosition(this)));
      }
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);
      _last_mousept = e.GetPosition(this);

      // Middle-drag pans relative to the point stored in OnMouseDown and defers a redraw; any
      // other move refreshes the cursor and forwards the world point.
      if (e.MiddleButton == MouseButtonState.Pressed)
      {
        Cursor = Cursors.ScrollAll;
        Transform?.pan_window(e.GetPosition(this));
        InvalidateViewport();
      }
      else
      {
        Cursor = CurrentCursor;
        LORRAVIAMouseMove?.Invoke(Transform.to_world_point(e.GetPosition(this)));
      }
    }

    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
      base.OnMouseDown(e);

      // Records the pan start for OnMouseMove and turns anti-aliasing off until the middle button
      // is released.
      if (e.ChangedButton == MouseButton.Middle && e.ButtonState == MouseButtonState.Pressed)
      {
        DBTransform transform = Transform;
        if (transform != null)
        {
          transform.set_pan_first_click(e.GetPosition(this));
        }
        ToggleAntiAliasing(false);
      }
    }

    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
      base.OnMouseUp(e);

      if (e.ChangedButton == MouseButton.Middle && e.ButtonState == MouseButtonState.Released)
      {
        ToggleAntiAliasing(true);
      }
    }

    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
      // Each notch stops the quality timer, turns anti-aliasing off and restarts the timer, then
      // zooms about the mouse position by e.Delta and defers a redraw.
      _zoomInOutInvalidationTimer?.Stop();
      base.OnMouseWheel(e);

      ToggleAntiAliasing(false);
      _zoomInOutInvalidationTimer?.Start();
      Transform?.zoom_wheel(e.GetPosition(this), e.Delta);
      InvalidateViewport();
    }

    #region Event Handling
    /// <summary>
    /// Public delegate fields, null until assigned; each receives the mouse position in world
    /// coordinates.
    /// </summary>
    public CADHostMouseEventHandler LORRAVIAMouseLeftButtonDown;
    public CADHostMouseEventHandler LORRAVIAMouseLeftButtonUp;
    public CADHostMouseEventHandler LORRAVIAMouseLeftButtonDoubleClick;
    public CADHostMouseEventHandler LORRAVIAMouseRightButtonDown;
    public CADHostMouseEventHandler LORRAVIAMouseMove;
    #endregion Event Handling

  }
}
