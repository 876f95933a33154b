/*
 * Lists the end conditions a DFN can take, each with a display name and a file label such as
 * "Open_At_Contacts"; explicit numbers fix each integer value.
 */
namespace DFN3DModel
{
    public enum EndConditionType
    {
        [LORRAVIA.DescriptionWithFileLabel("All Closed", "All_Closed")]
        [System.ComponentModel.DataAnnotations.Display(Name = "All Closed")]
        ALL_CLOSED = 0,
        [LORRAVIA.DescriptionWithFileLabel("All Open", "All_Open")]
        [System.ComponentModel.DataAnnotations.Display(Name = "All Open")]
        ALL_OPEN = 1,
        [LORRAVIA.DescriptionWithFileLabel("Open At Contacts", "Open_At_Contacts")]
        [System.ComponentModel.DataAnnotations.Display(Name = "Open At Contacts")]
        OPEN_AT_CONTACTS = 2
    }
}
