/*
 * Holds a contour plane's settings: which axis-aligned plane it uses, a coordinate value, and the
 * UID of an attached stress grid node. Each property setter raises a change notification only when
 * the value actually differs. The constructors set the fields directly, so construction and
 * loading notify no one. Serialization writes the enum, the double and the string in that order,
 * and FromSerialObject reads them back in the same order, so the two methods must be changed
 * together.
 */
namespace LORRAVIA
{
    #region Small Structs and Enums
    public class ContourPlaneNodeData : PropertyChangedRaiser
	{
		#region Constants
		public const string FileLabel = "ContourPlaneNodeData";
		#endregion

		#region Nested Enumerations
		public enum eFixedPlaneDefinition
		{
			[DescriptionWithFileLabelAttribute("XZ Plane", "XZ_PLANE")]
			XZ_PLANE,
			[DescriptionWithFileLabelAttribute("XY Plane", "XY_PLANE")]
			XY_PLANE,
			[DescriptionWithFileLabelAttribute("YZ Plane", "YZ_PLANE")]
			YZ_PLANE
		}
		#endregion

		#region Fields
		private eFixedPlaneDefinition _fixedPlaneDefinition;
		#endregion

		#region Properties
		public eFixedPlaneDefinition FixedPlaneDefinition
		{
			get
			{
				return _fixedPlaneDefinition;
			}
			set
			{
				if(_fixedPlaneDefinition != value)
				{
					_fixedPlaneDefinition = value;
					RaisePropertyChanged("FixedPlaneDefinition");
				}
			}
		}
		public double NonFixedAxisValue
		{
			get
			{
				return _nonFixedAxisValue;
			}
			set
			{
				if(_nonFixedAxisValue!= value)
				{
					_nonFixedAxisValue = value;
					RaisePropertyChanged("NonFixedAxisValue");
				}
			}
		}
		public string AttachedStressGridNodeUID
		{
			get
			{
				return _attachedStressGridNodeUID;
			}
			set
			{
				if(_attachedStressGridNodeUID!= value)
				{
					_attachedStressGridNodeUID = value;
					RaisePropertyChanged("AttachedStressGridNodeUID");
				}
			}
		}
		#endregion

		#region Construction and Destruction
		public ContourPlaneNodeData(eFixedPlaneDefinition planeDefinition, double nonFixedValue, string stressGridNodeUID)
		{
			_fixedPlaneDefinition = planeDefinition;
			_nonFixedAxisValue = nonFixedValue;
			_attachedStressGridNodeUID = stressGridNodeUID;
		}
		/// <summary>
		/// Builds the object straight from stored data, and the read overwrites the field defaults
		/// declared below.
		/// </summary>
		public ContourPlaneNodeData(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
		{
			FromSerialObject(shObject, shDoc);
		}
		#endregion

		#region Methods
		/// <summary>
		/// Appends the three values and returns the same element it was given.
		/// </summary>
		public SerialHierarchicalObjectElement ToSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
		{
			shObject.WriteEnum(_fixedPlaneDefinition);
			shObject.Write(_nonFixedAxisValue);
			shObject.Write(_attachedStressGridNodeUID);
			return shObject;
		}
		public void FromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
		{
			_fixedPlaneDefinition = shObject.ReadEnum<eFixedPlaneDefinition>();
			_nonFixedAxisValue = shObject.ReadDouble();
			_attachedStressGridNodeUID = shObject.ReadString();
		}
		#endregion

		#region Fields
		/// <summary>
		/// NaN and an empty UID are the defaults, and each constructor overwrites them.
		/// </summary>
		private double _nonFixedAxisValue = double.NaN;
		private string _attachedStressGridNodeUID = "";
		#endregion
	}
	#endregion
}
