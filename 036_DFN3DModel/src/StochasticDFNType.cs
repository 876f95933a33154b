/*
 * Lists the stochastic DFN generation types, numbered 0 to 4, each with a display name and a file
 * label; the label differs from the description only for Cross Jointed, stored as "Cross_Jointed".
 */
using System.Threading.Tasks;

namespace DFN3DModel
{
    public enum StochasticDFNType
    {
        [LORRAVIA.DescriptionWithFileLabel("Parallel", "Parallel")]
        [System.ComponentModel.DataAnnotations.Display(Name = "Parallel")]
        PARALLEL = 0,
        [LORRAVIA.DescriptionWithFileLabel("Cross Jointed", "Cross_Jointed")]
        [System.ComponentModel.DataAnnotations.Display(Name = "Cross Jointed")]
        CROSS_JOINTED = 1,
        [LORRAVIA.DescriptionWithFileLabel("Baecher", "Baecher")]
        [System.ComponentModel.DataAnnotations.Display(Name = "Baecher")]
        BAECHER = 2,
        [LORRAVIA.DescriptionWithFileLabel("Veneziano", "Veneziano")]
        [System.ComponentModel.DataAnnotations.Display(Name = "Veneziano")]
        VENEZIANO = 3,
        [LORRAVIA.DescriptionWithFileLabel("Voronoi", "Voronoi")]
        [System.ComponentModel.DataAnnotations.Display(Name = "Voronoi")]
        VORONOI = 4
    }
}
