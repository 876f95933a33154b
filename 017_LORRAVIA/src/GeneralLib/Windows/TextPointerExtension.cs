/*
 * Extension methods that look for document elements next to a caret position. GetClosestElement
 * walks in the given direction one offset at a time, driven by the Trampoline helper, and returns
 * the first adjacent element of type T. It returns null as soon as the neighbour is not an element
 * or the content ends.
 */
using System;
using System.Windows;
using System.Windows.Documents;

namespace GeneralLib.Windows
{
    public static class TextPointerExtension
    {
        public static T GetAdjacentElement<T>(this TextPointer caret, LogicalDirection direction) where T : DependencyObject
        {
            return caret.GetAdjacentElement(direction) as T;
        }

        public static T GetClosestElement<T>(this TextPointer caret, LogicalDirection direction) where T : DependencyObject
        {
            Func<TextPointer, Bounce<TextPointer, DependencyObject>> f = null;

            f = (tp) =>
            {
                var element = tp.GetAdjacentElement(direction);
                if (element == null)
                {
                    return Trampoline.ReturnResult<TextPointer, DependencyObject>(null);
                }

                if (element is T)
                {
                    return Trampoline.ReturnResult<TextPointer, DependencyObject>(element);
                }

                // Steps one symbol in the search direction; null here means the content edge was
                // reached, so the walk ends with null.
                var nextPointer = tp.GetPositionAtOffset(1, direction);
                if (nextPointer == null)
                {
                    return Trampoline.ReturnResult<TextPointer, DependencyObject>(null);
                }

                return Trampoline.Recurse<TextPointer, DependencyObject>(nextPointer);
            };

            return f.MakeTrampoline().Invoke(caret) as T;
        }
    }
}
