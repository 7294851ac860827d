/*
 * Builds a borderless, semi-transparent panel with one labelled slider per channel of the default
 * multimedia playback device, which is read once at construction. Each slider's Tag holds its
 * channel index, which links scroll events and the mute-all routine back to the matching channel's
 * volume scalar. User close requests and Escape hide the form instead of closing it, so the same
 * instance and its controls are reused each time the tray shows it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NAudio.CoreAudioApi;

namespace VolumeTray
{
    public class VolumeForm : Form
    {
        private MMDevice device;
        /// <summary>
        /// Names indexed by channel number in the order the endpoint reports channels; channels
        /// past the eighth fall back to a numbered name.
        /// </summary>
        private string[] channelLabels = new string[] {
            "Front Left",
            "Front Right",
            "Center",
            "LFE",
            "Surround Left",
            "Surround Right",
            "Back Left",
            "Back Right"
        };

        private bool dragging = false;
        private Point dragStart;
        private bool alwaysOnTop = true;

        public VolumeForm()
        {
            this.Text = "7.1 Alpha Volume Control";
            this.FormBorderStyle = FormBorderStyle.None;
            this.Size = new Size(300, 400);
            this.BackColor = Color.Black;
            this.Opacity = 0.58;
            this.TopMost = true;
            this.StartPosition = FormStartPosition.Manual;
            this.KeyPreview = true;

            // The grab point is stored in client coordinates and kept until release. Each move
            // shifts the form by the cursor's offset from it: grabbing at (50,20) and moving to
            // (55,22) shifts the form 5 right and 2 down, bringing the cursor back to (50,20).
            this.MouseDown += (s, e) => { dragging = true; dragStart = new Point(e.X, e.Y); };
            this.MouseMove += (s, e) =>
            {
                if (dragging)
                {
                    this.Left += e.X - dragStart.X;
                    this.Top += e.Y - dragStart.Y;
                }
            };
            this.MouseUp += (s, e) => dragging = false;
            this.KeyDown += (s, e) => { if (e.KeyCode == Keys.Escape) this.Hide(); };
            // Only user-initiated closes are cancelled; closes triggered by Application.Exit still
            // proceed, which lets the tray's Exit item end the process.
            this.FormClosing += (s, e) => { if (e.CloseReason == CloseReason.UserClosing) { e.Cancel = true; this.Hide(); } };

            var enumerator = new MMDeviceEnumerator();
            device = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);

            int top = 10;
            // The channel count is taken once here, so the rows stay fixed for the life of the
            // form.
            for (int i = 0; i < device.AudioEndpointVolume.Channels.Count; i++)
            {
                string label = i < channelLabels.Length ? channelLabels[i] : $"Channel {i + 1}";
                var lbl = new Label
                {
                    Text = label,
                    ForeColor = Color.White,
                    BackColor = Color.Transparent,
                    Left = 10,
                    Top = top + 4,
                    Width = 100
                };
                var slider = new TrackBar
                {
                    Minimum = 0,
                    Maximum = 100,
                    Value = (int)(device.AudioEndpointVolume.Channels[i].VolumeLevelScalar * 100),
                    TickFrequency = 10,
                    Width = 160,
                    Left = 110,
                    Top = top,
                    Tag = i
                };
                slider.Scroll += (s, e) =>
                {
                    // The channel index comes from the sender's Tag, which is the same key the
                    // mute routine uses to find this slider.
                    int chan = (int)((TrackBar)s).Tag;
                    device.AudioEndpointVolume.Channels[chan].VolumeLevelScalar = ((TrackBar)s).Value / 100f;
                };
                this.Controls.Add(lbl);
                this.Controls.Add(slider);
                top += 40;
            }

            // logo.png
            string logoPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logo.png");
            if (System.IO.File.Exists(logoPath))
            {
                var pb = new PictureBox
                {
                    Image = Image.FromFile(logoPath),
                    SizeMode = PictureBoxSizeMode.Zoom,
                    Width = 280,
                    Height = 180,
                    Left = 20,
                    Top = this.Height - 120
                };
                this.Controls.Add(pb);
            }
        }

        public void ShowForm()
        {
            var screen = Screen.PrimaryScreen.WorkingArea;
            // Places the form 10 pixels inside the bottom-right corner of the primary screen's
            // working area. With a right edge of 1920, x = 1920 - 300 - 10 = 1610.
            int x = screen.Right - this.Width - 10;
            int y = screen.Bottom - this.Height - 10;
            this.Location = new Point(x, y);
            this.Show();
            this.BringToFront();
            // TopMost is reapplied after showing so that the tray menu's current choice takes
            // effect.
            this.TopMost = alwaysOnTop;
            this.Activate();
        }

        public void MuteAllChannels()
        {
            for (int i = 0; i < device.AudioEndpointVolume.Channels.Count; i++)
            {
                device.AudioEndpointVolume.Channels[i].VolumeLevelScalar = 0f;
                // Sliders are matched to channel i by Tag so the display reflects the zeroed
                // level. Setting Value in code does not raise Scroll, so the device is not written
                // a second time.
                foreach (Control ctrl in this.Controls)
                {
                    if (ctrl is TrackBar tb && (int)tb.Tag == i)
                        tb.Value = 0;
                }
            }
        }

        public bool AlwaysOnTop
        {
            get => alwaysOnTop;
            set
            {
                alwaysOnTop = value;
                this.TopMost = value;
            }
        }
    }
}
