/*
 * Holds a project's strength function lists (shear-normal, c-phi, discrete, undrained vertical
 * stress and generalized anisotropic) along with one block model function, and finds functions by
 * UUID across all of them. Each list property builds a one-element default whenever its field is
 * null, so restoreDefaults only has to null the fields and the next read refills them. copyFrom
 * clones every listed function into fresh collections, while the block model function object is
 * shared between both libraries. fromXML replaces only the lists whose section is present and sets
 * legacy user-defined supports aside by UUID. ApplyLegacyUDSupport later uses those supports to
 * turn a bolt's legacy reference into tensile function points, and toXML writes the five lists
 * back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using LORRAVIA;
using xElem = System.Xml.Linq.XObject;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using System.Xml;
using System.Windows;
using devDept.Eyeshot;
using BlockModel;
using Slide3BlockModel;
using LORRAVIA.UserDefSupport;

namespace Slide3
{
    /// <summary>
    /// SlideFunctionLibrary class that has all functions for the \cite{slide_model}
    /// slide model calculator
    /// <seealso cref="RFC.FunctionLibrary"/>
    /// </summary>
    public class SlideFunctionLibrary : FunctionLibrary, BlockModel.ISupportBlockModelFunctionLibrary
    {
        /// <summary>
        /// Project handed to every GeneralizedAnisotropicStrengthFunction built here. It is set
        /// only by the project constructor and read by that constructor, the lazy getter and
        /// fromXML.
        /// </summary>
        private SlideProject _proj;

        /// <summary>
        /// Held for convenience loading of legacy projects.
        /// </summary>
        private Dictionary<string, UserDefinedSupport> _legacyUDSupports;

        /// <summary>
        /// A list field can be null after restoreDefaults or after null is assigned to its
        /// property. Code outside the getters should read the matching property, which rebuilds a
        /// one-element default list.
        /// </summary>
        private ObservableCollection<ShearNormalStrengthFunction> _shearNormalFunctions = new ObservableCollection<ShearNormalStrengthFunction>();
        private ObservableCollection<CPhiStrengthFunction> _cPhiFunctions = new ObservableCollection<CPhiStrengthFunction>();
        private ObservableCollection<DiscreteFunctionStrengthFunction> _discreteFunctions = new ObservableCollection<DiscreteFunctionStrengthFunction>();
        private ObservableCollection<GeneralizedAnisotropicStrengthFunction> _generalizedAnisotropicFunctions = new ObservableCollection<GeneralizedAnisotropicStrengthFunction>();
        private ObservableCollection<UndrainedVerticalStressStrengthFunction> _undrainedVerticalStressFunctions = new ObservableCollection<UndrainedVerticalStressStrengthFunction>();
        /// <summary>
        /// HasBlockModels reads this field directly, so while it is null that method reports false
        /// instead of creating a new function.
        /// </summary>
        private BlockModelFunctionData _blockModelFunction = new BlockModelFunctionData(Slide3BlockModelDataTypeNamesSingleton.Instance);

        /// <summary>
        /// Every list starts with exactly one default function. The Clear calls empty the
        /// collections made by the field initializers, so each list ends with a count of one.
        /// </summary>
        public SlideFunctionLibrary(SlideProject proj)
        {
            _proj = proj;
            _shearNormalFunctions.Clear();
            _shearNormalFunctions.Add(new ShearNormalStrengthFunction());
            _cPhiFunctions.Clear();
            _cPhiFunctions.Add(new CPhiStrengthFunction());
            _undrainedVerticalStressFunctions.Clear();
            _undrainedVerticalStressFunctions.Add(new UndrainedVerticalStressStrengthFunction());
            _discreteFunctions.Clear();
            // The discrete default is the Slide3 subtype, the same type that fromXML and the lazy
            // getter create.
            _discreteFunctions.Add(new Slide3DiscreteFunctionStrengthFunction());
            _generalizedAnisotropicFunctions.Clear();
            // The default generalized anisotropic function is built from the project passed in
            // here.
            _generalizedAnisotropicFunctions.Add(new GeneralizedAnisotropicStrengthFunction(proj));
            // Replaces the block model function made by the field initializer with a fresh one of
            // the same kind.
            _blockModelFunction = new BlockModelFunctionData(Slide3BlockModelDataTypeNamesSingleton.Instance);
        }

        /// <summary>
        /// copy constructor.                     
        /// </summary>
        public SlideFunctionLibrary(SlideFunctionLibrary other)
        {
            // Takes copies of the source's functions, so the new library has no project of its own
            // and gets one only through this copy.
            copyFrom(other);
        }        

        /// <summary>
        /// Nulls every list and the block model function without raising change notifications. Each
        /// property getter then rebuilds its default on the next read, and _legacyUDSupports is
        /// left as it was.
        /// </summary>
        public void restoreDefaults()
        {            
            _shearNormalFunctions = null;
            _cPhiFunctions = null;
            _discreteFunctions = null;
            _undrainedVerticalStressFunctions = null;
            _generalizedAnisotropicFunctions = null;
            _blockModelFunction = null;            
        }
        /// <summary>
        /// A null or blank ID is rejected before any search. Otherwise the result is true when any
        /// list or the block model function has a matching UUID.
        /// </summary>
        public bool DoesFunctionExist(string function_id)
        {
            if (string.IsNullOrWhiteSpace(function_id))
                return false;

            return get_index_of_function(function_id, true) != -1;
        }

        /// <summary>
        /// Returns the position within the first list that matches, searching shear-normal, c-phi,
        /// discrete, undrained, generalized anisotropic and then the block model. Positions from
        /// different lists overlap: an ID on the second c-phi function and an ID on the second
        /// discrete function both give 1. The -1 result is the only one that means no match.
        /// </summary>
        public int get_index_of_function(string function_id, bool suppress_assert = false)
        {
            // Reads the properties and not the fields, so after restoreDefaults each list is
            // rebuilt before the search.
            for (int i = 0; i < ShearNormalFunctions.Count; i++)
            {
                // String == is an ordinal comparison, so an ID must match exactly, including case.
                // If two lists hold the same UUID, the earlier list in this order wins.
                if (ShearNormalFunctions[i].UUID == function_id) return i;
            }
            for (int i = 0; i < CPhiFunctions.Count; i++)
            {
                if (CPhiFunctions[i].UUID == function_id) return i;
            }
            for (int i = 0; i < DiscreteFunctions.Count; i++)
            {
                if (DiscreteFunctions[i].UUID == function_id) return i;
            }
            for (int i = 0; i < UndrainedVerticalStressFunctions.Count; i++)
            {
                if (UndrainedVerticalStressFunctions[i].UUID == function_id) return i;
            }
            for (int i = 0; i < GeneralizedAnisotropicFunctions.Count; i++)
            {
                if (GeneralizedAnisotropicFunctions[i].UUID == function_id) return i;
            }
            // The block model function is a single item, so a match on it is always reported at
            // position 0.
            if (BlockModelFunction.UUID == function_id) return 0;

            return -1;
        }

        /// <summary>
        /// copyFrom for deep copy
        /// </summary>
        /// <param name="other">mainly for undo/restore operations</param>
        public virtual void copyFrom(SlideFunctionLibrary other)
        {
            // Each list becomes a new collection of clones, so adding or removing functions in
            // either library leaves the other's lists unchanged. Reading other through its
            // properties first fills any null list in other with its default. Neither _proj nor
            // _legacyUDSupports is copied.
            _shearNormalFunctions = new ObservableCollection<ShearNormalStrengthFunction>();
            foreach (ShearNormalStrengthFunction function in other.ShearNormalFunctions)
            {
                // The cast recovers the element type from clone's result. The same pattern repeats
                // for each list below.
                _shearNormalFunctions.Add((ShearNormalStrengthFunction)function.clone());
            }
            _cPhiFunctions = new ObservableCollection<CPhiStrengthFunction>();
            foreach (CPhiStrengthFunction function in other.CPhiFunctions)
            {
                _cPhiFunctions.Add((CPhiStrengthFunction)function.clone());
            }
            _undrainedVerticalStressFunctions = new ObservableCollection<UndrainedVerticalStressStrengthFunction>();
            foreach (UndrainedVerticalStressStrengthFunction function in other.UndrainedVerticalStressFunctions)
            {
                _undrainedVerticalStressFunctions.Add((UndrainedVerticalStressStrengthFunction)function.clone());
            }
            _discreteFunctions = new ObservableCollection<DiscreteFunctionStrengthFunction>();
            foreach (DiscreteFunctionStrengthFunction function in other.DiscreteFunctions)
            {
                _discreteFunctions.Add((DiscreteFunctionStrengthFunction)function.clone());
            }
            _generalizedAnisotropicFunctions = new ObservableCollection<GeneralizedAnisotropicStrengthFunction>();
            foreach (GeneralizedAnisotropicStrengthFunction function in other.GeneralizedAnisotropicFunctions)
            {
                _generalizedAnisotropicFunctions.Add((GeneralizedAnisotropicStrengthFunction)function.clone());
            }
            // Shared, not cloned: its clone copies only the ID, name and define type, not the block
            // model.
            _blockModelFunction = other.BlockModelFunction;
        }

        /// <summary>
        /// Finds each section by name, and a section that is not there leaves the current list
        /// untouched. For example, a file holding only CPhiFunctions keeps the constructor's one
        /// default shear-normal function. The nested braces only scope each section's locals.
        /// </summary>
        public override void fromXML(XObjectElement xFunctionLibrary, XDocumentWithMetadata xDoc)
        {
            // A null element leaves the whole library unchanged.
            if (null == xFunctionLibrary) return;
            int shearNormalFuncCnt = xFunctionLibrary.Item("ShearNormalFunctionsCount", 0);
            XObjectElement xShearNorms = xFunctionLibrary.ObjectElement("ShearNormalFunctions");
            // The Equals test skips a section when the lookup returns the library element itself
            // rather than a child.
            if (null != xShearNorms
                && !xShearNorms.Equals(xFunctionLibrary))
            {
                // Assigning through the property swaps in a new collection and raises the change
                // notification before any function is read into it. The new list then holds
                // exactly the functions in the file, so an empty section yields an empty list.
                ShearNormalFunctions = new ObservableCollection<ShearNormalStrengthFunction>();
                // Functions are added in the order their elements appear.
                foreach (XObjectElement xShearNorm in xShearNorms.ObjectElements())
                {
                    ShearNormalStrengthFunction a_function = new ShearNormalStrengthFunction();
                    a_function.fromXML(xShearNorm, xDoc);
                    ShearNormalFunctions.Add(a_function);
                }
            }
            {
                int cPhiFuncCnt = xFunctionLibrary.Item("CPhiFunctionsCount", 0);
                XObjectElement xCPhi = xFunctionLibrary.ObjectElement("CPhiFunctions");
                if (null != xCPhi
                    && !xCPhi.Equals(xFunctionLibrary))
                {
                    CPhiFunctions = new ObservableCollection<CPhiStrengthFunction>();
                    foreach (XObjectElement xCPhiPoints in xCPhi.ObjectElements())
                    {
                        CPhiStrengthFunction a_function = new CPhiStrengthFunction();
                        a_function.fromXML(xCPhiPoints, xDoc);
                        CPhiFunctions.Add(a_function);
                    }
                }
                {
                    int anisotropicFuncCnt = xFunctionLibrary.Item("UndrainedVerticalStressFunctionsCount", 0);
                    XObjectElement xUndrainedVerticalStress = xFunctionLibrary.ObjectElement("UndrainedVerticalStressFunctions");
                    if (null != xUndrainedVerticalStress
                        && !xUndrainedVerticalStress.Equals(xFunctionLibrary))
                    {
                        UndrainedVerticalStressFunctions = new ObservableCollection<UndrainedVerticalStressStrengthFunction>();
                        foreach (XObjectElement xUndrainedVerticalStressPoints in xUndrainedVerticalStress.ObjectElements())
                        {
                            UndrainedVerticalStressStrengthFunction a_function = new UndrainedVerticalStressStrengthFunction();
                            a_function.fromXML(xUndrainedVerticalStressPoints, xDoc);
                            UndrainedVerticalStressFunctions.Add(a_function);
                        }
                    }
                    {
                        int discreteFuncCnt = xFunctionLibrary.Item("DiscreteFunctionsCount", 0);
                        XObjectElement xDisc = xFunctionLibrary.ObjectElement("DiscreteFunctions");
                        if (null != xDisc
                            && !xDisc.Equals(xFunctionLibrary))
                        {
                            DiscreteFunctions = new ObservableCollection<DiscreteFunctionStrengthFunction>();
                            foreach (XObjectElement xDP in xDisc.ObjectElements())
                            {
                                // Discrete functions are always read as the Slide3 subtype,
                                // whatever type the element records.
                                DiscreteFunctionStrengthFunction a_function = new Slide3DiscreteFunctionStrengthFunction();
                                a_function.fromXML(xDP, xDoc);
                                DiscreteFunctions.Add(a_function);
                            }
                        }
                        {
                            int generalizedAnisotropicFuncCnt = xFunctionLibrary.Item("GeneralizedAnisotropicFunctionsCount", 0);
                            XObjectElement xGeneralizedAnisotropic = xFunctionLibrary.ObjectElement("GeneralizedAnisotropicFunctions");
                            if (null != xGeneralizedAnisotropic
                                && !xGeneralizedAnisotropic.Equals(xFunctionLibrary))
                            {
                                GeneralizedAnisotropicFunctions = new ObservableCollection<GeneralizedAnisotropicStrengthFunction>();
                                foreach (XObjectElement xGeneralizedAnisotropicPoints in xGeneralizedAnisotropic.ObjectElements())
                                {
                                    // Built with _proj, which is null when this library came from
                                    // the copy constructor.
                                    GeneralizedAnisotropicStrengthFunction a_function = new GeneralizedAnisotropicStrengthFunction(_proj);
                                    a_function.fromXML(xGeneralizedAnisotropicPoints, xDoc);
                                    GeneralizedAnisotropicFunctions.Add(a_function);
                                }
                            }

                            {
                                // Legacy user-defined supports go into a separate dictionary for
                                // ApplyLegacyUDSupport rather than into any function list.
                                int cntLegacy = xFunctionLibrary.Item("UserDefinedSupportCount", 0);
                                XObjectElement xLegacySupports = xFunctionLibrary.ObjectElement("UserDefinedSupports");
                                if (null != xLegacySupports
                                    && !xLegacySupports.Equals(xFunctionLibrary))
                                {
                                    // A new dictionary replaces any earlier one, so only the
                                    // supports from the latest load are kept.
                                    _legacyUDSupports = new Dictionary<string, UserDefinedSupport>();
                                    foreach (var xSupport in xLegacySupports.ObjectElements())
                                    {
                                        UserDefinedSupport aSupport = new UserDefinedSupport();
                                        aSupport.fromXML(xSupport, xDoc);
                                        // Keyed by each support's UUID. A repeated UUID makes
                                        // Dictionary.Add throw ArgumentException, which ends the
                                        // load part way through.
                                        _legacyUDSupports.Add(aSupport.UUID, aSupport);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Writes each of the five lists as a count element followed by a container of one_function
        /// elements, each typed by the function's runtime type. The order is shear-normal, c-phi,
        /// undrained, discrete, then generalized anisotropic. fromXML looks sections up by name, so
        /// it does not depend on this order. Reading through the properties means a null list is
        /// written as its one default function.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xFunctionLibrary, XDocumentWithMetadata xDoc)
        {
            xFunctionLibrary.Add(new XObjectElement("ShearNormalFunctionsCount", typeof(int), ShearNormalFunctions.Count));
            XObjectElement xShearNorm = new XObjectElement("ShearNormalFunctions", typeof(List<ShearNormalPoints>));
            foreach (ShearNormalStrengthFunction a_shear_norm in ShearNormalFunctions)
            {
                // Each function fills the new element passed to it, and the returned element is
                // added to the container.
                xShearNorm.Add(a_shear_norm.toXML(new XObjectElement("one_function", a_shear_norm.GetType()), xDoc));
            }
            xFunctionLibrary.Add(xShearNorm);

            xFunctionLibrary.Add(new XObjectElement("CPhiFunctionsCount", typeof(int), CPhiFunctions.Count));
            XObjectElement xCPhipts = new XObjectElement("CPhiFunctions", typeof(List<CPhiPoints>));
            foreach (CPhiStrengthFunction a_cphi in CPhiFunctions)
            {
                xCPhipts.Add(a_cphi.toXML(new XObjectElement("one_function", a_cphi.GetType()), xDoc));
            }
            xFunctionLibrary.Add(xCPhipts);

            xFunctionLibrary.Add(new XObjectElement("UndrainedVerticalStressFunctionsCount", typeof(int), UndrainedVerticalStressFunctions.Count));
            XObjectElement xUndrainedVerticalStress = new XObjectElement("UndrainedVerticalStressFunctions", typeof(List<UndrainedVerticalStressPoints>));
            foreach (UndrainedVerticalStressStrengthFunction a_function in UndrainedVerticalStressFunctions)
            {
                xUndrainedVerticalStress.Add(a_function.toXML(new XObjectElement("one_function", a_function.GetType()), xDoc));
            }
            xFunctionLibrary.Add(xUndrainedVerticalStress);

            xFunctionLibrary.Add(new XObjectElement("DiscreteFunctionsCount", typeof(int), DiscreteFunctions.Count));
            XObjectElement xDiscreteFunc = new XObjectElement("DiscreteFunctions", typeof(List<DiscreteFunctionPoints>));
            foreach (DiscreteFunctionStrengthFunction a_func in DiscreteFunctions)
            {
                xDiscreteFunc.Add(a_func.toXML(new XObjectElement("one_function", a_func.GetType()), xDoc));
            }
            xFunctionLibrary.Add(xDiscreteFunc);

            xFunctionLibrary.Add(new XObjectElement("GeneralizedAnisotropicFunctionsCount", typeof(int), GeneralizedAnisotropicFunctions.Count));
            XObjectElement xAnis = new XObjectElement("GeneralizedAnisotropicFunctions", typeof(List<GeneralizedAnisotropicPoint>));
            foreach (GeneralizedAnisotropicStrengthFunction a_func in GeneralizedAnisotropicFunctions)
            {
                xAnis.Add(a_func.toXML(new XObjectElement("one_function", a_func.GetType()), xDoc));

            }
            xFunctionLibrary.Add(xAnis);

            return xFunctionLibrary;
        }

        /// <summary>
        /// Passes both units unchanged to every function in the five lists; each function does its
        /// own conversion.
        /// </summary>
        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            foreach (ShearNormalStrengthFunction function in ShearNormalFunctions)
            {
                function.ConvertToUnit(oldUnit, newUnit);
            }
            foreach (CPhiStrengthFunction function in CPhiFunctions)
            {
                function.ConvertToUnit(oldUnit, newUnit);
            }
            foreach (DiscreteFunctionStrengthFunction function in DiscreteFunctions)
            {
                function.ConvertToUnit(oldUnit, newUnit);
            }
            foreach (UndrainedVerticalStressStrengthFunction function in UndrainedVerticalStressFunctions)
            {
                function.ConvertToUnit(oldUnit, newUnit);
            }
            foreach (GeneralizedAnisotropicStrengthFunction function in GeneralizedAnisotropicFunctions)
            {
                function.ConvertToUnit(oldUnit, newUnit);
            }
        }

        #region Public Class Properties        

        /// <summary>
        /// The getter never returns null: a null field is replaced by a new list holding one
        /// default function, without a change notification. The setter notifies only when the
        /// reference changes. Assigning null is allowed, because the next read rebuilds the
        /// default.
        /// </summary>
        public ObservableCollection<ShearNormalStrengthFunction> ShearNormalFunctions
        {
            get
            {
                if (null == _shearNormalFunctions)
                {
                    _shearNormalFunctions = new ObservableCollection<ShearNormalStrengthFunction>();
                    _shearNormalFunctions.Add(new ShearNormalStrengthFunction());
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
        /// Follows the same lazy-default and notify-on-change rules as ShearNormalFunctions.
        /// </summary>
        public ObservableCollection<CPhiStrengthFunction> CPhiFunctions
        {
            get
            {
                if (null == _cPhiFunctions)
                {
                    _cPhiFunctions = new ObservableCollection<CPhiStrengthFunction>();
                    _cPhiFunctions.Add(new CPhiStrengthFunction());
                }
                return _cPhiFunctions;
            }
            set
            {
                if (_cPhiFunctions != value)
                {
                    _cPhiFunctions = value;
                    RaisePropertyChanged("CPhiFunctions");
                }
            }
        }

        /// <summary>
        /// Same rules, except that the default element is a Slide3DiscreteFunctionStrengthFunction.
        /// </summary>
        public ObservableCollection<DiscreteFunctionStrengthFunction> DiscreteFunctions
        {
            get
            {
                if (_discreteFunctions == null)
                {
                    _discreteFunctions = new ObservableCollection<DiscreteFunctionStrengthFunction>();
                    _discreteFunctions.Add(new Slide3DiscreteFunctionStrengthFunction());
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
        /// Same rules, except that the default is built with _proj, which may be null.
        /// </summary>
        public ObservableCollection<GeneralizedAnisotropicStrengthFunction> GeneralizedAnisotropicFunctions
        {
            get
            {
                if (null == _generalizedAnisotropicFunctions)
                {
                    _generalizedAnisotropicFunctions = new ObservableCollection<GeneralizedAnisotropicStrengthFunction>();
                    _generalizedAnisotropicFunctions.Add(new GeneralizedAnisotropicStrengthFunction(_proj));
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

        /// <summary>
        /// Same lazy-default and notify-on-change rules as the other lists.
        /// </summary>
        public ObservableCollection<UndrainedVerticalStressStrengthFunction> UndrainedVerticalStressFunctions
        {
            get
            {
                if (null == _undrainedVerticalStressFunctions)
                {
                    _undrainedVerticalStressFunctions = new ObservableCollection<UndrainedVerticalStressStrengthFunction>();
                    _undrainedVerticalStressFunctions.Add(new UndrainedVerticalStressStrengthFunction());
                }
                return _undrainedVerticalStressFunctions;
            }
            set
            {
                if (_undrainedVerticalStressFunctions != value)
                {
                    _undrainedVerticalStressFunctions = value;
                    RaisePropertyChanged("UndrainedVerticalStressFunctions");
                }
            }
        }

        /// <summary>
        /// The getter creates a fresh block model function whenever the field is null, and the
        /// setter notifies only on a reference change.
        /// </summary>
        public BlockModelFunctionData BlockModelFunction
        {
            get {
                if (null == _blockModelFunction)
                {
                    _blockModelFunction = new BlockModelFunctionData(Slide3BlockModelDataTypeNamesSingleton.Instance);
                }
                return _blockModelFunction;
            }
            set
            {
                if (_blockModelFunction != value)
                {
                    _blockModelFunction = value;
                    RaisePropertyChanged("BlockModelFunction");
                }
            }
        }
        #endregion
        #region Public Class Methods
        /// <summary>
        /// Checks the field rather than the property, so asking does not create a block model
        /// function. It returns false after restoreDefaults until BlockModelFunction is read again.
        /// </summary>
        public bool HasBlockModels()
        {
            return null != _blockModelFunction && _blockModelFunction.ContainsBlocks;
        }

        public bool HasBlockModelMatData()
        {
            // HasBlockModels runs first, so the property reads that follow find the field already
            // set. A null or empty MatDataList gives false.
            return HasBlockModels() && BlockModelFunction.MatDataList != null && BlockModelFunction.MatDataList.Any();
        }

        /// <summary>
        /// Returns the first discrete function whose UUID equals func_id, or null when none does.
        /// The query runs once for Any and again for First.
        /// </summary>
        public DiscreteFunctionStrengthFunction GetDiscreteFunctionByID(string func_id)
        {
            var disFuncResults = (from fun in DiscreteFunctions where fun.UUID == func_id select fun);
            if (!disFuncResults.Any())
            {
                return null;
            }
            return disFuncResults.First();
        }

        /// <summary>
        /// Older format applies a user defined support within the bolt rather
        /// than as a unique piece of data.  To maintain backwards compatibility
        /// we translate this into the newer format.
        /// </summary>
        /// <param name="bolt"></param>
        public void ApplyLegacyUDSupport(SlideUserDefinedBolt bolt)
        {
            // Needs fromXML to have loaded a UserDefinedSupports section first, since
            // _legacyUDSupports is created only there. A bolt whose legacy name matches no stored
            // support is left unchanged.
            if (null != bolt && bolt.LegacyUserDefinedFunction != String.Empty)
            {
                if (_legacyUDSupports.ContainsKey(bolt.LegacyUserDefinedFunction))
                {
                    var udSupport = _legacyUDSupports[bolt.LegacyUserDefinedFunction];

                    // On a match, the bolt's tensile capacity switches to a function definition
                    // before its points are replaced.
                    bolt.Tensile.ConsiderCapacityType = true;
                    bolt.Tensile.DefType = SlideFailureType.eDefinitionType.FUNCTION;
                    // The bolt gets its own copy of the legacy support's points, as support
                    // function points.
                    bolt.Tensile.functionPoints = new DelayedObservableCollection<LORRAVIA.UserDefSupport.UserDefSupportPoints>(
                        udSupport.DataPoints.Select(p => new LORRAVIA.UserDefSupport.UserDefSupportPoints { Distance = p.Distance, Capacity = p.Capacity }));
                }
            }
        }
        #endregion

    }
}
