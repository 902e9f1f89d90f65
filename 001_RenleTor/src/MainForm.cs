using System;
using System.Linq;
using System.Windows.Forms;
using System.Net.Sockets;
using System.IO;

namespace RenleTor
{
    public partial class MainForm : Form
    {
        //  Globals ---------------------------------
        public static int MAXIMUM_BUFFER_SIZE = 3840000;
        /// <summary>
        /// Declared as object, so every use passes through Convert; 4 * 16 gives a 64-byte header
        /// ahead of each image.
        /// </summary>
        public static object BANNER_IMAGE_EXPORT_HEADER_SIZE = 4 * 16;

        //  Locals ----------------------------------
        private TcpClient TCPClient;
        private NetworkStream TCPStream;
        /// <summary>
        /// Holds one packet, header first and then image bytes; sized MAXIMUM_BUFFER_SIZE + 1, so
        /// 3,840,001 bytes.
        /// </summary>
        private System.Byte[] ImageDataBytes;
        /// <summary>
        /// Bytes of the current packet already in ImageDataBytes; the next Read writes at this
        /// offset.
        /// </summary>
        private ulong ImageByteCount;
        /// <summary>
        /// Size of the next Read; the tick handler reads only once at least this many bytes are
        /// available.
        /// </summary>
        private ulong ImageBytesNeeded;
        private uint HeaderVersion;
        private uint HeaderImageSizeBytes;
        private uint HeaderImageFrameNumber;
        private ushort HeaderImageWidth;
        private ushort HeaderImageHeight;
        private ushort HeaderImageType;
        private int FormDefaultWidth;
        private int FormDefaultHeight;
        private System.Byte[] ImageSaveBytes;
        private ulong ImageSaveByteCount;
        private bool SaveAllActive;
        private string SaveAllPath;
        //  -----------------------------------------
        //  Form Event handlers ---------------------
        //  -----------------------------------------
        private void OnFormLoad(System.Object sender, System.EventArgs e)
        {
            // Captured before the zoom list is filled, because setting SelectedIndex below runs
            // OnZoomLevelChanged, which sizes the form from these values.
            FormDefaultWidth = this.Width;
            FormDefaultHeight = this.Height;

            //  Pre-format the zoom combo list
            FrameNumberLabel.Text = "0";
            SaveCurrentImageLink.Enabled = false;

            ZoomLevelComboBox.Items.Add("1x");
            ZoomLevelComboBox.Items.Add("2x");
            ZoomLevelComboBox.Items.Add("3x");
            ZoomLevelComboBox.SelectedIndex = 0;

            //  Pre-dimension the data buffers
            ImageDataBytes = new System.Byte[MAXIMUM_BUFFER_SIZE + 1];
            ImageByteCount = 0;
            ImageBytesNeeded = 0;

            ImageSaveBytes = new System.Byte[MAXIMUM_BUFFER_SIZE + 1];
            ImageSaveByteCount = 0;

            //  Turn off the update timer
            //  Note VS C++ attaches timer control to separate thread - AND VB.NET uses User "UI" thread
            //             The timer API goes off and can CONSUME all the other windows on the user's desktop
            //             Use the inteval to allow the user to sees other windows.
            StreamUpdateTimer.Enabled = false;
            // The timer runs on the UI thread; the tick handler turns it off while it works and
            // back on only after a clean pass.
            StreamUpdateTimer.Interval = 1;

            //  Set the controls states
            SetDisconnectedState();

            //  Get the last used save to path        
            RenleTor.My.MySettingsProperty.Settings.Reload();

            // The Personal folder stays the default until a path has been saved once.
            if (!string.IsNullOrEmpty(RenleTor.My.MySettingsProperty.Settings.MostRecentPath))
                SaveAllPath = RenleTor.My.MySettingsProperty.Settings.MostRecentPath;
        }

        private void OnFormClosing(System.Object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            DisconnectFromSensor();
        }

        private void OnConnectButtonClicked(System.Object sender, System.EventArgs e)
        {
            ConnectToSensor();
        }

        private void OnDisconnectButtonClicked(System.Object sender, System.EventArgs e)
        {
            DisconnectFromSensor();
        }

        private void SaveAllImages_CheckedChanged(System.Object sender, System.EventArgs e)
        {
            //  Process save all toggle
            System.Windows.Forms.CheckBox SAButton = (System.Windows.Forms.CheckBox)sender;

            if (SAButton.Checked == true)
            {
                System.Windows.Forms.FolderBrowserDialog folderBrowseDialog = new System.Windows.Forms.FolderBrowserDialog();

                folderBrowseDialog.Description = "Choose the location where the images will be saved to:";
                folderBrowseDialog.SelectedPath = SaveAllPath;

                if (folderBrowseDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    SaveAllPath = folderBrowseDialog.SelectedPath;
                    SaveAllActive = true;

                    //  Store the user's choice in the settings for future use...
                    RenleTor.My.MySettingsProperty.Settings.MostRecentPath = SaveAllPath;
                    RenleTor.My.MySettingsProperty.Settings.Save();
                }
                else
                {
                    // Unchecking raises CheckedChanged again and takes the else branch, so
                    // SaveAllActive stays false after a cancelled dialog.
                    SAButton.Checked = false;
                }
            }
            else
            {
                SaveAllActive = false;
            }
        }

        private void OnSaveImageLinkClicked(System.Object sender, System.EventArgs e)
        {
            //  Prepare a save file dialog
            System.Windows.Forms.SaveFileDialog SaveFileDialog = new System.Windows.Forms.SaveFileDialog();

            SaveFileDialog.Title = "Save Image To Disk";

            //  Set the save option...
            if (HeaderImageType == 0)
            {
                //  BMP
                SaveFileDialog.Filter = "Windows BMP Files (*.bmp)|*.bmp|All Files (*.*)|*.*";
                SaveFileDialog.FilterIndex = 1;
                SaveFileDialog.FileName = "Frame_" + FrameNumberLabel.Text + ".bmp";
            }
            else
            {
                //  JPEG
                SaveFileDialog.Filter = "Jpeg Files (*.jpg)|*.jpg|All Files (*.*)|*.*";
                SaveFileDialog.FilterIndex = 1;
                SaveFileDialog.FileName = "Frame_" + FrameNumberLabel.Text + ".jpg";
            }

            //  Get the file name to save to
            if (SaveFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                //  User cancelled...
                return;
            }

            //  Dump to file
            System.IO.FileStream saveFile = System.IO.File.Open(SaveFileDialog.FileName, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None);
            // ImageSaveBytes holds the last complete image without its 64-byte header.
            saveFile.Write(ImageSaveBytes, 0, (int)ImageSaveByteCount);
            saveFile.Close();
        }

        private void OnZoomLevelChanged(System.Object sender, System.EventArgs e)
        {
            //  Change the width of the form for the desired zoom scale.
            switch (ZoomLevelComboBox.SelectedIndex)
            {
                case 0:
                    // Each zoom step adds 320 x 240 to the form. The picture box is anchored on
                    // all sides in Zoom mode, so at 2x its 320 x 240 grows to 640 x 480.
                    this.Size = new System.Drawing.Size(FormDefaultWidth + 0, FormDefaultHeight + 0);
                    break;
                case 1:
                    this.Size = new System.Drawing.Size(FormDefaultWidth + 320, FormDefaultHeight + 240);
                    break;
                case 2:
                    this.Size = new System.Drawing.Size(FormDefaultWidth + 640, FormDefaultHeight + 480);
                    break;
            }
        }

        private void OnStreamUpdateTimerTick(System.Object sender, System.EventArgs e)
        {
            int totalBytesReceived = 0;
            int bytesIn;

            //  Toggle the read timer off
            StreamUpdateTimer.Enabled = false;

            if (TCPClient == null)
                return;

            //  Check for eth connect failure
            if ((TCPClient.Client.Poll(1, SelectMode.SelectRead) && (TCPClient.Client.Available == 0)))
            {
                //  Connection was closed..
                DisconnectFromSensor();

                // The connection is torn down before the message box, so the timer is already off
                // while the box is shown.
                System.Windows.Forms.MessageBox.Show("The sensor closed the connection." + "\r\n" + "Please verify the sensor's configuration and connections to PC.");

                return;
            }

            //  Get the current amount of data waiting on the eth stream
            totalBytesReceived = TCPClient.Available;

            // Reading only when the whole requested amount is already queued lets Read return
            // without blocking the UI thread.
            while (totalBytesReceived >= (int)ImageBytesNeeded)
            {
                bytesIn = TCPStream.Read(ImageDataBytes, Convert.ToInt32(ImageByteCount), (int)ImageBytesNeeded);

                if (bytesIn > 0)
                {
                    //  Update counters
                    totalBytesReceived -= bytesIn;

                    ImageByteCount += Convert.ToUInt32(bytesIn);
                    
                    //  Process the image export stream...
                    //  Selectively parse data...
                    if (!ProcessImageExportBytes())
                    {
                        //  Eth data stream is corrupt
                        DisconnectFromSensor();

                        // Returning here leaves the timer off; only a new connect restarts it.
                        return;
                    }
                }
            }

            //  Restart the read timer
            StreamUpdateTimer.Enabled = true;
        }

        //  -----------------------------------------
        //  App functions ---------------------------
        //  -----------------------------------------
        private bool ProcessImageExportBytes()
        {   //  Incoming stream always starts with a header of 4 uint32 words. Each one containing ...
            //  1. Header version, size of header is fixed at this time
            //  2. Image Size in bytes, + 64 is the result of how many bytes are needed for the entire packet
            //  3. Frame number, currently this is the image count
            //  4. X & Y sizes in pixels, generates the total dimensions to help understand the buffer size
            
            //  Check if the header fits...
            if (ImageByteCount < Convert.ToUInt64(BANNER_IMAGE_EXPORT_HEADER_SIZE))
            {
                //  Not all of header is received yet, we need more from the tcp stream
                ImageBytesNeeded = Convert.ToUInt64(BANNER_IMAGE_EXPORT_HEADER_SIZE) - ImageByteCount;

                return true;
            }

            //  So how do we know that the packet is an image export stream?  The first word gives us a method to do this.
            if (HeaderImageSizeBytes <= 0)
            {   //  Time to process the header...
                System.IO.MemoryStream memoryStream;
                System.IO.BinaryReader binaryReader;

                memoryStream = new System.IO.MemoryStream(ImageDataBytes);
                binaryReader = new System.IO.BinaryReader(memoryStream);

                // The first 16 bytes are skipped. The version is read at offset 16, the size at
                // 20, the frame number at 24, the width at 28, the height at 30 and, for version
                // 2, the type at 32.
                binaryReader.ReadBytes(16);

                HeaderVersion = binaryReader.ReadUInt32();

                // Together with the next check, only versions 1 and 2 get through; 0 is rejected.
                if (@HeaderVersion <= 0)
                    return false;

                if (HeaderVersion > 2)
                    return false;   //   0,1,2  is the range of versions supported in this program

                // Reset first, so a version 1 header never inherits the type of an earlier version
                // 2 frame.
                HeaderImageType = 0;
             
                HeaderImageSizeBytes = binaryReader.ReadUInt32();
                HeaderImageFrameNumber = binaryReader.ReadUInt32();
                HeaderImageWidth = binaryReader.ReadUInt16();
                HeaderImageHeight = binaryReader.ReadUInt16();

                if (HeaderVersion == 2)
                    HeaderImageType = binaryReader.ReadUInt16();

                binaryReader.Close();

                //  The image must fit in the receive buffer after the header
                if ((long)HeaderImageSizeBytes > (long)ImageDataBytes.Length - Convert.ToInt64(BANNER_IMAGE_EXPORT_HEADER_SIZE))
                    return false;

                if (HeaderImageSizeBytes == 0)
                    return false;

                // From here on a nonzero HeaderImageSizeBytes means the header is parsed and the
                // image body is being collected.
                ImageBytesNeeded = (ulong)HeaderImageSizeBytes;

                return true;
            }
            else
            {   //  Check if remainder of the incoming data is complete
                if (ImageByteCount < (Convert.ToUInt64(BANNER_IMAGE_EXPORT_HEADER_SIZE) + ImageBytesNeeded))
                {
                    //  Not all of message is in yet...
                    ImageBytesNeeded = Convert.ToUInt64(BANNER_IMAGE_EXPORT_HEADER_SIZE) + ImageBytesNeeded - ImageByteCount;

                    return true;
                }
                else
                {
                    //  The image has arrived!  But we need to do it again next time...
                    System.IO.MemoryStream memoryStream;

                    //  Create a stream from the raw bytes
                    memoryStream = new System.IO.MemoryStream(ImageDataBytes, Convert.ToInt32(BANNER_IMAGE_EXPORT_HEADER_SIZE), Convert.ToInt32(HeaderImageSizeBytes));

                    //  Copy the image into the memory stream
                    memoryStream.Write(ImageDataBytes, Convert.ToInt32(BANNER_IMAGE_EXPORT_HEADER_SIZE), Convert.ToInt32(HeaderImageSizeBytes));
                    memoryStream.Position = 0;
                                          
                    //  Record the current image bytes and byte count...
                    ImageSaveBytes = memoryStream.ToArray();
                    // ImageSaveBytes is replaced by a new array here, so the buffer allocated at
                    // load only serves until the first frame.
                    ImageSaveByteCount = (ulong)memoryStream.Length;

                    //  Convert the stream to an image
                    System.Drawing.Image newImage = System.Drawing.Image.FromStream(memoryStream, true);

                    //  Draw the image to the display
                    ImageExportDisplayBox.Image = newImage;

                    //  Update the frame number label
                    FrameNumberLabel.Text = String.Format("{0}", HeaderImageFrameNumber);

                    //  Enable the save image link
                    SaveCurrentImageLink.Enabled = true;

                    //  Process save all active toggle
                    if (SaveAllActive == true)
                    {
                        //  Save images to the selected location
                        try
                        {
                            // Files are named by frame number, so a repeated frame number
                            // overwrites the earlier file.
                            newImage.Save(System.IO.Path.Combine(SaveAllPath, "Frame_" + (HeaderImageFrameNumber) + ((HeaderImageType == 0) ? ".bmp" : ".jpg")));
                        }
                        catch(Exception ex)
                        {
                            //  Possible drive not present problem or permission to save..
                            SaveAllImages.Checked = false;      //  Force the event to turn the image save off...

                            System.Windows.Forms.MessageBox.Show("Unable to save image." + "\r\n" + "\r\n" + "Please verify the following:" + "\r\n" + "* There is sufficient space on the drive" + "\r\n" + "* File write privilege is available at the chosen location" + "\r\n" + "\r\n" + '"' + "Save all images" + '"' + " has been unchecked." + "\r\n" + "\r\n" + "-----------------------------------------------------------------------------" + "\r\n" + "\r\n" + "Low level details:" + "\r\n" + ex.ToString(), "Save Image Problem");

                            // A false return makes the tick handler disconnect from the sensor.
                            return false;
                        }
                    }

                    //  Reset the tcp data buffer
                    HeaderImageSizeBytes = 0;
                    // HeaderImageType is left alone, so the save dialog still offers the extension
                    // of the image on display.
                    HeaderImageFrameNumber = 0;
                    HeaderImageWidth = 0;
                    HeaderImageHeight = 0;

                    ImageByteCount = 0;
                    // Back to waiting for a fresh 64-byte header for the next frame.
                    ImageBytesNeeded = Convert.ToUInt64(BANNER_IMAGE_EXPORT_HEADER_SIZE);

                    return true;
                }
            }
        }

        private bool ConnectToSensor()
        {
            StatusLabel.Text = "Connecting...";

            //  Build the connect form
            ConnectionForm connectionForm = new ConnectionForm();

            if (connectionForm.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                //  Connection failure
                StatusLabel.Text = "Disconnected";

                return false;
            }

            //  Create the new TCP connection
            try
            {
                TCPClient = new TcpClient(ConnectionForm.IPAddress, ConnectionForm.PortNumber);
            }
            catch (Exception exc)
            {
                System.Windows.Forms.MessageBox.Show(exc.Message + "\r\n" + "Open Ethernet Connection Failed");

                StatusLabel.Text = "Disconnected";

                return false;
            }

            //  Connection made - configure tcp object
            TCPClient.SendBufferSize = 100;
            // The socket receive buffer is set to MAXIMUM_BUFFER_SIZE, 3,840,000 bytes.
            TCPClient.ReceiveBufferSize = MAXIMUM_BUFFER_SIZE;
            TCPClient.NoDelay = true;

            //  Create the tcp stream object
            TCPStream = TCPClient.GetStream();

            //  Set Connected app state
            SetConnectedState();

            //  Start the update timer
            StreamUpdateTimer.Enabled = true;

            return true;
        }

        private void DisconnectFromSensor()
        {
            //  Disable the stream update timer
            StreamUpdateTimer.Enabled = false;

            //  Reset the application state
            SetDisconnectedState();

            // TCPClient is null until the first successful connect, and this method also runs on
            // form close and after a failed connect.
            if ((TCPClient == null))
                return;

            TCPStream.Close();

            TCPClient.Close();
        }

        private void SetDisconnectedState()
        {
            //  Toggle the connection control state
            ConnectButton.Enabled = true;
            DisconnectButton.Enabled = false;

            //  Reset the image buffer
            ImageByteCount = 0;
            // Both state changes reset the parser, so every connection starts by reading a header.
            ImageBytesNeeded = Convert.ToUInt64(BANNER_IMAGE_EXPORT_HEADER_SIZE);

            HeaderImageSizeBytes = 0;
            HeaderImageFrameNumber = 0;
            HeaderImageWidth = 0;
            HeaderImageHeight = 0;

            //  Set the connection status
            StatusLabel.Text = "Disconnected";
        }

        private void SetConnectedState()
        {
            //  Toggle the connection controls
            ConnectButton.Enabled = false;
            DisconnectButton.Enabled = true;

            //  Reset the image buffer
            ImageByteCount = 0;
            ImageBytesNeeded = Convert.ToUInt64(BANNER_IMAGE_EXPORT_HEADER_SIZE);

            HeaderImageSizeBytes = 0;
            HeaderImageFrameNumber = 0;
            HeaderImageWidth = 0;
            HeaderImageHeight = 0;

            //  Set the connection status
            StatusLabel.Text = "Connected";
        }
    }

}
