using System;
using System.Windows;
using System.Windows.Media;

namespace GeneralLib.Windows
{
    /// <summary>
    /// Extension helpers for walking the logical and visual trees from any DependencyObject.
    /// </summary>
    public static class DependencyObjectExtension
    {
        /// <summary>
        /// Determines if one element is an ancestor of another.
        /// </summary>
        /// <typeparam name="T">The type of element to check.</typeparam>
        /// <param name="child">The child element.</param>
        /// <param name="potentialAncestor">A potential ancestor to check for.</param>
        /// <returns>True if potentialAncestor is truly an ancestor; False otherwise.</returns>
        public static bool IsAncestor<T>(this DependencyObject child, T potentialAncestor) where T : DependencyObject
        {
            // The walk starts at the parent, so the child itself is never compared and an element
            // is not its own ancestor.
            return child.FindAncestor<T>(anc => Equals(anc, potentialAncestor)) != null;
        }

        /// <summary>
        /// Finds an ancestor of an element.
        /// </summary>
        public static T FindAncestor<T>(this DependencyObject child) where T : DependencyObject
        {
            return child.FindAncestor<T>(obj => true);
        }
        /// <summary>
        /// Finds an ancestor of an element.
        /// </summary>
        public static T FindAncestor<T>(this DependencyObject child, Func<T, bool> predicate) where T : DependencyObject
        {
            // Declared as null first so the lambda body can refer to f.
            Func<DependencyObject, Bounce<DependencyObject, T>> f = null;

            f = child_ =>
            {
                // Follows logical parents; the walk ends with null when no logical parent remains.
                var parent = LogicalTreeHelper.GetParent(child_);
                if (parent == null)
                {
                    return Trampoline.ReturnResult<DependencyObject, T>(null);
                }

                var tParent = parent as T;
                // A parent of type T that fails the predicate is passed over and the walk goes on
                // upward.
                if (tParent != null && predicate(tParent))
                {
                    return Trampoline.AndStop<DependencyObject, T>(tParent);
                }

                return Trampoline.AndRecurse<DependencyObject, T>(parent);
            };

            // Each step returns the next element to visit instead of calling f itself, and the
            // trampoline drives the loop.
            return f.MakeTrampoline().Invoke(child);
        }

        /// <summary>
        /// Determines if one element is a visual ancestor of another.
        /// </summary>
        /// <typeparam name="T">The type of element to check.</typeparam>
        /// <param name="child">The child element.</param>
        /// <param name="potentialAncestor">A potential visual ancestor to check for.</param>
        /// <returns>True if potentialAncestor is truly a visual ancestor; False otherwise.</returns>
        public static bool IsVisualAncestor<T>(this DependencyObject child, T potentialAncestor) where T : DependencyObject
        {
            // Returns true only when potentialAncestor is reached while walking up the visual
            // tree; the child itself is never compared.
            return child.FindVisualAncestor<T>(anc => Equals(anc, potentialAncestor)) != null;
        }

        /// <summary>
        /// Determines if an element is the first (immediate) visual descendant, based on the visual tree hierarchy.
        /// </summary>
        /// <typeparam name="T">The type of element to check.</typeparam>
        /// <param name="rootElement">The root element.</param>
        /// <param name="potentialDescendant">A potential visual descendant to check for.</param>
        /// <param name="maxDepth">Sets a limit on the visual tree search depth. Use a larger number to search deeper down the visual tree.</param>
        /// <returns>True if the element is the first (immediate) visual descendant; False otherwise.</returns>
        public static bool IsFirstMostImmediateVisualDescendant<T>(this DependencyObject rootElement, T potentialDescendant, int maxDepth = 10) where T : DependencyObject
        {
            return rootElement.IsFirstMostImmediateVisualDescendant<T>(potentialDescendant, obj => true, maxDepth);
        }

        /// <summary>
        /// Determines if an element is the first (immediate) visual descendant, based on the visual tree hierarchy.
        /// </summary>
        /// <typeparam name="T">The type of element to check.</typeparam>
        /// <param name="rootElement">The root element.</param>
        /// <param name="potentialDescendant">A potential visual descendant to check for.</param>
        /// <param name="predicate">The condition used to check each element against.</param>
        /// <param name="maxDepth">Sets a limit on the visual tree search depth. Use a larger number to search deeper down the visual tree.</param>
        /// <returns>True if the element is the first (immediate) visual descendant; False otherwise.</returns>
        public static bool IsFirstMostImmediateVisualDescendant<T>(this DependencyObject rootElement, T potentialDescendant, Func<T, bool> predicate, int maxDepth = 10) where T : DependencyObject
        {
            // Compares the first match by reference, so this is true only when potentialDescendant
            // is that first match. If nothing matches and potentialDescendant is null, it is also
            // true.
            return rootElement.FindFirstMostImmediateVisualDescendant<T>(predicate, maxDepth) == potentialDescendant;
        }

        /// <summary>
        /// Finds a visual ancestor of an element (up the visual tree hierarchy).
        /// </summary>
        public static T FindVisualAncestor<T>(this DependencyObject child) where T : DependencyObject
        {
            return child.FindVisualAncestor<T>(obj => true);
        }

        /// <summary>
        /// Finds a visual ancestor of an element (up the visual tree hierarchy).
        /// </summary>
        public static T FindVisualAncestor<T>(this DependencyObject child, Func<T, bool> predicate) where T : DependencyObject
        {
            Func<DependencyObject, Bounce<DependencyObject, T>> f = null;

            f = child_ =>
            {
                // Follows visual parents, not logical ones, so templated parts are included in the
                // walk.
                var parent = VisualTreeHelper.GetParent(child_);
                if (parent == null)
                {
                    return Trampoline.ReturnResult<DependencyObject, T>(null);
                }

                var tParent = parent as T;
                if (tParent != null && predicate(tParent))
                {
                    // The nearest matching ancestor wins; higher ones are never examined.
                    return Trampoline.ReturnResult<DependencyObject, T>(tParent);
                }

                return Trampoline.Recurse<DependencyObject, T>(parent);
            };

            return f.MakeTrampoline().Invoke(child);
        }

        /// <summary>
        /// Returns the first visual child element of type T (depth first search).
        /// </summary>
        /// <typeparam name="T">The type of element to check.</typeparam>
        /// <param name="rootElement">The root element.</param>
        /// <param name="maxDepth">Sets a limit on the visual tree search depth. Use a larger number to search deeper down the visual tree.</param>
        /// <returns>The first matched visual child element (down the visual tree hierarchy).</returns>
        public static T FindFirstMostImmediateVisualDescendant<T>(this DependencyObject rootElement, int maxDepth = 10) where T : DependencyObject
        {
            return rootElement.FindFirstMostImmediateVisualDescendant<T>(obj => true, maxDepth);
        }

        /// <summary>
        /// Returns the first visual child element of type T (depth first search), given a condition.
        /// </summary>
        /// <typeparam name="T">The type of element to check.</typeparam>
        /// <param name="rootElement">The root element.</param>
        /// <param name="predicate">The condition used to check each element against.</param>
        /// <param name="maxDepth">Sets a limit on the visual tree search depth. Use a larger number to search deeper down the visual tree.</param>
        /// <returns>The first matched visual child element (down the visual tree hierarchy).</returns>
        public static T FindFirstMostImmediateVisualDescendant<T>(this DependencyObject rootElement, Func<T, bool> predicate, int maxDepth = 10) where T : DependencyObject
        {
            // maxDepth counts levels below rootElement, and at 0 nothing is searched. A negative
            // value never reaches 0, so the search is then bounded only by the tree.
            if (maxDepth == 0)
            {
                return default(T);
            }

            var count = VisualTreeHelper.GetChildrenCount(rootElement);
            // Each child is tested before its own subtree. With children A and B, a match two
            // levels under A is returned before B is tested.
            for (var i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(rootElement, i);
                var t = child as T;

                if (t != null && predicate(t))
                {
                    return t;
                }

                // The depth budget shrinks by one per level. With the default 10, elements up to
                // 10 levels below the root are checked.
                var match = child.FindFirstMostImmediateVisualDescendant(predicate, maxDepth - 1);

                if (match != null)
                {
                    return match;
                }
            }

            return default(T);
        }

        /// <summary>
        /// Returns the last visual child element of type T (depth first search).
        /// </summary>
        /// <typeparam name="T">The type of element to check.</typeparam>
        /// <param name="rootElement">The root element.</param>
        /// <param name="maxDepth">Sets a limit on the visual tree search depth. Use a larger number to search deeper down the visual tree.</param>
        /// <returns>The last matched visual child element (down the visual tree hierarchy).</returns>
        public static T FindLastMostImmediateVisualDescendant<T>(this DependencyObject rootElement, int maxDepth = 10) where T : DependencyObject
        {
            return rootElement.FindLastMostImmediateVisualDescendant<T>(obj => true, maxDepth);
        }

        /// <summary>
        /// Returns the last visual child element of type T (depth first search), given a condition.
        /// </summary>
        /// <typeparam name="T">The type of element to check.</typeparam>
        /// <param name="rootElement">The root element.</param>
        /// <param name="predicate">The condition used to check each element against.</param>
        /// <param name="maxDepth">Sets a limit on the visual tree search depth. Use a larger number to search deeper down the visual tree.</param>
        /// <returns>The last matched visual child element (down the visual tree hierarchy).</returns>
        public static T FindLastMostImmediateVisualDescendant<T>(this DependencyObject rootElement, Func<T, bool> predicate, int maxDepth = 10) where T : DependencyObject
        {
            if (maxDepth == 0)
            {
                return default(T);
            }

            var count = VisualTreeHelper.GetChildrenCount(rootElement);
            // Mirrors the first-match search, but visits children from the last index to the
            // first, so the deepest match under the last child wins over earlier siblings.
            for (var i = count - 1; i >= 0; i--)
            {
                var child = VisualTreeHelper.GetChild(rootElement, i);
                var t = child as T;

                if (t != null && predicate(t))
                {
                    return t;
                }

                var match = child.FindLastMostImmediateVisualDescendant(predicate, maxDepth - 1);

                if (match != null)
                {
                    return match;
                }
            }

            return default(T);
        }
    }
}
