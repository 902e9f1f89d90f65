/*
 * Exercises MainForm end to end through MainFormDriver, with a new driver and image server for
 * each test. The tests cover connecting and disconnecting, zoom sizes, saving one image or every
 * frame to files, and the server closing the connection. They also cover malformed headers, where
 * one test uses a raw TcpListener in place of the image server. Saved files go to a fresh folder
 * under the temp path made by NewFolder.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using SensorStandIn;
using Xunit;

namespace RenleTor.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, so no two of these forms run at the
    /// same time.
    /// </summary>
    [Collection("RenleTor UI")]
    public class MainFormTests
    {
        [Fact]
        public void ConnectShowsEachImageWithItsFrameNumberUntilDisconnect()
        {
            using (MainFormDriver driver = new MainFormDriver())
            {
                driver.Connect();
                MainFormDriver.WaitFor(() => driver.FrameNumber() > 0, "no frame shown");
                int first = driver.FrameNumber();
                // More than two frames past the first shows the label keeps following the stream
                // rather than updating once.
                MainFormDriver.WaitFor(() => driver.FrameNumber() > first + 2, "frame number does not follow the stream");
                Assert.NotNull(driver.OnUI(() => driver.Control<PictureBox>("ImageExportDisplayBox").Image));

                driver.OnUI(() => driver.Control<Button>("DisconnectButton").PerformClick());
                // The click above ran synchronously through Invoke, so the status can be read at
                // once without waiting.
                Assert.Equal("Disconnected", driver.Text("StatusLabel"));
                Assert.True(driver.OnUI(() => driver.Control<Button>("ConnectButton").Enabled));
            }
        }

        [Fact]
        public void ZoomGrowsTheFormByOneImageSizeAStep()
        {
            using (MainFormDriver driver = new MainFormDriver())
            {
                ComboBox zoom = driver.Control<ComboBox>("ZoomLevelComboBox");
                // The baseline size is taken at the starting index; each step is expected to add
                // 320 by 240 pixels, so index 2 adds 640 by 480 and index 0 gives the baseline
                // back.
                Size oneX = driver.OnUI(() => driver.Form.Size);

                driver.OnUI(() => zoom.SelectedIndex = 1);
                Assert.Equal(new Size(oneX.Width + 320, oneX.Height + 240), driver.OnUI(() => driver.Form.Size));
                driver.OnUI(() => zoom.SelectedIndex = 2);
                Assert.Equal(new Size(oneX.Width + 640, oneX.Height + 480), driver.OnUI(() => driver.Form.Size));
                driver.OnUI(() => zoom.SelectedIndex = 0);
                Assert.Equal(oneX, driver.OnUI(() => driver.Form.Size));
            }
        }

        [Fact]
        public void SaveCurrentImageWritesTheImageOnDisplay()
        {
            string folder = NewFolder();
            using (MainFormDriver driver = new MainFormDriver())
            {
                driver.Connect();
                MainFormDriver.WaitFor(() => driver.FrameNumber() > 0, "no frame shown");
                // Disconnecting freezes the frame on display, so the number read next belongs to
                // the image that will be saved.
                driver.OnUI(() => driver.Control<Button>("DisconnectButton").PerformClick());
                uint frameNumber = (uint)driver.FrameNumber();
                // The file type follows the frame number's parity: frame 4 gives Frame_4.bmp,
                // frame 5 gives Frame_5.jpg.
                string extension = frameNumber % 2 == 0 ? ".bmp" : ".jpg";
                string path = Path.Combine(folder, "Frame_" + frameNumber + extension);

                driver.ClickLater("SaveCurrentImageLink");
                driver.AnswerDialog(dialog => AcceptFileName(dialog, path));

                MainFormDriver.WaitFor(() => File.Exists(path) && new FileInfo(path).Length > 0, "image not saved");
                // The saved bytes must equal what the server draws for that frame, with the same
                // parity passed as the second argument.
                Assert.Equal(ImageExportServer.DrawImage(frameNumber, (ushort)(frameNumber % 2)), File.ReadAllBytes(path));
            }
        }

        [Fact]
        public void SaveAllImagesWritesEachFrameToTheChosenFolder()
        {
            string folder = NewFolder();
            // MostRecentPath is set and saved through reflection before the form is created, so
            // that accepting the folder dialog unchanged picks the test folder.
            Type settingsType = typeof(MainForm).Assembly.GetType("RenleTor.My.MySettings");
            object settings = settingsType.GetProperty("Default").GetValue(null);
            settingsType.GetProperty("MostRecentPath").SetValue(settings, folder);
            settingsType.GetMethod("Save").Invoke(settings, null);

            using (MainFormDriver driver = new MainFormDriver())
            {
                driver.ClickLater("SaveAllImages");
                driver.AnswerDialog(dialog => dialog.AcceptButton.PerformClick());
                MainFormDriver.WaitFor(() => driver.OnUI(() => driver.Control<CheckBox>("SaveAllImages").Checked), "save all not turned on");
                driver.Connect();

                // Both patterns must match, showing frames of both parities were written.
                MainFormDriver.WaitFor(() => Directory.GetFiles(folder, "Frame_*.bmp").Any() && Directory.GetFiles(folder, "Frame_*.jpg").Any(), "frames not saved");
            }
        }

        [Fact]
        public void SensorClosingTheConnectionEndsItWithAMessage()
        {
            using (MainFormDriver driver = new MainFormDriver())
            {
                driver.Connect();
                MainFormDriver.WaitFor(() => driver.FrameNumber() > 0, "no frame shown");

                // The server drops its clients; the form is expected to open a message box, which
                // the test closes before checking the status.
                driver.Sensor.CloseClients();

                driver.AnswerDialog(message => message.Close());
                Assert.Equal("Disconnected", driver.Text("StatusLabel"));
            }
        }

        [Theory]
        [InlineData(0u)]
        [InlineData(3u)]
        public void CorruptHeaderEndsTheConnection(uint version)
        {
            using (MainFormDriver driver = new MainFormDriver())
            {
                // For header versions 0 and 3 the form is expected to disconnect with no frame
                // shown and no dialog open, so only one form stays open.
                driver.Sensor.HeaderVersion = version;
                driver.Connect(waitForConnected: false);

                MainFormDriver.WaitFor(() => driver.Text("StatusLabel") == "Disconnected", "corrupt stream not refused");
                Assert.Equal("0", driver.Text("FrameNumberLabel"));
                Assert.Equal(1, driver.OnUI(() => Application.OpenForms.Count));
            }
        }

        [Fact]
        public void HeaderWithNoImageEndsTheConnection()
        {
            // A plain listener on a free port plays the sensor, so the test decides every byte
            // sent.
            TcpListener sensor = new TcpListener(IPAddress.Loopback, 0);
            sensor.Start();
            using (MainFormDriver driver = new MainFormDriver())
            {
                driver.Connect(waitForConnected: false, port: ((IPEndPoint)sensor.LocalEndpoint).Port);
                using (TcpClient client = sensor.AcceptTcpClient())
                {
                    // A version 2 header whose image size is 0.
                    byte[] header = new byte[PortServer.EXPORT_HEADER_SIZE];
                    // Every other header byte stays zero, including the image size.
                    header[16] = 2;
                    client.GetStream().Write(header, 0, header.Length);

                    // The status is read without waiting on a UI thread that may hang.
                    IAsyncResult status = null;
                    // BeginInvoke with a one-second wait per poll keeps a blocked UI thread from
                    // stalling the test, and EndInvoke is called only after the call has
                    // completed.
                    MainFormDriver.WaitFor(() => (status = driver.Form.BeginInvoke(new Func<string>(() => driver.Form.Controls["StatusLabel"].Text))).AsyncWaitHandle.WaitOne(1000)
                        && (string)driver.Form.EndInvoke(status) == "Disconnected", "a header with no image not refused");
                }
            }
            // Stopped after the driver is disposed, once the form's connection is gone.
            sensor.Stop();
        }

        private static string NewFolder()
        {
            // A hyphen-free GUID gives each test its own folder.
            string folder = Path.Combine(Path.GetTempPath(), "RenleTorTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Types a full path into the file dialog and presses its accept button.</summary>
        private static void AcceptFileName(Form dialog, string path)
        {
            // The file name box is the enabled, visible combo box whose text starts with the
            // suggested Frame_ name, searched through all nested controls.
            Control fileName = AllControls(dialog).First(c => c is ComboBox && c.Enabled && c.Visible && c.Text.StartsWith("Frame_"));
            fileName.Text = path;
            dialog.AcceptButton.PerformClick();
        }

        /// <summary>
        /// Walks depth-first, yielding each control before its children.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in AllControls(child))
                    yield return grandChild;
            }
        }
    }
}
