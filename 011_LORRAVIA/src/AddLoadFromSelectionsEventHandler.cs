/*
 * Turns a selection in the 2D project into new load nodes copied from a template. The template's
 * type sets the flags passed to the selection base and the prompt shown. On completion a
 * LineLoadNode template gives one line load per selected vertex of each selected polyline, while
 * any other template is cloned once per connected run of selected segments. All created nodes are
 * submitted together in one AddNodesAction.
 */
using System;
using System.Collections.Generic;

namespace LORRAVIA
{
    public class AddLoadFromSelectionsEventHandler : BoundaryApplicationsFromSelectionEventHandler
    {
        protected LoadNode _loadTemplate;
        public override string OperationString
        {
            get { return "AddLoadsFromSelections"; }
        }

        public AddLoadFromSelectionsEventHandler(LoadNode loadTemplateToAdd, CAD2DProject project, CAD2DViewContext viewContext)
            : base(project,
                    viewContext,
                    !(loadTemplateToAdd is LineLoadNode),
                    loadTemplateToAdd is LineLoadNode)
        {
            _loadTemplate = loadTemplateToAdd;
        }

        protected override void setupSelectionPrompts()
        {
            if (_canApplyToSegments)
            {
                setSelectionCustomPrompt(0, "Select segments to apply loads to");
            }
            else //vertices
            {
                setSelectionCustomPrompt(0, "Select vertices to apply loads to");
            }
        }

        protected override bool PerformEventCompletionActions()
        {
            var addedNodes = new List<CADNode>();
            // Each selected vertex index on a selected Polyline2DNode becomes its own LineLoadNode
            // built from the template, that polyline and that index; selection keys that are not
            // polylines are skipped.
            if (_loadTemplate is LineLoadNode transverseLoadNode)
            {
                foreach (var v in GetSelectedVertices(0))
                {
                    if (v.Key is Polyline2DNode pl)
                    {
                        foreach (int vInd in v.Value)
                        {
                            addedNodes.Add(new LineLoadNode(transverseLoadNode, new Tuple<Polyline2DNode, int>(pl, vInd), project.Database));
                        }
                    }
                }
            }
            else
            {
                // Selected segments are glued into connected lines using the project's vertex
                // connections, and lines with fewer than two entries are skipped. Each remaining
                // line gets its own clone of the template, which must be a DistributedLoadNode or
                // the cast throws.
                var polyLines = GluePoly.GetNewLinesFromConnectedSegments(GetSelectedSegments(0), project.VertexConnections);
                foreach (var line in polyLines)
                {
                    if (line.Count > 1)
                    {
                        DistributedLoadNode newLoad = (DistributedLoadNode)_loadTemplate.Clone();
                        newLoad.LinearApplicationDefinition.SetOnVertices(line);
                        addedNodes.Add(newLoad);
                    }
                }
            }
            // One action carries all nodes, even when the list is empty; if the ActionManager
            // refuses it, its rule errors are shown and false becomes the completion result.
            AddNodesAction newAction = new AddNodesAction(project as ICAD2DStagedProject, addedNodes, project.Database);
            bool newActionSuccess = project.ActionManager.Do(newAction);
            if (!newActionSuccess)
            {
                ShowErrorMessages(newAction.RuleErrorMessages);
            }

            return newActionSuccess;

        }
    }
}
