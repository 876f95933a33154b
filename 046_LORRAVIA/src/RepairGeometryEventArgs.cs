/*
 * Delegate for repair-geometry handlers that take a sender and RepairGeometryEventArgs and return
 * a bool.
 */
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
	public delegate bool RepairGeometryEventHandler(object sender, RepairGeometryEventArgs args);
}
