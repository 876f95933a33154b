using LORRAVIA;

namespace RS3
{
    public partial class PlanarSectionRS2Exporter : PlanarSectionExporter
    {
    }
}
