/*
 * Draws overlay images onto an Eyeshot viewport layout, placing each by viewport alignment plus a
 * pixel offset or by a fraction of the viewport size. On each draw call, visible images are
 * gathered, and an image whose ViewportIndex is -1 is expanded into one copy per viewport. Each
 * image then gets its reference point and, for ALIGNMENT images, a content-alignment shift. The Y
 * coordinate is flipped before the layout draws it. The static offset_visible_images is run
 * separately: it rewrites the pt offsets of ALIGNMENT images that share a slot, so they stack
 * instead of overlapping when later drawn.
 */
using devDept.Eyeshot;
using static devDept.Eyeshot.Environment;
using Eyeshot3DView;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Render
{
    public class ScreenOverlayDrawer : IViewportLayoutOverlayDrawer
    {
        /// <summary>
        /// Created on first access through Images, so Images never returns null and callers can add
        /// to it directly.
        /// </summary>
        List<OverlayImage> _screenImages;
        public List<OverlayImage> Images { get { return _screenImages ?? (_screenImages = new List<OverlayImage>()); } }

        /// <summary>
        /// 에이전시의 기본 오버레이 객체를 원하는 디자인의 객체로 변경
        /// 원하는 디자인은 오버레이 정렬 알고리즘과 그리는 객체에 대한 총칭적 인터페이스 OverlayElement 필요
        /// </summary>
        public void draw(BaseViewportLayout viewport_layout, DrawSceneParams my_params)
        {
            // Rebuilt on every call. Copies made for ViewportIndex -1 live only for this frame, so
            // nothing set on them persists.
            List<OverlayImage> draw_list = new List<OverlayImage>();

            // 그리기 대상의 정보(가시 여부, 뷰포트 인덱스)을 갱신
            foreach (OverlayImage _overlay_image in Images)
            {
                if (_overlay_image.ViewportIndex < viewport_layout.Viewports.Count && _overlay_image.visible)
                {
                    // -1 means every viewport. With 3 viewports this adds copies for indices 0, 1
                    // and 2, and the -1 entry itself is never drawn.
                    if (_overlay_image.ViewportIndex == -1)
                    {
                        //뷰포트 수에 따라 오버레이 객체 추가 또는 제거
                        for (int i = 0; i < viewport_layout.Viewports.Count;i++)
                        {
                            // Copies share the source's image reference and position settings, so
                            // screenPoint written during drawing lands on the copy, not on the
                            // stored entry.
                            OverlayImage overlay_image = new OverlayImage(_overlay_image.ID, _overlay_image.viewportAlignment, _overlay_image.contentAlignment, i);
                            overlay_image.image = _overlay_image.image;
                            overlay_image.pt = _overlay_image.pt;
                            overlay_image.OverlayPositionType = _overlay_image.OverlayPositionType;
                            overlay_image.pt_percentage = _overlay_image.pt_percentage;
                            draw_list.Add(overlay_image);
                        }
                    }
                    else
                    {
                        draw_list.Add(_overlay_image);
                    }
                }
            }

            //오버레이 객체를 뷰포트 정렬에 맞게 그림
            foreach (OverlayImage oi in draw_list)
            {
                // With ExplicitViewportPrintFlag set, an image passes only when its viewport is
                // the one in my_params being rendered. Otherwise every image passes, whatever
                // viewport is being drawn.
                bool is_draw_right_viewport = viewport_layout.ExplicitViewportPrintFlag ? my_params.Viewport.Equals(viewport_layout.Viewports[oi.ViewportIndex]) : true;
                int index = viewport_layout.ActiveViewportIndex;

                _draw_overlay_image(viewport_layout, oi, is_draw_right_viewport, index);
            }
        }

        /// <summary>
        /// 에이전시의 이미지 오버레이 함수 변경
        /// point기본 단위 : 픽셀(left, top), 컨텐츠 정렬을 이용해 정렬, 퍼센테이지(left, top)과 같이 확장의 가능성 고려
        /// </summary>
        /// <param name="viewport_layout">그리기 대상 뷰포트 레이아웃</param>
        /// <param name="image">이미지</param>
        private void _draw_overlay_image(BaseViewportLayout viewport_layout, OverlayImage image, bool is_draw_right_viewport, int viewportIndex)
        {
            Point screenPoint = _get_overlay_image_point(viewport_layout, image, viewportIndex);
            // Stores the aligned reference point before any content-alignment shift, so
            // screenPoint is not the corner actually drawn.
            image.screenPoint = screenPoint;

            //사각형 뷰포트 내부 그리기
            if (viewport_layout.inside_viewport(screenPoint, image.ViewportIndex) && is_draw_right_viewport)
            {
                // Content alignment only applies to ALIGNMENT images; PERCENTAGE points are used as the
                // image's corner as they stand.
                if (image.OverlayPositionType == OverlayElement.PositionType.ALIGNMENT)
                {
                    screenPoint = _get_final_screen_point(image, screenPoint);
                }

                // Flips Y to count from the bottom of the layout. For example, layout height 600
                // and screen Y 593 draw at Y 7.
                viewport_layout.draw_image(screenPoint.X, viewport_layout.Size.Height - screenPoint.Y, image.image);
            }
        }

        /// <summary>
        /// Stacks visible ALIGNMENT-positioned images that share viewport index, viewport alignment and
        /// content alignment, so later images in the list are pushed clear of earlier ones. Pass
        /// reset_offsets false only when pt already holds a fresh baseline, or offsets add up on
        /// every call.
        /// </summary>
        public static void offset_visible_images(List<OverlayImage> images, bool reset_offsets = true)
        {
            // Resetting makes the method repeatable. The stacking below adds to pt, so without a
            // zero baseline each call would push images further.
            if (reset_offsets)
            {
                foreach (OverlayImage overlayImage in images)
                {
                    if (overlayImage.OverlayPositionType == OverlayElement.PositionType.ALIGNMENT)
                    {
                        // Only ALIGNMENT images are reset; PERCENTAGE images ignore pt, so their
                        // offsets are left alone.
                        overlayImage.pt.X = overlayImage.pt.Y = 0;
                    }
                }
            }

            // Every later image that matches image i in viewport index, viewport alignment and
            // content alignment is shifted by image i's height. Shifts from each earlier matching
            // image add up.
            for (int i = 0; i < images.Count(); i++)
            {
                if (images[i].visible && images[i].image != null && images[i].OverlayPositionType == OverlayElement.PositionType.ALIGNMENT)
                {
                    int imageHeight = images[i].Height;

                    // Example with three matching TopLeft images of heights 20, 30 and 10. The
                    // second gets Y 20. The third gets 20 from the first pass plus 30 from the
                    // second, so 50.
                    for (int j = i + 1; j < images.Count(); j++)
                    {
                        if (images[j].image != null && images[j].visible && images[j].ViewportIndex == images[i].ViewportIndex
                            && images[j].viewportAlignment == images[i].viewportAlignment && images[j].contentAlignment == images[i].contentAlignment)
                        {
                            // Bottom-aligned stacks grow upward (negative Y), middle ones move
                            // down by half the summed heights, and top ones move down.
                            bool is_viewport_bottom = images[j].viewportAlignment == ContentAlignment.BottomLeft || images[j].viewportAlignment == ContentAlignment.BottomCenter || images[j].viewportAlignment == ContentAlignment.BottomRight;
                            bool is_viewport_middle = images[j].viewportAlignment == ContentAlignment.MiddleLeft || images[j].viewportAlignment == ContentAlignment.MiddleCenter || images[j].viewportAlignment == ContentAlignment.MiddleRight;

                            if (is_viewport_bottom)
                            {
                                images[j].pt.Y -= imageHeight;
                            }
                            else if (is_viewport_middle)
                            {
                                // Middle example: an earlier image of height 20 and this one of
                                // height 30 move it down by (20 + 30) / 2 = 25, with integer
                                // division.
                                images[j].pt.Y += (imageHeight + images[j].Height) / 2;
                            }
                            else
                            {
                                images[j].pt.Y += imageHeight;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a top-down screen point inside the image's viewport. The point stays (0, 0) when
        /// the position type is neither PERCENTAGE nor ALIGNMENT.
        /// </summary>
        private Point _get_overlay_image_point(BaseViewportLayout viewport_layout, OverlayImage oi, int index)
        {
            Viewport viewport = viewport_layout.Viewports[oi.ViewportIndex];
            Point point = new Point();

            // Fractions scale the viewport size and the int cast truncates. Location (100, 50),
            // size 800x600 and pt_percentage (0.25, 0.5) give (300, 350).
            if (oi.OverlayPositionType == OverlayElement.PositionType.PERCENTAGE)
            {
                point.X = viewport.Location.X + (int)(oi.pt_percentage.X * viewport.Size.Width);
                point.Y = viewport.Location.Y + (int)(oi.pt_percentage.Y * viewport.Size.Height);
            }
            else if (oi.OverlayPositionType == OverlayElement.PositionType.ALIGNMENT)
            {
                bool is_viewport_left = oi.viewportAlignment == ContentAlignment.TopLeft || oi.viewportAlignment == ContentAlignment.MiddleLeft || oi.viewportAlignment == ContentAlignment.BottomLeft;
                bool is_viewport_center = oi.viewportAlignment == ContentAlignment.TopCenter || oi.viewportAlignment == ContentAlignment.MiddleCenter || oi.viewportAlignment == ContentAlignment.BottomCenter;
                bool is_viewport_right = oi.viewportAlignment == ContentAlignment.TopRight || oi.viewportAlignment == ContentAlignment.MiddleRight || oi.viewportAlignment == ContentAlignment.BottomRight;

                bool is_viewport_top = oi.viewportAlignment == ContentAlignment.TopLeft || oi.viewportAlignment == ContentAlignment.TopCenter || oi.viewportAlignment == ContentAlignment.TopRight;
                bool is_viewport_middle = oi.viewportAlignment == ContentAlignment.MiddleLeft || oi.viewportAlignment == ContentAlignment.MiddleCenter || oi.viewportAlignment == ContentAlignment.MiddleRight;
                bool is_viewport_bottom = oi.viewportAlignment == ContentAlignment.BottomLeft || oi.viewportAlignment == ContentAlignment.BottomCenter || oi.viewportAlignment == ContentAlignment.BottomRight;

                // Edge alignments sit 7 pixels inside the viewport border, while center and middle
                // use the exact midpoint. An alignment outside the nine named values leaves that
                // coordinate at 0 before pt is added.
                int offset_x = 7;
                int offset_y = 7;

                if (is_viewport_left)
                {
                    point.X = viewport.Location.X + offset_x; //맨 왼쪽의 중간 에 그리기
                }
                else if (is_viewport_center)
                {
                    point.X = viewport.Location.X + viewport.Size.Width / 2; //화면의 중간
                }
                else if (is_viewport_right)
                {
                    point.X = viewport.Location.X + viewport.Size.Width - offset_x; //맨 오른쪽의 중간에 그리기
                }

                if (is_viewport_top)
                {
                    point.Y = viewport.Location.Y + offset_y; //맨 위의 중간에 그리기
                }
                else if (is_viewport_middle)
                {
                    point.Y = viewport.Location.Y + viewport.Size.Height / 2; //화면의 중간
                }
                else if (is_viewport_bottom)
                {
                    point.Y = viewport.Location.Y + viewport.Size.Height - offset_y; //맨 아래의 중간에 그리기
                }

                // The pixel offset from pt, including the stacking from offset_visible_images, is
                // added after alignment. Example: BottomRight in an 800x600 viewport at the origin
                // gives (793, 593), and pt (0, -20) makes it (793, 573).
                point.X += oi.pt.X;
                point.Y += oi.pt.Y;
            }

            return point;
        }
    
        /// <summary>
        /// Moves the reference point by the image's own size according to contentAlignment. Point
        /// is a struct, so the caller's value is changed only through the return.
        /// </summary>
        public Point _get_final_screen_point(OverlayImage oi, Point screenPoint)
        {
            bool is_content_left = oi.contentAlignment == ContentAlignment.TopLeft || oi.contentAlignment == ContentAlignment.MiddleLeft || oi.contentAlignment == ContentAlignment.BottomLeft;
            bool is_content_center = oi.contentAlignment == ContentAlignment.TopCenter || oi.contentAlignment == ContentAlignment.MiddleCenter || oi.contentAlignment == ContentAlignment.BottomCenter;
            bool is_content_right = oi.contentAlignment == ContentAlignment.TopRight || oi.contentAlignment == ContentAlignment.MiddleRight || oi.contentAlignment == ContentAlignment.BottomRight;

            bool is_content_top = oi.contentAlignment == ContentAlignment.TopLeft || oi.contentAlignment == ContentAlignment.TopCenter || oi.contentAlignment == ContentAlignment.TopRight;
            bool is_content_middle = oi.contentAlignment == ContentAlignment.MiddleLeft || oi.contentAlignment == ContentAlignment.MiddleCenter || oi.contentAlignment == ContentAlignment.MiddleRight;
            bool is_content_bottom = oi.contentAlignment == ContentAlignment.BottomLeft || oi.contentAlignment == ContentAlignment.BottomCenter || oi.contentAlignment == ContentAlignment.BottomRight;

            //기준 점을 정렬에 따라 그리기
            if (!is_content_left)
            {
                // Center subtracts half the width, rounded down by integer division, and right
                // subtracts the full width. Left leaves X unchanged.
                if (is_content_center)
                {
                    screenPoint.X -= oi.image.Width / 2; //이미지의 가로 중간 지점
                }
                else if (is_content_right)
                {
                    screenPoint.X -= oi.image.Width; //이미지의 오른쪽 가장 자리
                }
            }

            // Example: TopRight content with a 40x20 image at (500, 10) becomes (460, 30). Middle
            // content would add 10 to Y, and bottom content adds nothing.
            if (is_content_top)
            {
                screenPoint.Y += oi.image.Height; //이미지의 윗쪽 가장자리
            }
            else if (is_content_middle)
            {
                screenPoint.Y += oi.image.Height / 2; //이미지의 세로 중간 지점
            }
            else if (is_content_bottom)
            {
                //이미지의 아래 가장 자리
            }

            return screenPoint;
        }
    }
}
