/*
 * Builds a tree of staged property assignments and flattens it for application. Each node holds
 * either a stage-sorted map of steps or a list of child sequences, plus rail stage offsets that
 * repeat the whole node once per offset. Traverse walks the tree and adds up offsets on the way
 * down, so every yielded list carries absolute stages. ApplySequence then writes one such list
 * onto a geometry node across the project's stages. Width, MinStage and MaxStage summarize how
 * many lists Traverse yields and which stages they span.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA {
    public class PropertySequence {
        public IList<int> RailStages { get; set; }
        public SortedDictionary<int, PropertyData> Steps { get; set; }
        public IList<PropertySequence> ChildSequences { get; set; }

        /// <summary>
        /// Wraps one property at one stage offset into a single-entry step map.
        /// </summary>
        public PropertySequence(int stageOffset, PropertyData prop, IList<int> railStages=null) : this(new SortedDictionary<int, PropertyData> { { stageOffset, prop } }, railStages) { }
        public PropertySequence(IDictionary<int, PropertyData> steps, IList<int> railStages = null) {
            // Copying into a SortedDictionary keeps steps in ascending stage order, which MinStage
            // and MaxStage rely on through First and Last.
            Steps = new SortedDictionary<int, PropertyData>(steps);
            ChildSequences = null;
            // A null rail list means a single repetition at offset 0.
            if (railStages == null) {
                RailStages = new List<int>();
                RailStages.Add(0);
            } else {
                RailStages = new List<int>(railStages);
            }
        }
        public PropertySequence(IList<PropertySequence> childSequences, IList<int> railStages = null) {
            Steps = null;
            ChildSequences = new List<PropertySequence>(childSequences);
            if (railStages == null) {
                RailStages = new List<int>();
                RailStages.Add(0);
            } else {
                RailStages = new List<int>(railStages);
            }
        }

        /// <summary>
        /// Matches the number of lists Traverse yields: one per node with Steps, plus the
        /// children's widths, times the rail count. For example, a node with Steps, two leaf
        /// children and three rail stages gives (1+1+1)*3 = 9.
        /// </summary>
        public int Width() {
            int width = 0;
            if (Steps != null) {
                width++;
            }
            if (ChildSequences != null) {
                width += ChildSequences.Sum(seq => {
                    return seq.Width();
                });
            }
            width *= RailStages.Count;
            return width;
        }

        public int MinStage() {
            int? min = null;

            if (Steps != null && Steps.Count > 0) {
                min = Steps.First().Key;
            }

            if (ChildSequences != null) {
                foreach (var child in ChildSequences) {
                    int cmin = child.MinStage();
                    // Keeps the smaller of the running minimum and the child's minimum. The
                    // child's result already includes its own rail offset.
                    min = (min is int mmin && mmin < cmin) ? min : cmin;
                }
            }
            // Requires at least one rail stage, at least one step or one child, or the Min call or
            // the cast from a null int? throws.
            int railOffset = RailStages.Min();
            return (int)(min + railOffset);
        }
        public int MaxStage() {
            int? max = null;

            if (Steps != null && Steps.Count > 0) {
                max = Steps.Last().Key;
            }
            if (ChildSequences != null) {
                foreach (var child in ChildSequences) {
                    int cmax = child.MaxStage();
                    max = (max is int mmax && mmax > cmax) ? max : cmax;
                }
            }
            int railOffset = RailStages.Max();
            return (int)(max + railOffset);
        }


        public bool IsLeaf() {
            // leaf is null or empty child sequence list
            return ChildSequences == null || ChildSequences.Count == 0;
        }

        /// <summary>
        /// For example, with rail stages {0,5} and steps {2:A}, this yields [A@2] and then [A@7].
        /// </summary>
        public IEnumerable<IList<PropertyAssignment>> Traverse(int masterOffset=0) {
            foreach (var stage in RailStages) {
                if (Steps != null) {
                    List<PropertyAssignment> assignments = new List<PropertyAssignment>(Steps.Count);
                    foreach (var step in Steps) {
                        assignments.Add(new PropertyAssignment {
                            Stage = masterOffset + stage + step.Key,
                            Property = step.Value
                        });
                    }
                    yield return assignments;
                }
                if (ChildSequences != null) {
                    foreach (var child in ChildSequences) {
                        // Children inherit masterOffset plus this rail stage, so nested rail
                        // offsets add up.
                        var childSeq = child.Traverse(masterOffset + stage);
                        // algorithm operand order: seq1, seq2.ChildSequences
                        foreach (var seq in childSeq) {
                            yield return seq;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With fill, each assignment holds from its stage up to the next assignment's stage, and
        /// the last one holds until the final project stage. Without fill, each assignment covers
        /// only its own stage. For example, with stages 2 and 5 and 8 project stages, stages 2–4
        /// get the first property and 5–7 the second. Steps are expected in ascending order and
        /// inside the stage range; if a later stage is not greater, the earlier entry's loop
        /// applies nothing.
        /// </summary>
        public static void ApplySequence(IStagedProject proj, GeometryNode node, IList<PropertyAssignment> steps, bool fill=true) {
            for (int i = 0; i < steps.Count; ++i) {
                int now = steps[i].Stage;
                int nx = now + 1;
                if (fill) {
                    nx = (i < steps.Count - 1) ? steps[i + 1].Stage : proj.Stages.Count;
                }
                for (int k = now; k < nx; ++k) {
                    node.ApplyProperty(proj.Stages[k], steps[i].Property);
                }
            }
        }
    }
}
