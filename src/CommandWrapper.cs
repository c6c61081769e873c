/*
 * Shows the camera management view. It reuses the first instance found in the desktop's view
 * collection, unless none exists or its control was cleared by Dispose.
 */
using System.Linq;
using ICSharpCode.Core;
using JALLATIX.EIVS.Framework;

namespace JALLATIX.CU.CameraManagement
{
    public class CommandWrapper : AbstractCommand
    {
        public override void Run()
        {
            CameraManagementViewContent cameraManagementViewContent =
                    DesktopHelper.Desktop.ViewContentCollection.OfType<CameraManagementViewContent>().FirstOrDefault();
            // A view whose Dispose has run reports a null Control, so a new view is built rather
            // than an empty one being shown.
            if (cameraManagementViewContent == null || cameraManagementViewContent.Control == null)
            {
                cameraManagementViewContent = new CameraManagementViewContent();
            }
            DesktopHelper.Desktop.ShowView(cameraManagementViewContent);
        }
    }
}
