/*
 * Shows a modal password dialog and returns the entered string. The static ShowDialog reuses one
 * KeepAlive window instance across calls, and it reloads the starting string through Install
 * before every showing. The password control's ExitClick stores the entered string and closes the
 * dialog with OK. Any other close clears the caller's string and returns false. Help clicks on the
 * surrounding dialog frame open the "Password" help topic.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using IOSystem;
using TDDraw;
using TDDrawUser;

namespace TDFileProtected
{
    public class TDProtectedPassWindow
    {
        private static TDProtectedPassWindow MyPassWindow;
        private TDWindowUser MyWindow;
        private TDMainDialogControl MyMainControl;
        private TDPasswordControl MyPassControl;
        private Size MyWindowSize;
        private Size MyWindowMinimumSize;
        private String[] MyLanguage;

        private String MyPassString;

        public TDWindowUser WindowUser { get { return MyWindow; } }

        public String PassString { get { return MyPassString; } }

        public TDProtectedPassWindow()
        {
            MyLanguage = TDProtectedLanguage.SaveWindowText;
            
            // The order matters: InstallMainControl starts from the minimum size that
            // InstallPassControl has just read from the password control.
            InstallPassControl();
            InstallMainControl();

            MyWindow = new TDWindowUser("");            
            MyWindow.ShowIcon = false;
            MyWindow.ShowInTaskbar = false;
            MyWindow.Device.MainControl = MyMainControl;            
            MyWindow.Device.MinimumSize = MyWindowMinimumSize;
            MyWindow.Device.UseClipboardViewer = true;
            MyWindow.Device.Region = MyMainControl.Region;
            MyWindow.Device.ResizeWindow(0, 0, MyWindowSize.Width, MyWindowSize.Height);
        }

        private void InstallPassControl()
        {
            MyPassControl = new TDPasswordControl();
            MyPassControl.ExitClick += new TDPasswordControl.ExitClickHandler(PassControl_ExitClick);

            MyWindowMinimumSize = MyPassControl.MinimumSize;
        }

        private void InstallMainControl()
        {
            MyMainControl = new TDMainDialogControl(true, false, false, false, true, false);
            MyMainControl.ClickEvent += new TDMainDialogControl.ClickHandle(MainControl_ClickEvent);

            // Both the starting size and the minimum size add the frame's border to the password
            // control's minimum. For example, a 300x150 control with a 10x30 border gives 310x180
            // for each.
            MyWindowSize = MyWindowMinimumSize;
            MyWindowSize.Width += MyMainControl.BorderSize.Width;
            MyWindowSize.Height += MyMainControl.BorderSize.Height;
            MyWindowMinimumSize.Width += MyMainControl.BorderSize.Width;
            MyWindowMinimumSize.Height += MyMainControl.BorderSize.Height;            
            MyMainControl.ClientControl = MyPassControl;
        }

        private void Install(String PassString)
        {
            MyPassControl.SetPassString(PassString);

            MyMainControl.DrawControl();
        }

        private void MainControl_ClickEvent(Boolean Down, TDWindowFieldType FieldType)
        {
            // Acts only on release, so the help window opens once per click rather than on both
            // press and release.
            if (Down) return;

            if (FieldType == TDWindowFieldType.Help)
            {
                TDHelpReaderWindow.ShowDialog("FileProtected", 
                    "FileProtected.tdhr", "Password");
            }
        }

        private void PassControl_ExitClick(String PassString)
        {
            MyPassString = PassString;
            // Setting OK here is what lets ShowDialog report success and pass MyPassString back.
            MyWindow.Device.SetDialogResult(DialogResult.OK);
        }

        /// <summary>
        /// PassString works in both directions: it seeds the control, and on return it holds the
        /// entered string or String.Empty.
        /// </summary>
        public static Boolean ShowDialog(ref String PassString)
        {
            if (MyPassWindow != null)
            {
                MyPassWindow.Install(PassString);
            }
            else
            {
                MyPassWindow = new TDProtectedPassWindow();
                MyPassWindow.MyWindow.KeepAlive = true;

                MyPassWindow.Install(PassString);
            }

            if (MyPassWindow.MyWindow.ShowDialog() == DialogResult.OK)
            {
                PassString = MyPassWindow.PassString;
                return true;
            }

            // A cancelled or otherwise closed dialog leaves the caller with an empty string, not
            // the value that was passed in.
            PassString = String.Empty;
            return false;
        }
    }
}
