/*
 * Holds one controller's state inside the container: the controller, its UI event container, an
 * opaque context object and its entities, kept in a name-keyed dictionary and an unnamed list.
 */
using System.Collections.Generic;

namespace LORRAVIA
{
    #region CAD2DViewportControllerEntry

    // This class is used by client code and is not associated with any event overriding system.
    public class CAD2DViewportControllerEntry
    {
        #region Fields and Auto-Properties
        public static string BadState = " entry in bad state.";
        public object Context;
        public CAD2DViewportController Controller;
        public IUIEventContainer UIEventContainer;
        public List<RFC2DEntity> UnnamedEntities { get; private set; } = new List<RFC2DEntity>();
        public Dictionary<string, RFC2DEntity> NamedEntities { get; private set; } = new Dictionary<string, RFC2DEntity>(); 
        #endregion

        #region Constructors
        public CAD2DViewportControllerEntry(CAD2DViewportController ctrl, IUIEventContainer curEventContainer, object con)
        {
            Controller = ctrl;
            UIEventContainer = curEventContainer;
            Context = con;
        }

        public bool AnyEntities()
        {
            // Null slots count as entries, so a list holding only nulls still returns true.
            return NamedEntities.Count > 0 || UnnamedEntities.Count > 0;
        }

        public bool AnyEntitiesVisible()
        {
            // Null entries are skipped; the result is true when at least one named or unnamed
            // entity reports IsVisible, and false for empty collections.
            bool visible = false;
            foreach(RFC2DEntity e in NamedEntities.Values)
            {
                if (e == null) continue;
                visible |= e.IsVisible;
            }
            bool unnamedVis = false;
            for (int i = 0; i < UnnamedEntities.Count; ++i)
            {
                RFC2DEntity e = UnnamedEntities[i];
                if (e == null) continue;
                unnamedVis |= e.IsVisible;
            }
            return visible || unnamedVis;
        }

        public void ClearAllEntities()
        {
            // Only the entity collections are emptied; Controller, Context and UIEventContainer
            // are left as they are.
            NamedEntities.Clear();
            UnnamedEntities.Clear();
        }
        #endregion

    }

    #endregion
}
