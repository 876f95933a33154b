/*
 * Holds a user-editable filter made of a name, an entity category and a colour. Each setter raises
 * a change notification only when the value really changes. The constructor calls Reset, so a new
 * filter starts in the default state that IsFilterNotDefault tests against. EntityTypeMatched
 * checks an Eyeshot entity against the chosen category.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    public class FilterObj : LORRAVIA.LazyNotifyPropChanged
    {

        public enum EntityType
        {
            /// <summary>
            /// The Description attributes give the display text for each value; Any matches every
            /// entity.
            /// </summary>
            [Description("Any")]
            Any, [Description("Solids")]
            Solids, [Description("Lines")]
            Lines, [Description("Points")]
            Points
        }

        // backing fields
        private string name_;
        private EntityType entity_selector_;
        /// <summary>
        /// This backing field is public, so writing it directly bypasses both the equality check
        /// and the notification in filter_color.
        /// </summary>
        public Color filter_color_;


        public string Name
        {
            get
            {
                return name_;
            }
            set
            {
                if (value == name_)
                    return;
                name_ = value;
                NotifyPropertyChanged("Name");
            }
        }
        public EntityType entity_selector
        {
            get
            {
                return entity_selector_;
            }
            set
            {
                if (value == entity_selector_)
                    return;
                entity_selector_ = value;
                NotifyPropertyChanged("entity_selector");
            }
        }
        public Color filter_color
        {
            get
            {
                return filter_color_;
            }
            set
            {
                if (value == filter_color_)
                    return;
                filter_color_ = value;
                NotifyPropertyChanged("filter_color");
            }
        }
        public FilterObj()
        {
            Reset();
        }

        /// <summary>
        /// Any returns true at once. For the other categories the entity passes only if it is one
        /// of the listed Eyeshot types or derives from one; otherwise control falls through to
        /// false. A null entity also gives false, because an is test on null fails.
        /// </summary>
        public bool EntityTypeMatched (Entity ent)
        {
            if (entity_selector == FilterObj.EntityType.Any)
                return true;
            switch (entity_selector)
            {
                case FilterObj.EntityType.Any:
                    {
                        return true;
                    }
                case FilterObj.EntityType.Solids:
                    {
                        if (ent is Mesh || ent is Surface || ent is Solid || ent is Brep || ent is FemMesh)
                            return true;
                        break;
                    }
                case FilterObj.EntityType.Lines:
                    {
                        if (ent is Line || ent is Curve || ent is LinearPath || ent is CompositeCurve || ent is devDept.Eyeshot.Entities.PlanarEntity)
                            return true;
                        break;
                    }
                case FilterObj.EntityType.Points:
                    {
                        if (ent is Point || ent is FastPointCloud || ent is PointCloud)
                            return true;
                        break;
                    }

            }
            return false;
        }
        /// <summary>
        /// Goes through each setter, so listeners are notified for every property that was not
        /// already at its default.
        /// </summary>
        public void Reset()
        {
            Name = "";
            entity_selector = EntityType.Any;
            filter_color = Colors.Transparent;
        }
        /// <summary>
        /// True when any of the three properties differs from what Reset sets; a null name and an
        /// empty name both count as default.
        /// </summary>
        public bool IsFilterNotDefault() 
        {
            return ((!string.IsNullOrEmpty(Name)) || entity_selector != FilterObj.EntityType.Any || filter_color != Colors.Transparent);
        }
    }
}
