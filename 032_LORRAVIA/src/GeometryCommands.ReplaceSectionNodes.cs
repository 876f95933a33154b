/*
 * Swaps the graph's set of section-plane nodes for a new set as one undoable step, keeping the
 * project's property data matched to the nodes. The constructor snapshots the current nodes keyed
 * by their section data and records the new data with no node yet; Do and Undo run the same swap
 * with the two maps' roles reversed.
 */
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA {
    public abstract partial class GeometryCommands : UICommandList { 
        public partial class ReplaceSectionNodesAction : UndoableAction {
            public ReplaceSectionNodesAction( ICAD3DProject proj, CAD3DGraph graph, IEnumerable<SectionPlaneNodeData> new_section_data ) : base( "Replace Section Nodes" ) {
                _graph = graph;
                _project = proj;
                _previous_section_data = graph.Nodes.OfType<SectionPlaneNode>().ToDictionary( n => n.section_data, n => n );
                // Each new entry starts with a null node; the first Do creates the node and writes
                // it back into this map, so a redo re-adds that same node instead of building
                // another.
                _new_section_data = new_section_data.ToDictionary( d => d, _ => (SectionPlaneNode)null );
                Affects.Add( "Mesh", false );
                Affects.Add( "Results", false );
                }
            void _replace_section_plane_nodes( bool undo ) {
                var to_add = undo ? _previous_section_data : _new_section_data;
                var to_remove = undo ? _new_section_data : _previous_section_data;
                foreach (var item in to_remove) {
                    _project.RemovePropertyData( item.Key );
                    _graph.removeSubTreeFromGraph( item.Value );
                    }
                foreach
                    (var did in to_add.Keys.ToArray()) {
                    var n = to_add[ did ];
                    if (n == null) {
                        to_add[ did ] = _graph.add_section_plane_node( did.display_name, did );
                        }
                    else {
                        _graph.addExistingNode( n );
                        }
                    _project.AddPropertyData( did );
                    }
                }
            public override bool Do() {
                _replace_section_plane_nodes( false );
                return true;
                }
            public override bool Undo() {
                _replace_section_plane_nodes( true );
                return true;
                }
            }
        }
    }
