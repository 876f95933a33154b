/*
 * Comparable view model exposing an observable collection of viewed RFC2DEntity items, a detach
 * call and a settable geometry-changed handler.
 */
using System;
using RFCCollections;

namespace LORRAVIA
{
  public interface IRFC2DViewModel : IComparable
  {
    LORRAVIAObservableCollection<RFC2DEntity> ViewedEntities { get; }
    void detach();
    RFCSenderEventHandler ViewedGeometryChanged { get; set; }
  }
}
