using devDept.Eyeshot;
using System.Linq;
using System.Windows;
using System.Windows.Forms.Integration;

namespace LORRAVIA
{
    public class DialogUtilities
    {
        /// <summary>
        /// De-reference and clear WindowsFormsHost from the parent UI, in order to safely close the dialog.
        /// </summary>
        public static void CleanupWinformsViewport(ref WindowsFormsHost wfh, devDept.Eyeshot.Model m)
        {
            if (m != null)
            {
                // The model is cleared before it is disposed so its content is released first.
                m.Clear();
            }
            m?.Dispose();

            if (wfh != null)
            {
                // The child control is detached before the host is disposed; the ref parameter
                // then lets the caller's field be set to null.
                wfh.Child = null;
                wfh.Dispose();
                wfh = null;
            }
        }
    }
}
