using System;

namespace LORRAVIA.PropertyDefinitions
{
    /// <summary>
    /// Whether the block model holds the property (the check is told whether the option is
    /// disabled), and the tooltip shown while it is disabled.
    /// </summary>
    public class BlockModelParamExistsMeta : MetaData
    {
        public bool disabled;
        public Func<bool, bool> blockModelParamExists;
        public string disabledTooltip;
    }
}
