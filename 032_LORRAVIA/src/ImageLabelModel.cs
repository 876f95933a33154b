/*
 * Holds a model for one boundary-condition image at a target point, and an Eyeshot image label
 * built from such a model; BCImageOnly copies the model's target, image and alignment and exposes
 * the model's ID.
 */
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using CM2Util;
using devDept.Eyeshot.Labels;
using System.Windows;

namespace LORRAVIA
{
    public class BCImageLabelModel : LabelModel
    {
        public BCImageLabelModel()
        {
        }

        public BCImageLabelModel( string id, Point3D p, ImageOnly img )
          : base( id, p )
        {
            ImageLabel = img;
            need_color_update = false;
        }

        public devDept.Eyeshot.Labels.ImageOnly ImageLabel { get; set; }
    }

    public class BCImageOnly : devDept.Eyeshot.Labels.ImageOnly, ILabelView
    {
        public BCImageLabelModel LabelModel;

        /// <summary>
        /// The bitmap comes from the model's ImageOnly, so every model that shares one ImageOnly
        /// shows the same image.
        /// </summary>
        public BCImageOnly( BCImageLabelModel model )
          : base( model.Target, model.ImageLabel.Image )
        {
            LabelModel = model;
            Alignment = model.ImageLabel.Alignment;
        }

        public string ID
        {
            get { return LabelModel.ID; }
        }
    }

}
