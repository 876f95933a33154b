/*
 * Holds the three kinds of strength functions an RS3 model can use (discrete, generalized
 * anisotropic and shear-normal) in observable collections, together with the block model data that
 * the anisotropic functions are built on. Each collection property rebuilds itself with one
 * default function whenever its backing field is null, so restoreDefaults only has to null the
 * fields and the next read restores them. Lookups, copying, unit conversion and XML reading and
 * writing all walk the collections in the same order: discrete, then generalized anisotropic, then
 * shear-normal. The block model helpers at the end report whether block model data is present and
 * usable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BlockModel;
using LORRAVIA;

namespace RS3
{
    /// <summary>
    /// A collection of strength function definitions.
    /// </summary>
    public class RS3FunctionLibrary : FunctionLibrary, ISupportBlockModelFunctionLibrary
    {
        /// <summary>
        /// The field initializers have already created each collection, so these steps replace the
        /// contents with exactly one default function of each kind. BlockModelFunction is also set
        /// by now, so the new anisotropic function gets this library's own block model data.
        /// </summary>
        public RS3FunctionLibrary()
        {
            _discreteFunctions.Clear();
            _discreteFunctions.Add(new RS3DiscreteFunctionStrengthFunction());

            _generalizedAnisotropicFunctions.Clear();
            _generalizedAnisotropicFunctions.Add(new GeneralizedAnisotropicStrengthFunction(BlockModelFunction));

            _shearNormalFunctions.Clear();
            _shearNormalFunctions.Add(new RS3ShearNormalStrengthFunction());
        }

        /// <summary>
        /// Builds a library whose collections are new but are filled from other; see copyFrom for
        /// what is carried over.
        /// </summary>
        public RS3FunctionLibrary(RS3FunctionLibrary other) : base()
        {
            copyFrom(other);
        }

        /// <summary>
        /// Every generalized anisotropic function this library creates uses this instance, both the
        /// defaults and those read from XML.
        /// </summary>
        public BlockModelFunctionData BlockModelFunction { get; private set; } = new BlockModelFunctionData(RS3BlockModelDataTypeNamesSingleton.Instance);

        /// <summary>
        /// Nulls the backing fields without raising change notifications. Each collection property
        /// sees the null on its next read and recreates itself with one default function.
        /// </summary>
        public void restoreDefaults()
        {
            _discreteFunctions = null;
            _generalizedAnisotropicFunctions = null;
            _shearNormalFunctions = null;
        }

        /// <summary>
        /// Null, empty or whitespace-only identifiers count as missing without any search.
        /// </summary>
        public bool DoesFunctionExist(string function_id)
        {
            if (string.IsNullOrWhiteSpace(function_id))
                return false;

            return get_index_of_function(function_id, true) != -1;
        }

        /// <summary>
        /// Returns the position of the first function whose UUID matches, searching discrete, then
        /// generalized anisotropic, then shear-normal functions, or -1 when none match. The
        /// position is within whichever collection matched. A result of 0 may therefore mean the
        /// first discrete function or the first shear-normal one, so the index alone does not say
        /// which collection it belongs to.
        /// </summary>
        public int get_index_of_function(string function_id, bool suppress_assert = false)
        {
            // Count is read through the property, which rebuilds a null field, so indexing the
            // field directly inside the loop never meets a null collection.
            for (int i = 0; i < DiscreteFunctions.Count; i++)
            {
                if (_discreteFunctions[i].UUID == function_id)
                    return i;
            }

            for (int i = 0; i < GeneralizedAnisotropicFunctions.Count; i++)
            {
                if (_generalizedAnisotropicFunctions[i].UUID == function_id)
                    return i;
            }

            for (int i = 0; i < ShearNormalFunctions.Count; i++)
            {
                if (_shearNormalFunctions[i].UUID == function_id)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Gives this library new collections holding the same items as other's, so later adds or
        /// removals in one library do not change the other. Reading other's properties also
        /// rebuilds any of other's collections that were nulled. BlockModelFunction and
        /// LoadImprintProperties are left as they are.
        /// </summary>
        public virtual void copyFrom(RS3FunctionLibrary other)
        {
            _discreteFunctions = new System.Collections.ObjectModel.ObservableCollection<DiscreteFunctionStrengthFunction>();
            foreach (DiscreteFunctionStrengthFunction f in other.DiscreteFunctions)
                _discreteFunctions.Add(f);

            _generalizedAnisotropicFunctions = new System.Collections.ObjectModel.ObservableCollection<GeneralizedAnisotropicStrengthFunction>();
            foreach (GeneralizedAnisotropicStrengthFunction f in other.GeneralizedAnisotropicFunctions)
                _generalizedAnisotropicFunctions.Add(f);

            _shearNormalFunctions = new System.Collections.ObjectModel.ObservableCollection<RS3ShearNormalStrengthFunction>();
            foreach (RS3ShearNormalStrengthFunction f in other.ShearNormalFunctions)
                _shearNormalFunctions.Add(f);
        }

        /// <summary>
        /// A null element leaves the library unchanged. A kind is replaced only when its child
        /// element is present and is not the library element itself; otherwise the existing
        /// collection, such as the constructor's defaults, is kept. A present but empty element
        /// yields an empty collection, not a default one.
        /// </summary>
        public override void fromXML(XObjectElement xFunctionLibrary, XDocumentWithMetadata xDoc)
        {
            if (xFunctionLibrary != null)
            {
                xFunctionLibrary.Item("DiscreteFunctionsCount", 0);
                {
                    var xDiscretes = xFunctionLibrary.ObjectElement("DiscreteFunctions");
                    if (xDiscretes != null && !(xDiscretes).Equals(xFunctionLibrary))
                    {
                        DiscreteFunctions = new System.Collections.ObjectModel.ObservableCollection<DiscreteFunctionStrengthFunction>();
                        foreach (XObjectElement xf in xDiscretes.ObjectElements())
                        {
                            // Every discrete entry is read into an
                            // RS3DiscreteFunctionStrengthFunction, whatever type toXML recorded
                            // for it.
                            DiscreteFunctionStrengthFunction f = new RS3DiscreteFunctionStrengthFunction();
                            f.fromXML(xf, xDoc);
                            DiscreteFunctions.Add(f);
                        }
                    }
                }

                xFunctionLibrary.Item("GeneralizedAnisotropicFunctionsCount", 0);
                {
                    var xGenAnis = xFunctionLibrary.ObjectElement("GeneralizedAnisotropicFunctions");
                    if (xGenAnis != null && !(xGenAnis).Equals(xFunctionLibrary))
                    {
                        GeneralizedAnisotropicFunctions = new System.Collections.ObjectModel.ObservableCollection<GeneralizedAnisotropicStrengthFunction>();
                        foreach (XObjectElement xf in xGenAnis.ObjectElements())
                        {
                            // Built with this library's BlockModelFunction before its own data is
                            // read, as the defaults are.
                            GeneralizedAnisotropicStrengthFunction f = new GeneralizedAnisotropicStrengthFunction(BlockModelFunction);
                            f.fromXML(xf, xDoc);
                            GeneralizedAnisotropicFunctions.Add(f);
                        }
                    }
                }

                xFunctionLibrary.Item("ShearNormalFunctionsCount", 0);
                {
                    var xShear = xFunctionLibrary.ObjectElement("ShearNormalFunctions");
                    if (xShear != null && !(xShear).Equals(xFunctionLibrary))
                    {
                        ShearNormalFunctions = new System.Collections.ObjectModel.ObservableCollection<RS3ShearNormalStrengthFunction>();
                        foreach (XObjectElement xf in xShear.ObjectElements())
                        {
                            RS3ShearNormalStrengthFunction f = new RS3ShearNormalStrengthFunction();
                            f.fromXML(xf, xDoc);
                            ShearNormalFunctions.Add(f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes a count item and then a container element for each kind, in the order discrete,
        /// generalized anisotropic, shear-normal. Each function becomes a "one_function" child
        /// tagged with its runtime type. Reading the properties restores any nulled collection
        /// first, so after restoreDefaults one function of each kind is written.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xFunctionLibrary, XDocumentWithMetadata xDoc)
        {
            xFunctionLibrary.Add(new XObjectElement("DiscreteFunctionsCount", typeof(int), DiscreteFunctions.Count));
            XObjectElement xDiscretes = new XObjectElement("DiscreteFunctions", typeof(List<DiscreteFunctionPoints>));
            foreach (DiscreteFunctionStrengthFunction f in DiscreteFunctions)
            {
                xDiscretes.Add(f.toXML(new XObjectElement("one_function", f.GetType()), xDoc));
            }
            xFunctionLibrary.Add(xDiscretes);

            xFunctionLibrary.Add(new XObjectElement("GeneralizedAnisotropicFunctionsCount", typeof(int), GeneralizedAnisotropicFunctions.Count));
            {
                XObjectElement xGenAnis = new XObjectElement("GeneralizedAnisotropicFunctions", typeof(List<GeneralizedAnisotropicPoint>));
                foreach (GeneralizedAnisotropicStrengthFunction f in GeneralizedAnisotropicFunctions)
                {
                    xGenAnis.Add(f.toXML(new XObjectElement("one_function", f.GetType()), xDoc));
                }
                xFunctionLibrary.Add(xGenAnis);

                xFunctionLibrary.Add(new XObjectElement("ShearNormalFunctionsCount", typeof(int), ShearNormalFunctions.Count));
                {
                    XObjectElement xShear = new XObjectElement("ShearNormalFunctions", typeof(List<RS3ShearNormalStrengthFunction>));
                    foreach (RS3ShearNormalStrengthFunction f in ShearNormalFunctions)
                    {
                        xShear.Add(f.toXML(new XObjectElement("one_function", f.GetType()), xDoc));
                    }
                    xFunctionLibrary.Add(xShear);
                }
            }

            return xFunctionLibrary;
        }

        /// <summary>
        /// Passes the unit change on to every function in all three collections. Any collection
        /// that was nulled is rebuilt with its default first.
        /// </summary>
        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            foreach (DiscreteFunctionStrengthFunction func in DiscreteFunctions)
            {
                func.ConvertToUnit(oldUnit, newUnit);
            }
            foreach (GeneralizedAnisotropicStrengthFunction func in GeneralizedAnisotropicFunctions)
            {
                func.ConvertToUnit(oldUnit, newUnit);
            }
            foreach (RS3ShearNormalStrengthFunction func in ShearNormalFunctions)
            {
                func.ConvertToUnit(oldUnit, newUnit);
            }
        }

        private System.Collections.ObjectModel.ObservableCollection<DiscreteFunctionStrengthFunction> _discreteFunctions
            = new System.Collections.ObjectModel.ObservableCollection<DiscreteFunctionStrengthFunction>();

        private System.Collections.ObjectModel.ObservableCollection<RS3ShearNormalStrengthFunction> _shearNormalFunctions
            = new System.Collections.ObjectModel.ObservableCollection<RS3ShearNormalStrengthFunction>();

        private System.Collections.ObjectModel.ObservableCollection<GeneralizedAnisotropicStrengthFunction> _generalizedAnisotropicFunctions
            = new System.Collections.ObjectModel.ObservableCollection<GeneralizedAnisotropicStrengthFunction>();

        /// <summary>
        /// Never returns null: a null field is replaced by a new collection holding one
        /// RS3DiscreteFunctionStrengthFunction. The setter raises PropertyChanged only when a
        /// different collection instance is assigned; changes inside the collection are not
        /// reported here.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<DiscreteFunctionStrengthFunction> DiscreteFunctions
        {
            get
            {
                if (_discreteFunctions == null)
                {
                    _discreteFunctions = new System.Collections.ObjectModel.ObservableCollection<DiscreteFunctionStrengthFunction>();
                    _discreteFunctions.Add(new RS3DiscreteFunctionStrengthFunction());
                }
                return _discreteFunctions;
            }
            set
            {
                if (_discreteFunctions != value)
                {
                    _discreteFunctions = value;
                    RaisePropertyChanged("DiscreteFunctions");
                }
            }
        }

        /// <summary>
        /// Follows the same null-rebuild and notification rules as DiscreteFunctions, with one
        /// RS3ShearNormalStrengthFunction as the default.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<RS3ShearNormalStrengthFunction> ShearNormalFunctions
        {
            get
            {
                if (_shearNormalFunctions == null)
                {
                    _shearNormalFunctions = new System.Collections.ObjectModel.ObservableCollection<RS3ShearNormalStrengthFunction>();
                    _shearNormalFunctions.Add(new RS3ShearNormalStrengthFunction());
                }
                return _shearNormalFunctions;
            }
            set
            {
                if (_shearNormalFunctions != value)
                {
                    _shearNormalFunctions = value;
                    RaisePropertyChanged("ShearNormalFunctions");
                }
            }
        }

        /// <summary>
        /// Follows the same rules as DiscreteFunctions; the default function is built with this
        /// library's BlockModelFunction.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<GeneralizedAnisotropicStrengthFunction> GeneralizedAnisotropicFunctions
        {
            get
            {
                if (_generalizedAnisotropicFunctions == null)
                {
                    _generalizedAnisotropicFunctions = new System.Collections.ObjectModel.ObservableCollection<GeneralizedAnisotropicStrengthFunction>();
                    _generalizedAnisotropicFunctions.Add(new GeneralizedAnisotropicStrengthFunction(BlockModelFunction));
                }
                return _generalizedAnisotropicFunctions;
            }
            set
            {
                if (_generalizedAnisotropicFunctions != value)
                {
                    _generalizedAnisotropicFunctions = value;
                    RaisePropertyChanged("GeneralizedAnisotropicFunctions");
                }
            }
        }

        public List<LoadImprintProperty> LoadImprintProperties { get; set; } = new List<LoadImprintProperty>();

        /// <summary>
        /// Checks if an individual parameter of a cell can be modified, depending 
        /// on if there is a block model applied to the material
        /// </summary>
        public bool IsBlockModelParameterEnabled(BlockModel.DataTypeNameSet.DataTypeName dataType, bool disabled)
        {
            // check if the proj fn library has blockmodel
            if (disabled || (BlockModelFunction?.BlockModelNew?.TryGetDataType(dataType) == null))
                return false;

            // Reached only when the parameter is not disabled and the block model finds the data
            // type. A null BlockModelFunction or BlockModelNew makes the null-conditional chain
            // yield null, so the method returns false.
            return true;
        }

        /// <summary>
        /// True only when block model data exists and reports that it contains blocks.
        /// </summary>
        public bool HasBlockModels()
        {
            return this.BlockModelFunction != null && this.BlockModelFunction.ContainsBlocks;
        }

        /// <summary>
        /// Needs blocks as well as a non-empty material data list; entries without blocks still
        /// give false.
        /// </summary>
        public bool HasBlockModelMatData()
        {
            return HasBlockModels() && this.BlockModelFunction.MatDataList != null && this.BlockModelFunction.MatDataList.Any();
        }
    }
}
