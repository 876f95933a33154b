/*
 * Copies an existing Eyeshot camera and re-declares its projection-matrix getter as a public
 * method that forwards to the base class.
 */
using devDept.Eyeshot;
using static devDept.Eyeshot.Environment;
namespace Examine3
{
	public class MyCamera : Camera
	{
		public MyCamera(devDept.Eyeshot.Camera another)
			: base(another)
		{
		}

		public new double[] GetProjectionMatrix(double nearDistance, double farDistance, CameraEyePosType cameraEyePos)
		{
			return base.GetProjectionMatrix(nearDistance, farDistance, cameraEyePos);
		}
	}
}
