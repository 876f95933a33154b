using devDept.Eyeshot;
using devDept.Geometry;
using Eyeshot3DView;
using System.Windows;

namespace Render
{
    /// <summary>
    /// 채점 3D기준
    /// 객체의 translation과 rotation은 3차원 행렬로 동시에 처리되는 반면
    /// 카메라의 translation과 rotation은 각각의 행렬로 처리됨을 유의.
    /// </summary>
    public sealed class Viewport3D : BaseViewport
    {
        public Viewport3D()
        {
            Standardize(this);
        }
        /// <summary>
        /// Sets up a fixed orthographic view with rotation and the orientation icons turned off.
        /// Returns this so calls can be chained.
        /// </summary>
        public Viewport3D as_nonrotatable_orthographic()
        {
            make_orthographic();
            Rotate.Enabled = false;
            CoordinateSystemIcon.Visible = false;
            ViewCubeIcon.Visible = false;
            Zoom.FitLabels = true;
            // Zoom fit keeps 100 units of margin and takes labels into account.
            Zoom.FitMargin = 100;
            if(ToolBar != null)
            {
                ToolBar.Position = ToolBar.positionType.VerticalBottomRight;
            }
            return this;
        }
        public void face_xy_plane()
        {
            // Each face_ call looks along the normal of its plane: Z for XY, X for YZ, Y for XZ.
            face_arbitrary_plane(Vector3D.AxisZ);
        }
        public void face_yz_plane()
        {
            face_arbitrary_plane(Vector3D.AxisX);
        }
        public void face_xz_plane()
        {
            face_arbitrary_plane(Vector3D.AxisY);
        }
        public void face_arbitrary_plane(Vector3D target_normal)
        {
            // 인자 target_normal에 대한 CameraPosition을 설정 -> Camera의 방향지시 벡터
            //Camera의 방향지시선과 Target에서 CameraPosition으로 향하는 벡터가 같다. (당연하겠지?) 바라보고자 하는 대상에 대한 벡터들을 모두 맞추도록.
            SetView(target_normal, false, 10, false);
        }
    }
}
