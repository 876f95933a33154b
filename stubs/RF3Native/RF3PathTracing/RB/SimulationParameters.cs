// Stand-in for RF3PathTracing::RB::SimulationParameters, the rigid-body simulation settings of the
// RF3 engine (native, not to be had): the largest time step the wrapper reads and writes.
namespace RF3PathTracing.RB
{
    public struct SimulationParameters
    {
        public double max_dt;
    }
}
