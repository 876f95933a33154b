namespace Slide3
{
    /// <summary>
    /// Class to store material information for a block that is
    /// a verified point
    /// </summary>
    public class BlockPointVerifiedPoint
    {
        /// <summary>
        /// Number that describes the material UID
        /// </summary>
        private string m_material;

        /// <summary>
        /// Constructor. Sets description of material to an empty string
        /// </summary>
        public BlockPointVerifiedPoint()
        {
            // An empty string stands for "no material", which matches the empty-UID filtering used
            // when material lists are built.
            m_material = string.Empty;
        }

        /// <summary>
        /// Returns the number that represents the material UID
        /// </summary>
        /// <returns>number corresponding to material UID</returns>
        public string GetMaterial()
        {
            return m_material;
        }

        /// <summary>
        /// Sets the material/material UID
        /// </summary>
        /// <param name="mat">material UID to use</param>
        public void SetMaterial(string mat)
        {
            // The value is stored as given, with no check; null is accepted.
            m_material = mat;
        }
    }
}
