/*
 * Wraps the object manipulator of an Eyeshot Model. On construction it snapshots the properties of
 * the ball, translate and rotate parts, then applies one shared black property with both flags off
 * to the three rotate parts. RestorePartProperties later writes the snapshots back. Each change
 * ends with CompileUserInterfaceElements. The _om getter reads the model's manipulator again on
 * every access and returns null when no model is held.
 */
using devDept.Geometry;
using devDept.Graphics;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using System.Windows;
using EntityOperators;
using devDept.Serialization;
using System.Drawing;


namespace LORRAVIA
{
    public class RenderWindowObjectManipulatorManager
    {
        private devDept.Eyeshot.Model _vl;
        /// <summary>
        /// Shared property set applied to RotateX, RotateY and RotateZ in the constructor.
        /// </summary>
        ObjectManipulatorPartProperties _omPartDisable;
        /// <summary>
        /// Backups filled by save_part_properties; this one holds the Ball part's properties.
        /// </summary>
        ObjectManipulatorPartProperties _omPartTranslateBackup;
        ObjectManipulatorPartProperties _omPartTranslateXBackup;
        ObjectManipulatorPartProperties _omPartTranslateYBackup;
        ObjectManipulatorPartProperties _omPartTranslateZBackup;
        ObjectManipulatorPartProperties _omPartRotateXBackup;
        ObjectManipulatorPartProperties _omPartRotateYBackup;
        ObjectManipulatorPartProperties _omPartRotateZBackup;

        /// <summary>
        /// Public flag that this class only sets to false in the constructor.
        /// </summary>
        public bool isManipBeingUsed { get; set; }

        private ObjectManipulator _om  {
            get
            {
                ObjectManipulator om = null; ;
                if (_vl != null)
                {
                    om = _vl.ObjectManipulator;
                }
                return om;
            }
        }


        public RenderWindowObjectManipulatorManager(devDept.Eyeshot.Model vl)
        {
            _vl = vl;
            // Must run before the rotate parts are overwritten below; otherwise the backups would
            // hold the altered state, and RestorePartProperties could not bring back the
            // originals.
            save_part_properties();

            ObjectManipulator om = _om;

            _omPartDisable = new ObjectManipulatorPartProperties(Color.Black, false, false);

            ObjectManipulatorUtility.SetProperty(om.RotateX, _omPartDisable);
            ObjectManipulatorUtility.SetProperty(om.RotateY, _omPartDisable);
            ObjectManipulatorUtility.SetProperty(om.RotateZ, _omPartDisable);


            isManipBeingUsed = false;

            // Rebuilds the viewport's UI elements so the changed part properties take effect.
            _vl.CompileUserInterfaceElements();
        }

     
        /// <summary>
        /// Copies the current properties of seven manipulator parts into the backup fields. Does
        /// nothing when no manipulator is available, so the backups stay as they were.
        /// </summary>
        private void save_part_properties()
        {
            ObjectManipulator om = _om;
            if (om != null)
            {
                _omPartTranslateBackup = ObjectManipulatorUtility.CreateProperty(om.Ball);
                _omPartTranslateXBackup = ObjectManipulatorUtility.CreateProperty(om.TranslateX);
                _omPartTranslateYBackup = ObjectManipulatorUtility.CreateProperty(om.TranslateY);
                _omPartTranslateZBackup = ObjectManipulatorUtility.CreateProperty(om.TranslateZ);
                _omPartRotateXBackup = ObjectManipulatorUtility.CreateProperty(om.RotateX);
                _omPartRotateYBackup = ObjectManipulatorUtility.CreateProperty(om.RotateY);
                _omPartRotateZBackup = ObjectManipulatorUtility.CreateProperty(om.RotateZ);
            }
        }

        /// <summary>
        /// Writes each backup back to its part and then recompiles the UI elements. Does nothing
        /// when the model or its manipulator is missing.
        /// </summary>
        public void RestorePartProperties()
        {
            ObjectManipulator om = _om;
            if (om != null)
            {
                ObjectManipulatorUtility.SetProperty(om.Ball, _omPartTranslateBackup, true);
                ObjectManipulatorUtility.SetProperty(om.TranslateX, _omPartTranslateXBackup, true);
                ObjectManipulatorUtility.SetProperty(om.TranslateY, _omPartTranslateYBackup, true);
                ObjectManipulatorUtility.SetProperty(om.TranslateZ, _omPartTranslateZBackup, true);
                ObjectManipulatorUtility.SetProperty(om.RotateX, _omPartRotateXBackup, true);
                ObjectManipulatorUtility.SetProperty(om.RotateY, _omPartRotateYBackup, true);
                ObjectManipulatorUtility.SetProperty(om.RotateZ, _omPartRotateZBackup, true);
                _vl.CompileUserInterfaceElements();
            }
        }
    }
}
