namespace RenleTor
{
	[Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
	public partial class MainForm : System.Windows.Forms.Form
	{
		
		
		//Windows Form overrides dispose to clean up the component list.
		[System.Diagnostics.DebuggerNonUserCode()]
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing && components != null)
				{
					components.Dispose();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
		//Required by the Windows Form Designer
		private System.ComponentModel.IContainer components;

		public MainForm()
		{
			Load += new System.EventHandler(OnFormLoad);
			FormClosing += new System.Windows.Forms.FormClosingEventHandler(OnFormClosing);
			HeaderVersion = 0;
			HeaderImageSizeBytes = 0;
			HeaderImageFrameNumber = 0;
			HeaderImageWidth = 0;
			HeaderImageHeight = 0;
			HeaderImageType = 0;
			FormDefaultWidth = 0;
			FormDefaultHeight = 0;
			SaveAllActive = false;
			SaveAllPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
			InitializeComponent();
		}
		
		//NOTE: The following procedure is required by the Windows Form Designer
		//It can be modified using the Windows Form Designer.  
		//Do not modify it using the code editor.
		[System.Diagnostics.DebuggerStepThrough()]
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.StatusLabel = new System.Windows.Forms.Label();
			this.FrameNumberLabel = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.SaveCurrentImageLink = new System.Windows.Forms.LinkLabel();
			this.ZoomLevelLabel = new System.Windows.Forms.Label();
			this.ImageExportDisplayBox = new System.Windows.Forms.PictureBox();
			this.ConnectButton = new System.Windows.Forms.Button();
			this.DisconnectButton = new System.Windows.Forms.Button();
			this.ZoomLevelComboBox = new System.Windows.Forms.ComboBox();
			this.StreamUpdateTimer = new System.Windows.Forms.Timer(this.components);
			this.SaveAllImages = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.ImageExportDisplayBox)).BeginInit();
			this.SuspendLayout();
			// 
			// StatusLabel
			// 
			this.StatusLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.StatusLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.StatusLabel.Location = new System.Drawing.Point(15, 288);
			this.StatusLabel.Name = "StatusLabel";
			this.StatusLabel.Size = new System.Drawing.Size(82, 18);
			this.StatusLabel.TabIndex = 89;
			this.StatusLabel.Text = "label4";
			this.StatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// FrameNumberLabel
			// 
			this.FrameNumberLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.FrameNumberLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.FrameNumberLabel.Location = new System.Drawing.Point(247, 289);
			this.FrameNumberLabel.Name = "FrameNumberLabel";
			this.FrameNumberLabel.Size = new System.Drawing.Size(74, 18);
			this.FrameNumberLabel.TabIndex = 88;
			this.FrameNumberLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// label1
			// 
			this.label1.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(205, 291);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(39, 13);
			this.label1.TabIndex = 87;
			this.label1.Text = "Frame:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// SaveCurrentImageLink
			// 
			this.SaveCurrentImageLink.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.SaveCurrentImageLink.AutoSize = true;
			this.SaveCurrentImageLink.Location = new System.Drawing.Point(189, 322);
			this.SaveCurrentImageLink.Name = "SaveCurrentImageLink";
			this.SaveCurrentImageLink.Size = new System.Drawing.Size(101, 13);
			this.SaveCurrentImageLink.TabIndex = 86;
			this.SaveCurrentImageLink.TabStop = true;
			this.SaveCurrentImageLink.Text = "Save Current Image";
			// 
			// ZoomLevelLabel
			// 
			this.ZoomLevelLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.ZoomLevelLabel.AutoSize = true;
			this.ZoomLevelLabel.Location = new System.Drawing.Point(220, 17);
			this.ZoomLevelLabel.Name = "ZoomLevelLabel";
			this.ZoomLevelLabel.Size = new System.Drawing.Size(37, 13);
			this.ZoomLevelLabel.TabIndex = 85;
			this.ZoomLevelLabel.Text = "Zoom:";
			// 
			// ImageExportDisplayBox
			// 
			this.ImageExportDisplayBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | (System.Windows.Forms.AnchorStyles.Bottom | (System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)))));
			this.ImageExportDisplayBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.ImageExportDisplayBox.Location = new System.Drawing.Point(10, 41);
			this.ImageExportDisplayBox.Name = "ImageExportDisplayBox";
			this.ImageExportDisplayBox.Size = new System.Drawing.Size(320, 240);
			this.ImageExportDisplayBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.ImageExportDisplayBox.TabIndex = 81;
			this.ImageExportDisplayBox.TabStop = false;
			// 
			// ConnectButton
			// 
			this.ConnectButton.Location = new System.Drawing.Point(23, 12);
			this.ConnectButton.Name = "ConnectButton";
			this.ConnectButton.Size = new System.Drawing.Size(75, 23);
			this.ConnectButton.TabIndex = 82;
			this.ConnectButton.Text = "Connect";
			this.ConnectButton.UseVisualStyleBackColor = true;
			// 
			// DisconnectButton
			// 
			this.DisconnectButton.Location = new System.Drawing.Point(109, 12);
			this.DisconnectButton.Name = "DisconnectButton";
			this.DisconnectButton.Size = new System.Drawing.Size(75, 23);
			this.DisconnectButton.TabIndex = 83;
			this.DisconnectButton.Text = "Disconnect";
			this.DisconnectButton.UseVisualStyleBackColor = true;
			// 
			// ZoomLevelComboBox
			// 
			this.ZoomLevelComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.ZoomLevelComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ZoomLevelComboBox.FormattingEnabled = true;
			this.ZoomLevelComboBox.Location = new System.Drawing.Point(260, 13);
			this.ZoomLevelComboBox.Name = "ZoomLevelComboBox";
			this.ZoomLevelComboBox.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.ZoomLevelComboBox.Size = new System.Drawing.Size(59, 21);
			this.ZoomLevelComboBox.TabIndex = 84;
			// 
			// SaveAllImages
			// 
			this.SaveAllImages.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.SaveAllImages.AutoSize = true;
			this.SaveAllImages.Location = new System.Drawing.Point(46, 319);
			this.SaveAllImages.Name = "SaveAllImages";
			this.SaveAllImages.Size = new System.Drawing.Size(100, 17);
			this.SaveAllImages.TabIndex = 90;
			this.SaveAllImages.Text = "Save all images";
			this.SaveAllImages.UseVisualStyleBackColor = true;
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(340, 343);
			this.Controls.Add(this.SaveAllImages);
			this.Controls.Add(this.StatusLabel);
			this.Controls.Add(this.FrameNumberLabel);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.SaveCurrentImageLink);
			this.Controls.Add(this.ZoomLevelLabel);
			this.Controls.Add(this.ImageExportDisplayBox);
			this.Controls.Add(this.ConnectButton);
			this.Controls.Add(this.DisconnectButton);
			this.Controls.Add(this.ZoomLevelComboBox);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "MainForm";
			this.Text = "Lumetra Image Export - Sample Program v2.0";
			((System.ComponentModel.ISupportInitialize)(this.ImageExportDisplayBox)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		private System.Windows.Forms.Label _StatusLabel;

		private System.Windows.Forms.Label StatusLabel
		{
			get
			{
				return _StatusLabel;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set
			{
				_StatusLabel = value;
			}
		}
	
		private System.Windows.Forms.Label _FrameNumberLabel;

		private System.Windows.Forms.Label FrameNumberLabel
		{
			get
			{
				return _FrameNumberLabel;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set
			{
				_FrameNumberLabel = value;
			}
		}
	
		private System.Windows.Forms.Label _label1;

		private System.Windows.Forms.Label label1
		{
			get
			{
				return _label1;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set
			{
				_label1 = value;
			}
		}
	
		private System.Windows.Forms.LinkLabel _SaveCurrentImageLink;

		private System.Windows.Forms.LinkLabel SaveCurrentImageLink
		{
			get
			{
				return _SaveCurrentImageLink;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set
			{
				System.EventHandler eventHandler = new System.EventHandler(OnSaveImageLinkClicked);
				if (_SaveCurrentImageLink != null)
				{
					_SaveCurrentImageLink.Click -= eventHandler;
				}
				_SaveCurrentImageLink = value;
				if (_SaveCurrentImageLink != null)
				{
					_SaveCurrentImageLink.Click += eventHandler;
				}
			}
		}
	
		private System.Windows.Forms.Label _ZoomLevelLabel;

		private System.Windows.Forms.Label ZoomLevelLabel
		{
			get
			{
				return _ZoomLevelLabel;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set
			{
				_ZoomLevelLabel = value;
			}
		}
	
		private System.Windows.Forms.PictureBox _ImageExportDisplayBox;

		private System.Windows.Forms.PictureBox ImageExportDisplayBox
		{
			get
			{
				return _ImageExportDisplayBox;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set
			{
				_ImageExportDisplayBox = value;
			}
		}
	
		private System.Windows.Forms.Button _ConnectButton;

		private System.Windows.Forms.Button ConnectButton
		{
			get
			{
				return _ConnectButton;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set
			{
				System.EventHandler eventHandler = new System.EventHandler(OnConnectButtonClicked);
				if (_ConnectButton != null)
				{
					_ConnectButton.Click -= eventHandler;
				}
				_ConnectButton = value;
				if (_ConnectButton != null)
				{
					_ConnectButton.Click += eventHandler;
				}
			}
		}
	
		private System.Windows.Forms.Button _DisconnectButton;

		private System.Windows.Forms.Button DisconnectButton
		{
			get
			{
				return _DisconnectButton;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set
			{
				System.EventHandler eventHandler = new System.EventHandler(OnDisconnectButtonClicked);
				if (_DisconnectButton != null)
				{
					_DisconnectButton.Click -= eventHandler;
				}
				_DisconnectButton = value;
				if (_DisconnectButton != null)
				{
					_DisconnectButton.Click += eventHandler;
				}
			}
		}
	
		private System.Windows.Forms.ComboBox _ZoomLevelComboBox;

		private System.Windows.Forms.ComboBox ZoomLevelComboBox
		{
			get
			{
				return _ZoomLevelComboBox;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set
			{
				System.EventHandler eventHandler = new System.EventHandler(OnZoomLevelChanged);
				if (_ZoomLevelComboBox != null)
				{
					_ZoomLevelComboBox.SelectedIndexChanged -= eventHandler;
				}
				_ZoomLevelComboBox = value;
				if (_ZoomLevelComboBox != null)
				{
					_ZoomLevelComboBox.SelectedIndexChanged += eventHandler;
				}
			}
		}
	
		private System.Windows.Forms.Timer _StreamUpdateTimer;

		internal virtual System.Windows.Forms.Timer StreamUpdateTimer
		{
			get
			{
				return _StreamUpdateTimer;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set
			{
				System.EventHandler eventHandler = new System.EventHandler(OnStreamUpdateTimerTick);
				if (_StreamUpdateTimer != null)
				{
					_StreamUpdateTimer.Tick -= eventHandler;
				}
				_StreamUpdateTimer = value;
				if (_StreamUpdateTimer != null)
				{
					_StreamUpdateTimer.Tick += eventHandler;
				}
			}
		}
	
		private System.Windows.Forms.CheckBox _SaveAllImages;

		internal virtual System.Windows.Forms.CheckBox SaveAllImages
		{
			get
			{
				return _SaveAllImages;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set
			{
				System.EventHandler eventHandler = new System.EventHandler(SaveAllImages_CheckedChanged);
				if (_SaveAllImages != null)
				{
					_SaveAllImages.CheckedChanged -= eventHandler;
				}
				_SaveAllImages = value;
				if (_SaveAllImages != null)
				{
					_SaveAllImages.CheckedChanged += eventHandler;
				}
			}
		}
	
	}
	
}
