/*
 * Undoable action that replaces every water-surface-by-location property, and every graph node of
 * that type, with a new list. Do and Undo follow the same steps. Each reads the library as it is
 * at call time, removes those properties and all such nodes, then adds the target properties and
 * builds one node per property through the geometry graph. Do targets the new list, and Undo
 * targets the snapshot taken in the constructor. The result therefore never depends on node
 * objects stored between calls.
 */
using System.Collections.Generic;
using LORRAVIA;

namespace RS3
{
    public class AddWaterByLocationAction : UndoableAction
    {
        RS3Project proj;
        PropertyList water_properties;
        /// <summary>
        /// Snapshot taken at construction; Undo rebuilds both the properties and the nodes from it.
        /// </summary>
        PropertyList old_water_properties;

        public AddWaterByLocationAction(RS3Project proj_, PropertyList water_properties_) : base("Add Water By Location")
        {
            proj = proj_;
            water_properties = water_properties_;
            old_water_properties = new PropertyList();
            // The typed foreach casts each entry, so any other property type in this library
            // throws.
            foreach (WaterSurfaceByLocationData prop in proj.WaterByLocationPropsLibrary)
            {
                old_water_properties.Add(prop);
            }

            Affects.Add("Mesh", false);
            Affects.Add("Results", false);
            Affects.Add(CAD3DProject.AFFECTS_MATERIAL_OVERLAY, true);
        }

        public override bool Do()
        {
            string warning_message = "";
            bool added_successfully = true;

            // This local hides the snapshot field. It holds the library as it is at call time,
            // which right after an undo matches the snapshot again.
            List<WaterSurfaceByLocationData> old_water_properties = new List<WaterSurfaceByLocationData>();
            // Properties are copied to a list first, so the library is not changed while it is
            // being enumerated.
            foreach (WaterSurfaceByLocationData prop in proj.WaterByLocationPropsLibrary)
            {
                old_water_properties.Add(prop);
            }
            foreach (WaterSurfaceByLocationData prop in old_water_properties)
            {
                proj.RemovePropertyData(prop);
            }

            List<WaterSurfaceByLocationNode> old_nodes = new List<WaterSurfaceByLocationNode>();
            // Nodes are collected first and removed afterwards, for the same reason.
            foreach (CAD3DNode node in proj.RS3ModelGraph.Nodes)
            {
                if (node is WaterSurfaceByLocationNode)
                {
                    old_nodes.Add(node as WaterSurfaceByLocationNode);
                }
            }
            foreach (WaterSurfaceByLocationNode node in old_nodes)
            {
                proj.RS3ModelGraph.removeSubTreeFromGraph(node);
            }

            // All properties are registered before any node is built, so each node is created
            // while its property is already in the project.
            foreach (WaterSurfaceByLocationData prop in water_properties)
            {
                proj.AddPropertyData(prop);
            }

            foreach (WaterSurfaceByLocationData prop in water_properties)
            {
                // Nodes are built through GeomGraph, while removal above goes through
                // RS3ModelGraph.
                proj.GeomGraph.addWaterSurfaceByLocationNode(prop);
            }

            proj.UpdatePropertyDataViewOrder(water_properties);
            Log = warning_message;
            return added_successfully;
        }

        public override bool Undo()
        {
            bool really_added_nodes = true;

            List<WaterSurfaceByLocationData> old_water_properties = new List<WaterSurfaceByLocationData>();
            foreach (WaterSurfaceByLocationData prop in proj.WaterByLocationPropsLibrary)
            {
                old_water_properties.Add(prop);
            }
            foreach (WaterSurfaceByLocationData prop in old_water_properties)
            {
                proj.RemovePropertyData(prop);
            }
            
            List<WaterSurfaceByLocationNode> old_nodes = new List<WaterSurfaceByLocationNode>();
            foreach (CAD3DNode node in proj.RS3ModelGraph.Nodes)
            {
                if (node is WaterSurfaceByLocationNode)
                {
                    old_nodes.Add(node as WaterSurfaceByLocationNode);
                }
            }
            foreach (WaterSurfaceByLocationNode node in old_nodes)
            {
                proj.RS3ModelGraph.removeSubTreeFromGraph(node);
            }

            // this.old_water_properties is the constructor snapshot, not the call-time list built
            // above.
            foreach (WaterSurfaceByLocationData prop in this.old_water_properties)
            {
                proj.AddPropertyData(prop);
            }

            foreach (WaterSurfaceByLocationData prop in this.old_water_properties)
            {
                proj.GeomGraph.addWaterSurfaceByLocationNode(prop);
            }
            
            return really_added_nodes;
        }
    }
}
