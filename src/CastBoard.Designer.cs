namespace CastConsole
{
    partial class CastBoard
    {
        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナで生成されたコード

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.audioLabel = new System.Windows.Forms.Label();
            this.audioComboBox = new System.Windows.Forms.ComboBox();
            this.videoCheckBox = new System.Windows.Forms.CheckBox();
            this.videoComboBox = new System.Windows.Forms.ComboBox();
            this.previewPanel = new System.Windows.Forms.Panel();
            this.axWindowsMediaPlayer = new AxWMPLib.AxWindowsMediaPlayer();
            this.recordButton = new System.Windows.Forms.Button();
            this.peerListView = new System.Windows.Forms.ListView();
            this.nameColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.addressColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.statusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.registerTimer = new System.Windows.Forms.Timer(this.components);
            this.statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // audioLabel
            // 
            this.audioLabel.AutoSize = true;
            this.audioLabel.Location = new System.Drawing.Point(12, 15);
            this.audioLabel.Name = "audioLabel";
            this.audioLabel.Size = new System.Drawing.Size(34, 12);
            this.audioLabel.TabIndex = 0;
            this.audioLabel.Text = "Audio";
            // 
            // audioComboBox
            // 
            this.audioComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.audioComboBox.FormattingEnabled = true;
            this.audioComboBox.Location = new System.Drawing.Point(72, 12);
            this.audioComboBox.Name = "audioComboBox";
            this.audioComboBox.Size = new System.Drawing.Size(260, 20);
            this.audioComboBox.TabIndex = 1;
            // 
            // videoCheckBox
            // 
            this.videoCheckBox.AutoSize = true;
            this.videoCheckBox.Location = new System.Drawing.Point(12, 41);
            this.videoCheckBox.Name = "videoCheckBox";
            this.videoCheckBox.Size = new System.Drawing.Size(52, 16);
            this.videoCheckBox.TabIndex = 2;
            this.videoCheckBox.Text = "Video";
            this.videoCheckBox.UseVisualStyleBackColor = true;
            // 
            // videoComboBox
            // 
            this.videoComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.videoComboBox.FormattingEnabled = true;
            this.videoComboBox.Location = new System.Drawing.Point(72, 39);
            this.videoComboBox.Name = "videoComboBox";
            this.videoComboBox.Size = new System.Drawing.Size(260, 20);
            this.videoComboBox.TabIndex = 3;
            // 
            // previewPanel
            // 
            this.previewPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.previewPanel.Location = new System.Drawing.Point(12, 66);
            this.previewPanel.Name = "previewPanel";
            this.previewPanel.Size = new System.Drawing.Size(156, 120);
            this.previewPanel.TabIndex = 4;
            // 
            // axWindowsMediaPlayer
            // 
            this.axWindowsMediaPlayer.BackColor = System.Drawing.Color.Black;
            this.axWindowsMediaPlayer.Location = new System.Drawing.Point(176, 66);
            this.axWindowsMediaPlayer.Name = "axWindowsMediaPlayer";
            this.axWindowsMediaPlayer.Size = new System.Drawing.Size(156, 120);
            this.axWindowsMediaPlayer.TabIndex = 5;
            // 
            // recordButton
            // 
            this.recordButton.Location = new System.Drawing.Point(12, 192);
            this.recordButton.Name = "recordButton";
            this.recordButton.Size = new System.Drawing.Size(320, 40);
            this.recordButton.TabIndex = 6;
            this.recordButton.Text = "Record";
            this.recordButton.UseVisualStyleBackColor = true;
            this.recordButton.Click += new System.EventHandler(this.recordButton_Click);
            // 
            // peerListView
            // 
            this.peerListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.nameColumnHeader,
            this.addressColumnHeader});
            this.peerListView.FullRowSelect = true;
            this.peerListView.Location = new System.Drawing.Point(344, 12);
            this.peerListView.Name = "peerListView";
            this.peerListView.Size = new System.Drawing.Size(244, 220);
            this.peerListView.TabIndex = 7;
            this.peerListView.UseCompatibleStateImageBehavior = false;
            this.peerListView.View = System.Windows.Forms.View.Details;
            // 
            // nameColumnHeader
            // 
            this.nameColumnHeader.Text = "Name";
            this.nameColumnHeader.Width = 120;
            // 
            // addressColumnHeader
            // 
            this.addressColumnHeader.Text = "Address";
            this.addressColumnHeader.Width = 120;
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusLabel});
            this.statusStrip.Location = new System.Drawing.Point(0, 244);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(600, 22);
            this.statusStrip.TabIndex = 8;
            // 
            // statusLabel
            // 
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(44, 17);
            this.statusLabel.Text = "Defualt";
            // 
            // registerTimer
            // 
            this.registerTimer.Interval = 2000;
            this.registerTimer.Tick += new System.EventHandler(this.registerTimer_Tick);
            // 
            // CastBoard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(600, 266);
            this.Controls.Add(this.audioLabel);
            this.Controls.Add(this.audioComboBox);
            this.Controls.Add(this.videoCheckBox);
            this.Controls.Add(this.videoComboBox);
            this.Controls.Add(this.previewPanel);
            this.Controls.Add(this.axWindowsMediaPlayer);
            this.Controls.Add(this.recordButton);
            this.Controls.Add(this.peerListView);
            this.Controls.Add(this.statusStrip);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "CastBoard";
            this.Text = "CastConsole";
            this.Load += new System.EventHandler(this.CastBoard_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CastBoard_FormClosing);
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label audioLabel;
        private System.Windows.Forms.ComboBox audioComboBox;
        private System.Windows.Forms.CheckBox videoCheckBox;
        private System.Windows.Forms.ComboBox videoComboBox;
        private System.Windows.Forms.Panel previewPanel;
        private AxWMPLib.AxWindowsMediaPlayer axWindowsMediaPlayer;
        private System.Windows.Forms.Button recordButton;
        private System.Windows.Forms.ListView peerListView;
        private System.Windows.Forms.ColumnHeader nameColumnHeader;
        private System.Windows.Forms.ColumnHeader addressColumnHeader;
        private System.Windows.Forms.StatusStrip statusStrip;
        private System.Windows.Forms.ToolStripStatusLabel statusLabel;
        private System.Windows.Forms.Timer registerTimer;
    }
}
