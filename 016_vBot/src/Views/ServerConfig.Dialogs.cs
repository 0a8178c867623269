/*
 * Defines the About form: InitializeComponent builds a fixed-size dialog with a logo, three
 * labels, an information text box and a close button. The constructor then replaces the label
 * placeholders with product, build and description values from Launcher.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace vBot.Views
{
    internal class AboutDialog : Form
    {
        private IContainer components;

        private PictureBox logoPictureBox;

        private Button closeButton;

        private RichTextBox infoRichTextBox;

        private Label productLabel;

        private Label descriptionLabel;

        private Label buildLabel;

        /// <summary>
        /// The labels must be set after InitializeComponent, because that method assigns
        /// placeholder text which would otherwise overwrite these values.
        /// </summary>
        public AboutDialog()
        {
            this.InitializeComponent();
            this.productLabel.Text = Launcher.ProductName;
            this.buildLabel.Text = Launcher.BuildLabel;
            this.descriptionLabel.Text = Launcher.Description;
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Releases the designer component container, if one was created, before the base form
        /// disposes its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AboutDialog));
            this.logoPictureBox = new PictureBox();
            this.closeButton = new Button();
            this.infoRichTextBox = new RichTextBox();
            this.productLabel = new Label();
            this.descriptionLabel = new Label();
            this.buildLabel = new Label();
            ((ISupportInitialize)this.logoPictureBox).BeginInit();
            this.SuspendLayout();
            // 
            // logoPictureBox
            // 
            this.logoPictureBox.Image = global::vBot.Properties.Resources.Logo;
            this.logoPictureBox.Location = new Point(12, 8);
            this.logoPictureBox.Name = StringTable.Get(18588);
            this.logoPictureBox.Size = new Size(129, 129);
            this.logoPictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
            this.logoPictureBox.TabIndex = 0;
            this.logoPictureBox.TabStop = false;
            // 
            // closeButton
            // 
            this.closeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.closeButton.Font = new Font(StringTable.Get(19255), 11.25F, FontStyle.Bold, GraphicsUnit.Point);
            this.closeButton.ForeColor = Color.White;
            this.closeButton.Location = new Point(12, 317);
            this.closeButton.Name = StringTable.Get(19205);
            this.closeButton.Size = new Size(110, 32);
            this.closeButton.TabIndex = 0;
            this.closeButton.Text = StringTable.Get(19212);
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new EventHandler(this.closeButton_Click);
            // 
            // infoRichTextBox
            // 
            this.infoRichTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.infoRichTextBox.BorderStyle = BorderStyle.None;
            this.infoRichTextBox.ForeColor = Color.DimGray;
            this.infoRichTextBox.Location = new Point(160, 57);
            this.infoRichTextBox.Name = StringTable.Get(19209);
            this.infoRichTextBox.Size = new Size(401, 281);
            this.infoRichTextBox.TabIndex = 2;
            this.infoRichTextBox.Text = resources.GetString(StringTable.Get(19229));
            // 
            // productLabel
            // 
            this.productLabel.AutoSize = true;
            this.productLabel.Font = new Font(StringTable.Get(19710), 14.25F, FontStyle.Regular, GraphicsUnit.Point);
            this.productLabel.ForeColor = Color.FromArgb(0, 0, 0);
            this.productLabel.Location = new Point(160, 8);
            this.productLabel.Name = StringTable.Get(19504);
            this.productLabel.Size = new Size(61, 25);
            this.productLabel.TabIndex = 4;
            this.productLabel.Text = StringTable.Get(18424);
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.AutoSize = true;
            this.descriptionLabel.Font = new Font(StringTable.Get(19710), 9.75F, FontStyle.Regular, GraphicsUnit.Point);
            this.descriptionLabel.ForeColor = Color.FromArgb(0, 0, 0);
            this.descriptionLabel.Location = new Point(162, 33);
            this.descriptionLabel.Name = StringTable.Get(20626);
            this.descriptionLabel.Size = new Size(211, 17);
            this.descriptionLabel.TabIndex = 4;
            this.descriptionLabel.Text = StringTable.Get(20677);
            // 
            // buildLabel
            // 
            this.buildLabel.AutoSize = true;
            this.buildLabel.Font = new Font(StringTable.Get(19710), 10.25F, FontStyle.Regular, GraphicsUnit.Point);
            this.buildLabel.ForeColor = Color.FromArgb(0, 0, 0);
            this.buildLabel.Location = new Point(227, 12);
            this.buildLabel.Name = StringTable.Get(20535);
            this.buildLabel.Size = new Size(46, 19);
            this.buildLabel.TabIndex = 4;
            this.buildLabel.Text = StringTable.Get(20495);
            // 
            // AboutDialog
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = Color.White;
            this.ClientSize = new Size(588, 361);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.descriptionLabel);
            this.Controls.Add(this.buildLabel);
            this.Controls.Add(this.productLabel);
            this.Controls.Add(this.infoRichTextBox);
            this.Controls.Add(this.logoPictureBox);
            this.Font = new Font(StringTable.Get(19710), 9F, FontStyle.Regular, GraphicsUnit.Point);
            this.ForeColor = SystemColors.ControlText;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MaximumSize = new Size(604, 400);
            this.MinimizeBox = false;
            this.Name = StringTable.Get(20497);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = StringTable.Get(20585);
            ((ISupportInitialize)this.logoPictureBox).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
