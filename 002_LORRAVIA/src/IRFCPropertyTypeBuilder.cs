using System;

namespace LORRAVIA
{
    //Helper Interface for the PropertyDef class for custom properties defined in RFCProperties.dll

    public interface IRFCPropertyTypeBuilder
    {
        /// <summary>
        /// Builds the tree from a Type, so no instance is needed.
        /// </summary>
        RFCPropertyTree getTreeForType(Type type);
    }
}
