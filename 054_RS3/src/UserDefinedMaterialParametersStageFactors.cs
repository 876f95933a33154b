/*
 * Keeps a per-stage list of factors with one entry per user-defined material parameter, each
 * holding the parameter's name and a value of 1. initializeWithMaterial subscribes to change
 * events on a material and on its user-defined data. When that data object is replaced or its
 * parameter list changes, the list is rebuilt from the new names, and any factor values already
 * set are discarded.
 */
using LORRAVIA;
using System.Collections.Generic;

namespace RS3
{
    public class UserDefinedMaterialParametersStageFactors: StageableValues
    {
        List<UserDefinedMaterialData.UserDefinedMaterialParameter> _userDefinedMaterialParameters = new List<UserDefinedMaterialData.UserDefinedMaterialParameter>();
        public UserDefinedMaterialParametersStageFactors() : base()
        {
        }

        public void initializeWithMaterial(MaterialData matData, bool resetParameters)
        {
            // The material-level handler swaps the inner subscription when the user-defined data
            // object is replaced, so factors follow whichever data object the material currently
            // holds.
            matData.PropertyChangedExtended += OnMaterialDataUserDefinedMaterialDataChanged;
            matData.UserDefinedMaterialData.PropertyChangedExtended += OnMaterialDataUserDefinedMaterialDataParametersChanged;
            // With resetParameters false the current list is left as it is, but later replacements
            // of the data or its parameters still rebuild it.
            if (resetParameters)
            {
                initializeUserDefinedMaterialParameters(matData.UserDefinedMaterialData.Parameters);
            }
        }

        void OnMaterialDataUserDefinedMaterialDataChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.Properties.ContainsKey(nameof(MaterialData.UserDefinedMaterialData)))
            {
                var oldModel = (UserDefinedMaterialData)args.OldValue;
                if (oldModel != null)
                {
                    // Unsubscribing stops parameter changes on the discarded data object from
                    // rebuilding this list.
                    oldModel.PropertyChangedExtended -= OnMaterialDataUserDefinedMaterialDataParametersChanged;
                }
                // The list is cleared even when the new model is null, which leaves no factors.
                _userDefinedMaterialParameters.Clear();
                var newModel = (UserDefinedMaterialData)args.NewValue;
                if (newModel != null)
                {
                    newModel.PropertyChangedExtended += OnMaterialDataUserDefinedMaterialDataParametersChanged;
                    initializeUserDefinedMaterialParameters(newModel.Parameters);
                }
            }
        }

        void OnMaterialDataUserDefinedMaterialDataParametersChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.Properties.ContainsKey(nameof(UserDefinedMaterialData.Parameters)))
            {
                // The rebuild uses the list carried by the event rather than reading Parameters
                // again.
                var parameters = (List<UserDefinedMaterialData.UserDefinedMaterialParameter>)args.NewValue;
                initializeUserDefinedMaterialParameters(parameters);
            }
        }

        void initializeUserDefinedMaterialParameters(List<UserDefinedMaterialData.UserDefinedMaterialParameter> parameters) 
        {
            _userDefinedMaterialParameters.Clear();

            // Only names are taken, so parameters A=5 and B=0 become factors A=1 and B=1, and
            // duplicate names give duplicate entries.
            foreach (var i in parameters)
            {
                UserDefinedMaterialData.UserDefinedMaterialParameter temp = new UserDefinedMaterialData.UserDefinedMaterialParameter
                {
                    Name = i.Name,
                    Value = 1
                };

                _userDefinedMaterialParameters.Add(temp);
            }
        }

        /// <summary>
        /// The live list is exposed, so caller edits change the factors directly.
        /// </summary>
        public List<UserDefinedMaterialData.UserDefinedMaterialParameter> UserDefinedMaterialParameters => _userDefinedMaterialParameters;

        public override object Clone()
        {
            // The clone gets the Stage and a new parameter object per factor but subscribes to no
            // material events until initializeWithMaterial is called on it.
            UserDefinedMaterialParametersStageFactors temp = new UserDefinedMaterialParametersStageFactors();

            temp.Stage = Stage;

            foreach (UserDefinedMaterialData.UserDefinedMaterialParameter i in _userDefinedMaterialParameters)
            {
                UserDefinedMaterialData.UserDefinedMaterialParameter tempData = new UserDefinedMaterialData.UserDefinedMaterialParameter(i);
                temp._userDefinedMaterialParameters.Add(tempData);
            }

            return temp;
        }

        public override void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
           
        }

        public override XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            return xElement;
        }
    }
}
