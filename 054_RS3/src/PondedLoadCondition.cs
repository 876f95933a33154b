using System;
using System.ComponentModel;
using LORRAVIA;
using System.Windows.Media;

namespace RS3
{
	/// <summary>
	/// A Ponded Load Condition is either "Constant", so it will always apply its value,
	/// or "Derived From Attached Water Node", which attaches the load to a water node.
	/// </summary>
	public class PondedLoadCondition
	{
		#region Constructors

		public PondedLoadCondition()
		{
			type = Type.Constant;
			Name = "Constant";
            UID = constant_id;
			Color = Colors.Transparent;
		}

		public PondedLoadCondition(Type type_, string name, string uid, Color c)
		{
			type = type_;
			Name = name;
            UID = uid;
			Color = c;
		}

		public PondedLoadCondition(PondedLoadCondition other)
		{
			type = other.type;
			Name = other.Name;
            UID = other.UID;
			Color = other.Color;
		}

		#endregion constructors

		#region properties

		public enum Type
		{
			/// <summary>
			/// Description text is what the user sees for each choice.
			/// </summary>
			[System.ComponentModel.Description("Constant")]
			Constant,

			[System.ComponentModel.Description("Derived From Attached Water Node")]
            Derived,
		};

		public Type type { get; protected set; }

		public string Name { get; set; }

        public string UID { get; protected set; }

        public Color Color { get; protected set; }

		#endregion

        /// <summary>
        /// Sentinel UID meaning "not attached to a water node"; it must not collide with a real
        /// node id.
        /// </summary>
        public const string constant_id = "<RS-PondedLoadCondition-Constant>";
	}
}
