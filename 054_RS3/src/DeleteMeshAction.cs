/*
 * Undoable deletion of the FE mesh. Do removes the mesh operation node's subtree, marks every
 * refinement node unused and visible, and writes the mesh to a temporary file before clearing it
 * from memory. Undo reloads the mesh from that file when it was cleared, re-attaches it, re-adds
 * the operation node and restores each refinement node's used flag captured at construction. A
 * ClearMeshEntitiesAction is queued as a pre-action. Do acts only while the graph has an
 * FEMeshNode, and Undo only while it has none.
 */
using Alphaleonis.Win32.Filesystem;
using LORRAVIA;
using Tooler;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;


namespace RS3
{
    public class DeleteMeshAction : UndoableAction
	{
		// Paramater
		private RS3Project _proj;
		private RS3ModelGraph _graph;
		private MeshOperationNode _mesh_op_node;
		private string _mesh_node_name;

		// Saved state
		private string _tmp_mesh_filename;
		/// <summary>
		/// Snapshot of each refinement node's IsUsed flag taken in the constructor, so Undo can
		/// restore what Do resets.
		/// </summary>
		private Dictionary<string, bool> _node_isused; // uid => node used ?

		public DeleteMeshAction(RS3Project proj, MeshOperationNode node, string tmpMeshFile ) 
			: base( "Delete Mesh" )
		{
			_proj = proj;
			_graph = proj.RS3ModelGraph;
			_mesh_op_node = node;

			// Used only in failure log messages; a placeholder is used when the operation node has
			// no children.
			_mesh_node_name = node.Children.Any() ? node.Children.First().Name : "Problem, no mesh node to delete?";
			_tmp_mesh_filename = tmpMeshFile;
			_node_isused = new Dictionary<string, bool>();

			foreach( MeshRefinementNode re_node in _graph.MeshRefinementNodes.Cast<MeshRefinementNode>().ToList() )
			{
				_node_isused.Add( re_node.UID, re_node.IsUsed );
			}

			var clear_mesh_entities_a = new ClearMeshEntitiesAction( _proj.CachedResults );
			PreActions.Add( clear_mesh_entities_a  );

			Affects.Add( "Mesh", false );
			Affects.Add( "Results", true );
		}
		public override bool Do()
		{
			bool okay = true;
			Log = "";

			// With no FEMeshNode there is nothing to delete, so Do leaves everything as is and
			// reports success.
			if( _graph.FEMeshNode != null )
			{
				okay = _graph.removeSubTreeFromGraph( _mesh_op_node ); // Deletes the meshNode, too
				if ( !okay ) { Log = "Failed to remove " + _mesh_node_name; }

				// This unhides all refinement nodes, and makes them unused.
				if( okay )
				{
					foreach( MeshRefinementNode re_node in _graph.MeshRefinementNodes.Cast<MeshRefinementNode>().ToList() )
					{
						re_node.IsUsed = false;
						re_node.IsVisibleOverride = true;
					}

					MeshGeometryNode mgn1 = _mesh_op_node.Children.First() as MeshGeometryNode;
					if( mgn1 != null )
					{
						MeshGeometryNode mgn = _mesh_op_node.Children.First() as MeshGeometryNode;
						if( mgn?.Msh != null )
						{
							// Detached before caching; Undo calls attach on the same mesh object.
							mgn?.Msh.detach(); 
							// The temp file is registered with the project and the mesh cleared only
							// when the write succeeded, so a failed cache keeps the mesh in memory.
							if ( CacheMesh( mgn, _tmp_mesh_filename ) )
							{
								_proj.TempFiles.Add( _tmp_mesh_filename );
								mgn?.Clear();
							}
						}
					}
				}
			}
			return okay;
		}
		public override bool Undo()
		{
			bool okay = true;
			Log = "";

			if( _graph.FEMeshNode == null )
			{
				// A null Msh here means Do cached and cleared the mesh, so it is rebuilt from the
				// temp file, which is then deleted through the project's temp-file list.
				MeshGeometryNode mgn = _mesh_op_node.Children.First() as MeshGeometryNode;
				if( mgn != null )
				{
					if( mgn?.Msh == null )
					{
						MeshGeometryNode mgn2 = _mesh_op_node.Children.First() as MeshGeometryNode;
						Mesher3D new_msher = RestoreMesh( mgn2, _tmp_mesh_filename );
						if( new_msher != null )
						{
							mgn2?.Reset( new_msher );
							_proj.TempFiles.Delete( _tmp_mesh_filename );
						}
					}
					mgn?.Msh?.attach();
				}

				okay = _graph.addExistingNode( _mesh_op_node );
				if ( !okay ) { Log = "Failed to add " + _mesh_node_name; }

				if( okay )
				{
					foreach( MeshRefinementNode re_node in _graph.MeshRefinementNodes.Cast<MeshRefinementNode>().ToList() )
					{
						if( _node_isused.ContainsKey( re_node.UID ) )
						{
							re_node.IsUsed = _node_isused[re_node.UID];
							// Refinement nodes that were in use stay hidden; unused ones are
							// shown.
							re_node.IsVisibleOverride = ! re_node.IsUsed;
						}
						else
						{
							// Nodes whose UID is not in the snapshot are treated as unused and
							// made visible.
							re_node.IsUsed = false;
							re_node.IsVisibleOverride = true;
						}
					}
				}
			}
			return okay;
		}

		/// <summary>
		/// Writes an RFC_TET_MESH document holding the integer marker 1, then one object labelled
		/// with the node's FileLabel that contains the serialized mesh; RestoreMesh reads this same
		/// layout. Any exception returns false, so Do keeps the mesh in memory.
		/// </summary>
		private bool CacheMesh( MeshGeometryNode mgn, string meshFileName )
		{
			try
			{
				SerialHierarchicalDocumentWithMetadata meshFile = new SerialHierarchicalDocumentWithMetadata();
				SerialHierarchicalObjectElement shoe = meshFile.beginSaveToFile( meshFileName, "RFC_TET_MESH", out string assignedDocumentUID,
					System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None );
				shoe.Write( 1 );
				string fileLabel = mgn.FileLabel;
				SerialHierarchicalObjectElement shoe1 = shoe.beginWriteNewObject( fileLabel );
				mgn.Msh.toSerialObject( shoe1, meshFile );
				shoe.endWriteNewObject();
				meshFile.endSave( false );
			}
			catch( Exception )
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns null when the file is missing, the marker is not 1, or the object label does not
		/// name a MeshGeometryNode. Exceptions are swallowed and null is returned.
		/// </summary>
		private Mesher3D RestoreMesh( MeshGeometryNode mgn, string meshFileName )
		{
			if( ! File.Exists( meshFileName ) )
			{
				return null;
			}

			Mesher3D msher3D = null;
			try
			{
				SerialHierarchicalDocumentWithMetadata meshFile = new SerialHierarchicalDocumentWithMetadata();
				SerialHierarchicalObjectElement topLevelShoe;
				topLevelShoe = meshFile.beginLoad( meshFileName, "RFC_TET_MESH",
					out string _, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read );
				// The MESHER3D_FILE_VERSION metadata selects the mesher class below.
				double meshFileVersion = meshFile.getVersionMetadata( "MESHER3D_FILE_VERSION" );

				if( topLevelShoe.ReadInt32() != 1 )
				{
					return null;
				}

				SerialHierarchicalObjectElement shoe = topLevelShoe.ReadObjectElement( null );
				if( !shoe.Label.Contains( "MeshGeometryNode" ) )
				{
					return null;
				}

				// Files below version 3.0 are read into a TetMesh2017 and newer ones into a
				// TetMesh2019, both built from the project's current mesh settings.
				if( meshFileVersion < 3.0 )
				{
					MeshSettings settings = _proj.MeshSetting;
					msher3D = settings.IsTetMesh() ? new TetMesh2017(_proj, _proj, _proj.GeomGraph, settings ) : null;
					msher3D.fromSerialObject( shoe, meshFile );
				}
				else
				{
					MeshSettings settings = _proj.MeshSetting;
					msher3D = settings.IsTetMesh() ? new TetMesh2019(_proj, _proj, _proj.GeomGraph, settings ) : null;
					msher3D.fromSerialObject( shoe, meshFile );
				}

				meshFile.endLoad( false );
			}
			catch( Exception )
			{
				return null;
			}
			return msher3D;
		}
	}
}
