namespace LORRAVIA
{
    public interface IFunctionInquirer
    {
        /// <summary>
        /// check if there is any function with requires to generate a model view (only one model view for every project)
        /// </summary>
        bool InqueryMaterialFunction(IStagedProject proj, out BlockModel.BlockModelMaterialFunctionInformation info);
        /// <summary>
        /// Looks up the material function ID linked to prop within proj and hands it back through
        /// functionID.
        /// </summary>
        bool InqueryMaterialFunctionIDFromProperty(IStagedProject proj, PropertyData prop, out string functionID);

    }
}
