/*
 * Holds a list of five OverlayImage objects, created in the constructor; callers can read the list
 * or replace it.
 */
using Eyeshot3DView;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace LORRAVIA
{
    class FollowPreview2D
    {
        private List<OverlayImage> _vp_images;
        public List<OverlayImage> VPImages { get => _vp_images; set => _vp_images = value; }



        public FollowPreview2D()
        {
            _vp_images = new List<OverlayImage>();
            
            const int NUM_IMAGES = 5;

            for (int i = 0; i < NUM_IMAGES; i++)
            {
                // Each image gets a new GUID string, two zero floats, MiddleCenter alignment and
                // its loop index from 0 to 4.
                _vp_images.Add(new OverlayImage(Guid.NewGuid().ToString(), 0.0f, 0.0f, ContentAlignment.MiddleCenter, i));
            }
        }

    }
}
