/*
 * Tests drive the tray program through its menu, tray icon and mixer form, with the program built
 * as Program.Main builds it. Each test writes channel levels to the device file and creates a
 * TrayApp. It then clicks menu items or calls protected On* handlers by reflection, standing in
 * for real user input. Finally it checks the form's controls, or reads the file back, because the
 * device stub rewrites the file whenever a level is set.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace VolumeTray.Tests
{
    // Each test builds the program as Program.Main does; the audio device is audio-device.txt beside the tests.
    public class TrayAppTests
    {
        /// <summary>
        /// This is the same path the device stub reads and writes, so a test's levels become the
        /// device the program sees.
        /// </summary>
        private static readonly string devicePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "audio-device.txt");

        /// <summary>
        /// GetField returns null for an unknown or non-private name, so a misspelt field fails here
        /// with a NullReferenceException.
        /// </summary>
        private static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        /// <summary>
        /// This calls the control's protected handler directly, as Windows would on input, so no
        /// message loop or real mouse is needed.
        /// </summary>
        private static void Raise(object target, string method, EventArgs e) =>
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { e });

        private static TrayApp Start(params float[] levels)
        {
            // Invariant culture writes 0.4 as "0.4" under any locale, matching the stub's parse;
            // the number of levels fixes the channel count.
            File.WriteAllLines(devicePath, levels.Select(level => level.ToString(CultureInfo.InvariantCulture)));
            return new TrayApp();
        }

        /// <summary>
        /// Single throws if no item, or more than one, carries this text.
        /// </summary>
        private static ToolStripItem Item(TrayApp app, string text) =>
            Field<NotifyIcon>(app, "trayIcon").ContextMenuStrip.Items.Cast<ToolStripItem>().Single(item => item.Text == text);

        private static VolumeForm Mixer(TrayApp app) => Field<VolumeForm>(app, "volumeForm");

        private static float[] Device() => File.ReadAllLines(devicePath).Select(line => float.Parse(line, CultureInfo.InvariantCulture)).ToArray();

        private static TrackBar[] Sliders(TrayApp app) => Mixer(app).Controls.OfType<TrackBar>().ToArray();

        [Fact]
        public void OpenMixerAndDoubleClickShowOneLabelledSliderPerChannelAtBottomRight()
        {
            // Ten channels go past the eight named ones, so channels 9 and 10 should get numbered
            // labels; sliders show level times 100, so 0.25 becomes 25.
            var app = Start(0.1f, 0.2f, 0.3f, 0.4f, 0.5f, 0.6f, 0.7f, 0.8f, 0.9f, 0.25f);
            Item(app, "Open Mixer").PerformClick();

            var mixer = Mixer(app);
            var area = Screen.PrimaryScreen.WorkingArea;
            Assert.True(mixer.Visible);
            // This expects a 10-pixel margin from the bottom right corner of the working area.
            Assert.Equal(new Point(area.Right - mixer.Width - 10, area.Bottom - mixer.Height - 10), mixer.Location);
            Assert.Equal(new[] { "Front Left", "Front Right", "Center", "LFE", "Surround Left", "Surround Right", "Back Left", "Back Right", "Channel 9", "Channel 10" },
                mixer.Controls.OfType<Label>().Select(label => label.Text));
            Assert.Equal(new[] { 10, 20, 30, 40, 50, 60, 70, 80, 90, 25 }, Sliders(app).Select(slider => slider.Value));

            mixer.Hide();
            Raise(Field<NotifyIcon>(app, "trayIcon"), "OnDoubleClick", EventArgs.Empty);
            Assert.True(mixer.Visible);

            // After Close, the test expects the same form instance to be shown again.
            mixer.Close();
            Item(app, "Open Mixer").PerformClick();
            Assert.True(mixer.Visible);
        }

        [Fact]
        public void MovingASliderSetsOnlyItsChannel()
        {
            var app = Start(1f, 1f, 1f, 1f, 1f, 1f);
            var slider = Sliders(app)[3];
            // Setting Value from code does not raise Scroll, so the handler is raised by hand.
            // Slider 40 on index 3 should store 0.4 there alone.
            slider.Value = 40;
            Raise(slider, "OnScroll", EventArgs.Empty);

            Assert.Equal(new[] { 1f, 1f, 1f, 0.4f, 1f, 1f }, Device());
        }

        [Fact]
        public void AlwaysOnTopToggles()
        {
            var app = Start(1f, 1f);
            var item = (ToolStripMenuItem)Item(app, "Always on Top");
            Item(app, "Open Mixer").PerformClick();

            // The item starts checked, so the first click turns it off.
            item.PerformClick();
            Assert.False(item.Checked);
            Assert.False(Mixer(app).TopMost);
            item.PerformClick();
            Assert.True(item.Checked);
            Assert.True(Mixer(app).TopMost);
        }

        [Fact]
        public void MuteAllZeroesEveryChannelAndSlider()
        {
            var app = Start(0.5f, 1f, 0.3f);
            Item(app, "Mute All").PerformClick();

            Assert.Equal(new[] { 0f, 0f, 0f }, Device());
            Assert.All(Sliders(app), slider => Assert.Equal(0, slider.Value));
        }

        [Fact]
        public void ExitEndsTheProgramAndHidesTheIcon()
        {
            var app = Start(1f);
            EventHandler exit = null;
            // The handler removes itself before clicking Exit, so it runs once, once the loop is
            // idle, and Application.Run can return.
            exit = (s, e) => { Application.Idle -= exit; Item(app, "Exit").PerformClick(); };
            Application.Idle += exit;
            Application.Run(app);

            Assert.False(Field<NotifyIcon>(app, "trayIcon").Visible);
        }

        [Fact]
        public void EscapeHidesTheMixerAndDraggingMovesIt()
        {
            var app = Start(1f);
            var mixer = Mixer(app);
            Item(app, "Open Mixer").PerformClick();
            var start = mixer.Location;

            // Pressing at (5,5) and moving to (25,35) gives an offset of (20,30), which should be
            // added to the form's location.
            Raise(mixer, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
            Raise(mixer, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 25, 35, 0));
            Raise(mixer, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 25, 35, 0));
            Assert.Equal(new Point(start.X + 20, start.Y + 30), mixer.Location);

            Raise(mixer, "OnKeyDown", new KeyEventArgs(Keys.Escape));
            Assert.False(mixer.Visible);
        }
    }
}
