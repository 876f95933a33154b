using System;
using System.Collections.Generic;
using System.ComponentModel;
using LORRAVIA.PropertyDefinitions;
using LORRAVIA.IO.CSV;
namespace LORRAVIA
{
    /// <summary>
    /// Defines the base class for anisotropic points.
    /// </summary>
    public class GeneralizedAnisotropicPoint : PropertyChangedRaiser, IXMLConvertible, IExportablePoint
    {

        #region Dip
        /// <summary>
        /// The static property providers to the dip
        /// </summary>
        protected StandardProvider<Double> _dipStandardProvider = new StandardProvider<double>();

        /// <summary>
        /// GetDip and SetDip work on the standard provider directly, not on whichever provider the
        /// Dip property currently returns.
        /// </summary>
        public double GetDip()
        {
            return _dipStandardProvider.Value;
        }
        public void SetDip(double val)
        {
            _dipStandardProvider.Value = val;
        }

        /// <summary>
        /// A subclass can override GetCurrentDipProvider to return a different provider; this
        /// property does not touch _dipStandardProvider.
        /// </summary>
        [ImportExportProperty(null, "Dip")]
        [DisplayName("Dip")]
        public DynamicProperty<double> Dip
        {
            get
            {
                return GetCurrentDipProvider();
            }

            set
            {
                SetCurrentDipProvider(value);
            }
        }
        /// <summary>
        /// Gets the current (can be dynamically overridded) dip provider.
        /// </summary>
        /// <returns></returns>
        protected virtual DynamicProperty<double> GetCurrentDipProvider()
        {
            return _dip;
        }

        /// <summary>
        /// Sets the current (can be dynamically overrided) dip provider.
        /// </summary>
        /// <param name="d">The sets the provider.</param>
        protected virtual void SetCurrentDipProvider(DynamicProperty<double> d)
        {
            _dip = d;
        }

        /// <summary>
        /// The dynamic property provider for dip.
        /// </summary>
        ///
        protected DynamicProperty<double> _dip = new DynamicProperty<double>();

        #endregion

        #region "Dip Direction"
        /// <summary>
        /// The static property providers to the dip direction
        /// </summary>
        protected StandardProvider<Double> _dipDirectionStandardProvider = new StandardProvider<double>();
        public double GetDipDirection()
        {
            return _dipDirectionStandardProvider.Value;
        }
        public void SetDipDirection(double val)
        {
            _dipDirectionStandardProvider.Value = val;
        }

        /// <summary>
        /// Gets and sets the dynamic property provider of the dip direction.
        /// </summary>
        [ImportExportProperty("Dip Direction", "DipDir")]
        [DisplayName("Dip Direction")]
        public DynamicProperty<double> DipDir
        {
            get
            {
                return GetCurrentDipDirProvider();
            }

            set
            {
                SetCurrentDipDirProvider(value);
            }
        }

        /// <summary>
        /// Gets the current (can be dynamically overridded) dip direction provider.
        /// </summary>
        /// <returns></returns>
        protected virtual DynamicProperty<double> GetCurrentDipDirProvider()
        {
            return _dipDir;
        }

        /// <summary>
        /// Sets the current (can be dynamically overrided) dip provider.
        /// </summary>
        /// <param name="d">The sets the provider.</param>
        protected virtual void SetCurrentDipDirProvider(DynamicProperty<double> d)
        {
            _dipDir = d;
        }

        /// <summary>
        /// The dynamic property provider for dip direction.
        /// </summary>
        ///
        protected DynamicProperty<double> _dipDir = new DynamicProperty<double>();
        #endregion

        /// <summary>
        /// The curvature coefficient A.
        /// </summary>
        [ImportExportProperty(null, "A1")]
        [DisplayName("A")]
        public double A1 { get; set; }
        
        /// <summary>
        /// This must be defined for Abaqus
        /// </summary>
        [DisplayName("A2")]
        public double A2 { get; set; }

        /// <summary>
        /// The curvature coefficient B.
        /// </summary>
        [ImportExportProperty(null, "B1")]
        [DisplayName("B")]
        public double B1 { get; set; }

        /// <summary>
        /// This must be defined for Abaqus
        /// </summary>
        [DisplayName("B2")]
        public double B2 { get; set; }

        /// <summary>
        /// Used to store the surface to which the point belongs to.
        /// </summary>
        public String SurfaceID { get; set; }

        /// <summary>
        /// Used to store the surface to which the point belongs to.
        /// </summary>
        public String SurfaceName { get; set; }

        /// <summary>
        /// Used to store the material of the point.
        /// </summary>
        public String MaterialID { get; set; }

        /// <summary>
        /// Used to store the material of the point.
        /// </summary>
        public String MaterialName { get; set; }

        /// <summary>
        /// Instantiates a default generalized anisotropic point.
        /// </summary>
        public GeneralizedAnisotropicPoint()
        {
            restoreDefault();
        }

        /// <summary>
        /// Clones the anisotropic point
        /// </summary>
        /// <returns>The cloned property data</returns>
        public virtual GeneralizedAnisotropicPoint clone()
        {
            // The clone gets its own DynamicProperty and StandardProvider instances and copies
            // the dip and dip direction values into them.
            GeneralizedAnisotropicPoint copy = new GeneralizedAnisotropicPoint()
            {
                A1 = A1,
                A2 = A2,
                B1 = B1,
                B2 = B2,
                SurfaceID = SurfaceID,
                SurfaceName = SurfaceName,
                MaterialID = MaterialID,
                MaterialName = MaterialName
            };
            copy.SetDip(GetDip());
            copy.SetDipDirection(GetDipDirection());
            return copy;
        }

        /// <summary>
        /// Restores the points default strengths.
        /// </summary>
        public virtual void restoreDefault()
        {
            // New DynamicProperty objects are created on each reset while the standard providers
            // are reused, reset to 0 under the default context, and attached again.
            _dip = new DynamicProperty<double>()
            {
                metaData = new List<MetaData>()
                {
                    new DescriptionMeta()
                    {
                        name = "Dip"
                    }
                }
            };
            _dipStandardProvider.SetUnderDefaultContext(0.0);
            _dip.UpdatedProvider(_dipStandardProvider);
            _dipDir = new DynamicProperty<double>()
            {
                metaData = new List<MetaData>()
                {
                    new DescriptionMeta()
                    {
                        name = "Dip Direction"
                    }
                }
            };
            _dipDirectionStandardProvider.SetUnderDefaultContext(0.0);
            _dipDir.UpdatedProvider(_dipDirectionStandardProvider);
            A1 = 0.0;
            A2 = 0.0;
            B1 = 0.0;
            B2 = 0.0;
            SurfaceID = "";
            SurfaceName = "";
            MaterialID = "";
            MaterialName = "";
        }

        /// <summary>
        /// Loads material properties of the point from an XML document.
        /// </summary>
        /// <param name="xStageFactors">The XML element that stores the properties of the point.</param>
        /// <param name="xDoc">The XML document.</param>
        public virtual void fromXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            // Missing XML items keep the current values, so loading onto a default point leaves
            // absent fields at 0 or empty.
            _dipStandardProvider.Value = xStageFactors.Item("Dip", _dipStandardProvider.Value);
            _dipDirectionStandardProvider.Value = xStageFactors.Item("DipDir", _dipDirectionStandardProvider.Value);
            A1 = xStageFactors.Item("A1", A1);
            A2 = xStageFactors.Item("A2", A2);
            B1 = xStageFactors.Item("B1", B1);
            B2 = xStageFactors.Item("B2", B2);
            SurfaceID = xStageFactors.Item("SurfaceID", SurfaceID);
            SurfaceName = xStageFactors.Item("SurfaceName", SurfaceName);
            MaterialID = xStageFactors.Item("MaterialID", MaterialID);
            MaterialName = xStageFactors.Item("MaterialName", MaterialName);
        }


        /// <summary>
        /// Returns the material properties of the point as an xml element.
        /// </summary>
        /// <param name="xStageFactors">The XML element that stores the properties of the point.</param>
        /// <param name="xDoc">The XML document.</param>
        public virtual XObjectElement toXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {

            // Only the standard provider values are written, not any dynamic override a subclass
            // supplies through Dip or DipDir.
            xStageFactors.Item("Dip", _dipStandardProvider.Value);
            xStageFactors.Item("DipDir", _dipDirectionStandardProvider.Value);
            xStageFactors.Item("A1", A1);
            xStageFactors.Item("A2", A2);
            xStageFactors.Item("B1", B1);
            xStageFactors.Item("B2", B2);
            xStageFactors.Item("SurfaceID", SurfaceID);
            xStageFactors.Item("SurfaceName", SurfaceName);
            xStageFactors.Item("MaterialID", MaterialID);
            xStageFactors.Item("MaterialName", MaterialName);
            return xStageFactors;
        }

        /// <summary>
        /// Converts the units of the current point based on the specified units.
        /// </summary>
        /// <param name="oldUnit">The current units.</param>
        /// <param name="newUnit">The target units.</param>
        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
        }        
        /// <summary>
        /// Gets the extension that will be used when exporting to a CSV file.
        /// </summary>
        /// <returns>Returns the default extension of the CSV file's type</returns>
        public string GetExportFileName()
        {
            return "generalized_anisotropic";
        }

        /// <summary>
        /// The tree lists Dip, DipDir, A1 and B1 only; A2 and B2 are absent here, just as they
        /// carry no ImportExportProperty attribute.
        /// </summary>
        public virtual RFCPropertyTree buildTree()
        {
            RFCPropertyTree root = new RFCPropertyTree("GeneralizedAnisotropicPoint");
            root.AddNodeToRoot("Dip");
            root.AddNodeToRoot("DipDir");
            root.AddNodeToRoot("A1");
            root.AddNodeToRoot("B1");
            return root;
        }
    }
}
