namespace LantaLin
{
    partial class Form1
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ProgressBar total_progress_bar;
        private System.Windows.Forms.Label total_progress_label;
        private System.Windows.Forms.ProgressBar download_progress_bar;
        private System.Windows.Forms.Label download_progress_label;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label updating_banner;

        #region Windows Form Designer generated code

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            total_progress_bar = new ProgressBar();
            total_progress_label = new Label();
            download_progress_bar = new ProgressBar();
            download_progress_label = new Label();
            pictureBox1 = new PictureBox();
            updating_banner = new Label();
            ((System.ComponentModel.ISupportInitialize)pictureBox1).BeginInit();
            SuspendLayout();
            // 
            // total_progress_bar
            // 
            total_progress_bar.Location = new Point(12, 131);
            total_progress_bar.Name = "total_progress_bar";
            total_progress_bar.Size = new Size(555, 13);
            total_progress_bar.TabIndex = 0;
            // 
            // total_progress_label
            // 
            total_progress_label.AutoSize = true;
            total_progress_label.Location = new Point(10, 113);
            total_progress_label.Name = "total_progress_label";
            total_progress_label.Size = new Size(80, 15);
            total_progress_label.TabIndex = 1;
            total_progress_label.Text = "Total Progress";
            // 
            // download_progress_bar
            // 
            download_progress_bar.Location = new Point(12, 93);
            download_progress_bar.Name = "download_progress_bar";
            download_progress_bar.Size = new Size(555, 13);
            download_progress_bar.TabIndex = 2;
            // 
            // download_progress_label
            // 
            download_progress_label.AutoSize = true;
            download_progress_label.Location = new Point(10, 75);
            download_progress_label.Name = "download_progress_label";
            download_progress_label.Size = new Size(113, 15);
            download_progress_label.TabIndex = 3;
            download_progress_label.Text = "Starting download...";
            // 
            // pictureBox1
            // 
            pictureBox1.BackgroundImageLayout = ImageLayout.Stretch;
            pictureBox1.Image = (Image)resources.GetObject("pictureBox1.Image");
            pictureBox1.Location = new Point(503, 12);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(64, 64);
            pictureBox1.SizeMode = PictureBoxSizeMode.Zoom;
            pictureBox1.TabIndex = 4;
            pictureBox1.TabStop = false;
            // 
            // updating_banner
            // 
            updating_banner.AutoSize = true;
            updating_banner.Font = new Font("Segoe UI", 24F, FontStyle.Bold, GraphicsUnit.Point, 0);
            updating_banner.Location = new Point(12, 12);
            updating_banner.Name = "updating_banner";
            updating_banner.Size = new Size(362, 45);
            updating_banner.TabIndex = 5;
            updating_banner.Text = "Updating... hang tight!";
            // 
            // Form1
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(579, 157);
            Controls.Add(updating_banner);
            Controls.Add(pictureBox1);
            Controls.Add(download_progress_label);
            Controls.Add(download_progress_bar);
            Controls.Add(total_progress_label);
            Controls.Add(total_progress_bar);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            HelpButton = true;
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            Name = "Form1";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "GalratixLauncher Update Assistant";
            FormClosing += new FormClosingEventHandler(Form1_FormClosing);
            Load += Form1_Load;
            ((System.ComponentModel.ISupportInitialize)pictureBox1).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
