/*
 * Owns the notification-area icon and its menu, and keeps the app alive as the message loop's
 * context without a main form. It creates the single volume panel up front. Menu items and
 * double-clicking the icon call into that panel, and only the Exit item ends the loop.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VolumeTray
{
    public class TrayApp : ApplicationContext
    {
        private NotifyIcon trayIcon;
        private VolumeForm volumeForm;
        private ToolStripMenuItem alwaysOnTopItem;

        public TrayApp()
        {
            volumeForm = new VolumeForm();

            trayIcon = new NotifyIcon()
            {
                Icon = LoadTrayIcon(),
                Text = "7.1 Alpha Volume Control",
                Visible = true,
                ContextMenuStrip = new ContextMenuStrip()
            };

            trayIcon.ContextMenuStrip.Items.Add("Open Mixer", null, (s, e) => volumeForm.ShowForm());

            // Starts checked to match the panel's default of staying on top; the click handler
            // flips the check itself and copies the new state to the panel.
            alwaysOnTopItem = new ToolStripMenuItem("Always on Top") { Checked = true };
            alwaysOnTopItem.Click += (s, e) =>
            {
                alwaysOnTopItem.Checked = !alwaysOnTopItem.Checked;
                volumeForm.AlwaysOnTop = alwaysOnTopItem.Checked;
            };
            trayIcon.ContextMenuStrip.Items.Add(alwaysOnTopItem);

            trayIcon.ContextMenuStrip.Items.Add("Mute All", null, (s, e) => volumeForm.MuteAllChannels());
            trayIcon.ContextMenuStrip.Items.Add("Exit", null, (s, e) => ExitApp());

            trayIcon.DoubleClick += (s, e) => volumeForm.ShowForm();
        }

        private void ExitApp()
        {
            // Hiding the icon first removes it from the notification area before the message loop
            // ends.
            trayIcon.Visible = false;
            Application.Exit();
        }

        private Icon LoadTrayIcon()
        {
            string iconPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tray.ico");
            if (System.IO.File.Exists(iconPath))
            {
                return new Icon(iconPath);
            }
            else
            {
                return SystemIcons.Application;
            }
        }
    }
}
