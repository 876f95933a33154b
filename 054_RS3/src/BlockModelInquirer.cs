/*
 * Answers block model queries for a staged project by casting it to RS3Project and reading its
 * block model function and materials library. Each method returns false, or null for the
 * dictionary, when the project is not an RS3Project, so callers must check the result before using
 * any out value.
 */
using BlockModel;
using LORRAVIA;
using System.Collections.Generic;
using System.Linq;

namespace RS3
{
    /// <summary>
    /// Used to inquire RS3 Project object from RFC to be able to get information about block model functions
    /// </summary>
    public class BlockModelInquirer : BlockModel.IPropertyDataInquirer, BlockModel.IFunctionInquirer
    {
        public bool InqueryMaterialFunction(IStagedProject proj, out BlockModelMaterialFunctionInformation info)
        {
            // The out value is set first, so it is null on every false return.
            info = null;
            var project = proj as RS3Project;
            if (project == null)
            {
                return false;
            }

            var funOb = project.PropertyFunctions.BlockModelFunction;
            // The null-conditional checks send a missing function object to the false branch as
            // well; info is built when at least one of the two block model references is present.
            if (funOb?.BlockModel == null && funOb?.BlockModelNew == null)
            {
                return false;
            }

            info = new BlockModelMaterialFunctionInformation(funOb.UUID, funOb.Name, funOb.BlockModel, funOb.BlockModelNew, funOb.Parameters);

            return true;
        }

        public bool InqueryMaterialFunctionIDFromProperty(IStagedProject proj, PropertyData prop, out string functionID)
        {
            // functionID is empty, not null, on every false return.
            functionID = "";
            var project = proj as RS3Project;
            if(project == null)
            {
                return false;
            }

            var materialData = prop as MaterialData;
            // Only materials flagged as block model map to a function; any other property type, or
            // a material without the flag, gives false.
            if (materialData == null || !materialData.IsBlockModel)
            {
                return false;
            }
            // Every block model material yields the same project-wide function id, so the result
            // does not depend on which material was passed.
            functionID = project.PropertyFunctions.BlockModelFunction.UUID;

            return true;
        }

        public Dictionary<string, PropertyData> InquryAllPropertyDataInUniqueID(ICAD3DProject proj)
        {
            var project = proj as RS3Project;
            if (project == null)
            {
                return null;
            }
            var dictionary = new Dictionary<string, PropertyData>();
            foreach (var matdata in project.MaterialsLibrary.OfType<MaterialData>())
            {
                // On duplicate IDs the first material in library order is kept and later ones are
                // ignored, so Add never throws here.
                if (!dictionary.ContainsKey(matdata.ID))
                {
                    dictionary.Add(matdata.ID, matdata);
                }
            }
            return dictionary;
        }
    }
}
