/*
 * Delegate signatures shared by the library for collection, property, value and flag change
 * notifications. Most of them take the sender plus an event-args object.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace LORRAVIA
{
    /// <summary>
    /// Receives the removed flags and the added flags in one call, and gets no sender.
    /// </summary>
    public delegate void FlagsChanged<T>(IEnumerable<T> removedFlags, IEnumerable<T> addedFlags);

    /// <summary>
    /// The only delegate here with a return value: it builds an UndoableAction from a collection
    /// change instead of just handling the change.
    /// </summary>
    public delegate UndoableAction ListChangedEventActionGenerator(object sender, NotifyCollectionChangedEventArgs args);

    public delegate void ListIndexedItemChangedEvent(object sender, NotifyCollectionChangedEventArgs args);

    public delegate void NotifyCollectionFinalized(object sender);

    public delegate void NotifyCondensedCollectionChangedEventHandler(object sender, CondensedCollectionChangedEventArgs args);

    public delegate void NotifyNonIndexedCollectionChangedEventHandler(object sender, NotifyNonIndexedCollectionChangedEventArgs e);

    public delegate void PropertyChangedExtendedEventHandler(object sender, PropertyChangedExtendedEventArgs args);

    public delegate void RFCSenderEventHandler(object sender);

    public delegate void ValueChangedEventHandler<ValueType>(object sender, ValueChangedEventArgs<ValueType> args);
}
