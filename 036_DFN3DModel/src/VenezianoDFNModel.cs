using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

using Tooler;
using LORRAVIA;
using devDept.Geometry;
using devDept.Eyeshot.Entities;

namespace DFN3DModel
{
	/// <summary>
	/// Stochastic DFNModel (SubType of DFNModel).
	/// </summary>
	public class VenezianoDFNModel : StochasticDFNModel
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of VenezianoDFNModel.
		/// For instantiation of empty object only
		/// </summary>
		/// <param name="parent">Reference to this object's parent Model</param>
		/// <param name="name">Name</param>
		public VenezianoDFNModel(DFNSetModel parent, string name) :
			base(parent, name, "VenezianoModel")
		{
		}

		/// <summary>
		/// Initializes a new copy instance of VenezianoDFNModel from the parameter object
		/// </summary>
		/// <param name="parent">Reference to this object's parent Model</param>
		/// <param name="d">DFNModel</param>
		public VenezianoDFNModel(DFNSetModel parent, VenezianoDFNModel d) :
			base(parent, d)
		{
			// The base copy constructor copied only name and file label; this copies the rest.
			CloneData(d);
		}

		/// <summary>
		/// Initializes a new copy instance of VenezianoDFNModel from the parameter object and includes a new id (name) for the object.
		/// </summary>
		/// <param name="parent">Reference to this object's parent Model</param>
		/// <param name="d">Reference to the main model</param>
		/// <param name="id">Id (reference name) tag for the new object</param>
		public VenezianoDFNModel(DFNSetModel parent, VenezianoDFNModel d, string id) :
			this(parent, d)
		{
			// Change the ID if provided
			base.ID = id;
		}
		#endregion /// Constructors

		#region Public properties

		/// <summary>
		/// Returns the type of the current StochasticDFN
		/// </summary>
		public override StochasticDFNType StochasticType {
			get {
				return StochasticDFNType.VENEZIANO;
			}
		}

		#endregion /// Public properties

		#region Public functions

		/// <summary>
		/// No Veneziano-specific update is performed; the four overrides are empty.
		/// </summary>
		public override void UpdateProperties()
		{
		}

		public override void UpdateGeometry()
		{
		}

		public override void RefreshGeometry()
		{
		}

		public override void TruncateGeometry()
		{
		}

		#endregion /// Public functions

		#region Clone

		/// <summary>
		/// Builds from name only, then copies data, so the clone attaches to parent_model with an
		/// outer box taken from that parent.
		/// </summary>
		public override Object Clone(DFNSetModel parent_model)
		{
			// Generate a new instance of the VenezianoDFNModel
			var pre = new VenezianoDFNModel(parent_model, base.Name);

			// Clone the rest of the data using the other ToolData
			pre.CloneData(this);

			return pre;
		}

		protected override void CloneData(ToolData other)
		{
			// Clone the basic
			base.CloneData(other);
		}

		#endregion /// Clone

		#region Serialization

		/// <summary>
		/// Public function meant to deserialize/read/import file data into this object
		/// DeSerialization of data
		/// </summary>
		/// <param name="xData">XML element</param>
		/// <param name="xDoc">XML document</param>
		public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
		{
			// Read the local model data
			base.fromXML(xData, xDoc);
		}

		/// <summary>
		/// Public function meant to write the object.
		/// Serialization of data
		/// </summary>
		/// <param name="xData">XML element</param>
		/// <param name="xDoc">XML document</param>
		/// <returns>The same XML element parameter with the added data from this object</returns>
		public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
		{
			// Write the local model data
			base.toXML(xData, xDoc);

			return xData;
		}

		#endregion /// Serialization
	}
}
