/*
 * Base for one branch of stiffness data that records whether it describes loading or unloading,
 * fixed at construction, and exposes that as a label.
 */
namespace RS3
{
    [LORRAVIA.SubSectionPropertyAttribute("LoadingString", LORRAVIA.SubSectionPropertyAttribute.SectionType.INNER)]
    public class StiffnessData : LORRAVIA.PropertyChangedRaiser
    {
        private bool _isUnloading;
        /// <summary>
        /// Returns "Loading" or "Unloading" from the flag. The class's SubSection attribute carries
        /// this property's name.
        /// </summary>
        public string LoadingString
        {
            get
            {
                if (!_isUnloading)
                {
                    return "Loading";
                }
                else
                {
                    return "Unloading";
                }
            }
        }

        public StiffnessData(bool isUnloading)
        {
            _isUnloading = isUnloading;
        }
    }
}
