/*
 * Lists the displacement states of an axis: free, displaced or fixed, numbered 0 to 2.
 */
namespace LORRAVIA {
    public enum  DisplacementAxisType{
        [DescriptionWithFileLabel("Free", "Free")]
        FREE=0,
        [DescriptionWithFileLabel("Displaced", "Displaced")]
        DISPLACEMENT =1,
        [DescriptionWithFileLabel("Fixed", "Fixed")]
        FIXED =2,
    };
}
