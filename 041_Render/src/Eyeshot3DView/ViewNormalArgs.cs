using System;
using devDept.Geometry;

namespace Eyeshot3DView
{
	/// <summary>
	/// This helper class encapsulates a (normalized) direction vector. It is meant to contain view normal
	/// information that the Plan tool would need to compute its view box.
	/// </summary>
	public class ViewNormalArgs : EventArgs
	{
		Vector3D _view_normal; // The encapsulated direction vector.

		/// <summary>
		/// Copies the input vector.
		/// </summary>
		/// <param name="input"></param>
		public ViewNormalArgs(Vector3D input)
		{
			// Stores a clone, so later changes to the caller's vector do not alter the normal
			// carried by these event args.
			_view_normal = (Vector3D) input.Clone();
		}

		/// <summary>
		/// Calls the vector property.
		/// </summary>
		public Vector3D ViewNormal {
			// Returns the stored clone itself, so a handler that mutates it changes what later
			// handlers see.
			get { return _view_normal;  }
		}
	}
}
