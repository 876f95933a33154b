/*
 * A mesh triangle holding point indices, three edges, linked-list neighbours, flags, a merit
 * value, fast-render ids and a dictionary of applied properties keyed by stage. The stage methods
 * read or write that dictionary. setPropertyAt either lets later stages follow the new value or
 * keeps them unchanged. StagesChanged acts only on Reset events.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace LORRAVIA
{
    public class Triangle
    {
        public int P1;
        public int P2;
        public int P3;
        public int P4;
        public int P5;
        public int P6;
        public double Merit { get; set; }
        public Triangle Previous { get; set; }
        public Triangle Next { get; set; }

        public TEdge E1;
        public TEdge E2;
        public TEdge E3;

        public bool interior { get; set; }
        public bool exterior { get; set; }
        //is used for the fast element, which allows faster and lower resource usage in the 
        //OpenGL renderer but also needs to be filled in when the triangulation is decoded.
        //Therefore, it will not be protected and written to the JSON file.
        public int m_fast_triangle_id { get; set; }
        public int m_fast_element_id { get; set; } 

        protected ReferencedStageDictionary<PropertyData> _appliedProperties;

        /// <summary>
        /// Both fast ids start at -1 and Merit at -1.0; default_property becomes the dictionary's
        /// default value.
        /// </summary>
        public Triangle(IStagedProject StagedProject, PropertyData default_property)
        {
            m_fast_triangle_id = -1;
            m_fast_element_id = -1;
            interior = exterior=false;
            _appliedProperties = new ReferencedStageDictionary<PropertyData>(StagedProject, default_property);
            Merit = -1.0;
        }

        /// <summary>
        /// Only Reset is handled; it removes keys for the stages in NewItems. When NewItems is
        /// null, an empty list is passed.
        /// </summary>
        public void StagesChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    {
                        List<Stage> removedStages = new List<Stage>();
                        if (args.NewItems != null)
                        {
                            removedStages = args.NewItems.Cast<Stage>().ToList();
                        }
                        _appliedProperties.RemoveKeys(removedStages);
                        break;
                    }
                default:
                    break;
            }
        }
        /// <summary>
        /// With no stage, the value of the first dictionary entry is returned. An empty dictionary
        /// gives the Value of a default KeyValuePair.
        /// </summary>
        public PropertyData getPropertyAt(Stage stage = null)
        {
            if(stage == null)
            {
                return _appliedProperties.FirstOrDefault().Value;
            }
            return _appliedProperties[stage];
        }
        /// <summary>
        /// A null stage replaces everything through setProperty. With propagate false, the next
        /// stage's current value is made explicit before writing, so that stage keeps reading what
        /// it read before. The read must come before the Add for this stage. With propagate true,
        /// entries after this stage are removed.
        /// </summary>
        public void setPropertyAt(Stage stage, PropertyData val, bool propagate=true)
        {
            if(stage == null)
            {
                setProperty(val);
                return;
            }
            if(!propagate)
            {
                var nextVal = _appliedProperties.proj?.NextStage(stage);
                if(nextVal != null && nextVal != Stage.AFTER_LAST && !_appliedProperties.ContainsKeyExplicit(nextVal))
                {
                    var nextProp = _appliedProperties[nextVal];
                    if(nextProp != null)
                        _appliedProperties.Add(nextVal,nextProp);
                }
            }
            _appliedProperties.Add(stage, val);
            if(propagate)
                _appliedProperties.RemoveAfter(stage);
        }
        public void setProperty(PropertyData val)
        {
            _appliedProperties.Clear();
            _appliedProperties.SetDefaultValue(val);
        }
        /// <summary>
        /// Returns the live dictionary, not a copy.
        /// </summary>
        public ReferencedStageDictionary<PropertyData> getStageDictionary()
        {
            return _appliedProperties;
        }
        /// <summary>
        /// Refills the existing dictionary instead of replacing it, so references obtained through
        /// getStageDictionary stay valid.
        /// </summary>
        public void setStageDictionary(ReferencedStageDictionary<PropertyData> val)
        {
            _appliedProperties.Clear();
            foreach(var pair in val)
            {
                _appliedProperties.Add(pair.Key, pair.Value);
            }
        }
    }
}
