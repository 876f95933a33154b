/*
 * Builds the view models and type descriptors that the 2D CAD view uses for boundary applications.
 * Each boundary application view model adds exactly one entity to ViewedEntities when it is
 * constructed, and a subclass supplies that entity through constructApplicationEntity.
 * BoundaryTypeHelper groups a display name, an icon name, the node type to create and any DXF
 * layers into one record. NO_ASSIGNMENT is a shared instance with a null node type.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using SimpleDXF;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    /// <summary>
    /// Represents a boundary application (such as zone, constraint, etc)
    /// </summary>
    public abstract class BoundaryApplicationNodeViewModel : CAD2DNodeViewModel {
        //Type of boundary application
        protected BoundaryApplicationNode _boundaryApplicationNode => (BoundaryApplicationNode)Node;
        /// <summary>
        /// The abstract constructApplicationEntity is called from this base constructor, so the
        /// override runs before the subclass constructor body and must not depend on fields that
        /// body sets.
        /// </summary>
        public BoundaryApplicationNodeViewModel(BoundaryApplicationNode node, CAD2DViewContext context) : base(node, context) {
            ViewedEntities.Add(constructApplicationEntity());
            ViewedEntities.ForceNotification();
        }

        protected abstract BoundaryApplicationEntity constructApplicationEntity();

    }

    /// <summary>
    /// Internal helper class.
    /// </summary>
    public class BoundaryTypeHelper
    {
        public BoundaryTypeHelper(string name, string icon, Type nodeType)
        {
            boundaryTypeName = name;
            boundaryTypeIcon = icon;
            nodeTypeToCreate = nodeType;
        }

        /// <summary>
        /// Copies each params entry into dxfLayer in order; with no layers passed, the list stays
        /// empty, as with the three-argument constructor.
        /// </summary>
        public BoundaryTypeHelper(string name, string icon, Type nodeType, params DxfHelper.legacyDXFStrings[] dxflayers)
        {
            boundaryTypeName = name;
            boundaryTypeIcon = icon;
            nodeTypeToCreate = nodeType;
            for (int i = 0; i < dxflayers.Length; i++)
            {
                dxfLayer.Add(dxflayers[i]);
            }
        }
       

        public string boundaryTypeName { get; set; }
        public string boundaryTypeIcon { get; set; }

        /// <summary>
        /// Returns a new 16-size IconExtension on every read, built from the current
        /// boundaryTypeIcon.
        /// </summary>
        public IconExtension boundaryTypeIconExtension => new IconExtension(boundaryTypeIcon,16);

        public Type nodeTypeToCreate { get; set;  }

        public List<DxfHelper.legacyDXFStrings> dxfLayer { get; set; } = new List<DxfHelper.legacyDXFStrings>();

        /// <summary>
        /// A shared instance whose icon is empty and whose nodeTypeToCreate is null, so it names no
        /// node type to create.
        /// </summary>
        public static readonly BoundaryTypeHelper NO_ASSIGNMENT = new BoundaryTypeHelper("Not Assigned","", null);
    }
}
