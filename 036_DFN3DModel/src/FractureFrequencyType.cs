/*
 * Lists two fracture-frequency measures: P30, fracture count per volume, and P32, fracture area
 * per volume; e.g. 50 fractures in volume 1000 give P30 0.05.
 */
namespace DFN3DModel
{
    public enum FractureFrequencyType
    {
        [LORRAVIA.DescriptionWithFileLabel("No. Fractures Per Volume", "NumFVol")]
        [System.ComponentModel.DataAnnotations.Display(Name = "P30 = (no. of fractures) / volume")]
        P30_FractureDensity = 0,
        [LORRAVIA.DescriptionWithFileLabel("Area of Fractures Per Volume", "AreaFVol")]
        [System.ComponentModel.DataAnnotations.Display(Name = "P32 = (area of fractures) / volume")]
        P32_FractureIntensity = 1
    }
}
