/*
 * Holds the overlay drawers of a viewport layout in drawing order and runs them one after another
 * for each scene draw. Drawers are created by type through add. A dictionary keeps the most
 * recently added drawer of each type so callers can fetch it again to configure it.
 */
namespace Render
{
    using devDept.Eyeshot;
    using static devDept.Eyeshot.Environment;
    using System;
    using System.Collections.Generic;

    public class OverlayDrawerList
    {
        /// <summary>
        /// Later drawers paint over earlier ones, so list order is paint order.
        /// </summary>
        public void draw_overlays_in_add_order(BaseViewportLayout viewport_layout, DrawSceneParams my_params)
        {
            foreach (var item in _drawers)
            {
                item.draw(viewport_layout, my_params);
            }
        }

        private Dictionary<Type, IViewportLayoutOverlayDrawer> _type_to_drawers = new Dictionary<Type, IViewportLayoutOverlayDrawer>();
        private List<IViewportLayoutOverlayDrawer> _drawers = new List<IViewportLayoutOverlayDrawer>();
        /// <summary>
        /// The drawer is created with Activator.CreateInstance, so T needs a public parameterless
        /// constructor. Adding the same type twice puts both instances in the draw list, but
        /// get_overlay_drawer then returns only the newer one.
        /// </summary>
        public T add<T>(bool at_beginning = false) where T : IViewportLayoutOverlayDrawer
        {
            var drawer = (Activator.CreateInstance(typeof(T)) as IViewportLayoutOverlayDrawer);

            if (at_beginning && _drawers.Count > 0)
                _drawers.Insert(0, drawer);
            else
                _drawers.Add(drawer);

            _type_to_drawers[typeof(T)] = drawer;

            return (T)drawer;
        }

        /// <summary>
        /// Returns default(T), which is null for a class, when no drawer of that exact type was
        /// added.
        /// </summary>
        public T get_overlay_drawer<T>() where T : IViewportLayoutOverlayDrawer
        {
            if (!_type_to_drawers.TryGetValue(typeof(T), out var drawer))
                return default(T);
            return (T)drawer;
        }
    }
}
