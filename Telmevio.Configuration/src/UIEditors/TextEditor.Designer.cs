using System.Drawing;
using System.Windows.Forms;
using Telmevio.Configuration.Properties;
using Telmevio.Controls;
using FastColoredTextBoxNS;

namespace Telmevio.Configuration.UIEditors
{
    partial class TextEditor
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TextEditor));
            toolStrip1 = new System.Windows.Forms.ToolStrip();
            tsBold = new System.Windows.Forms.ToolStripButton();
            tsItalic = new System.Windows.Forms.ToolStripButton();
            tsUnderline = new System.Windows.Forms.ToolStripButton();
            tsSepFormat = new System.Windows.Forms.ToolStripSeparator();
            tsLeftAlign = new System.Windows.Forms.ToolStripButton();
            tsCenterAlign = new System.Windows.Forms.ToolStripButton();
            tsRightAlign = new System.Windows.Forms.ToolStripButton();
            tsSepAlignment = new System.Windows.Forms.ToolStripSeparator();
            tsFont = new System.Windows.Forms.ToolStripButton();
            tsColor = new System.Windows.Forms.ToolStripButton();
            tsSepFont = new System.Windows.Forms.ToolStripSeparator();
            tsShowSource = new System.Windows.Forms.ToolStripButton();
            tsSepSourceCode = new System.Windows.Forms.ToolStripSeparator();
            tsLabelVariables = new System.Windows.Forms.ToolStripLabel();
            tsVariables = new ToolStripPlaceholderComboBox();
            toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            btnOK = new System.Windows.Forms.Button();
            btnCancel = new System.Windows.Forms.Button();
            colorDialog = new System.Windows.Forms.ColorDialog();
            fontDialog = new System.Windows.Forms.FontDialog();
            txtFormattedText = new HtmlRichTextBox();
            txtSourceCode = new FastColoredTextBox();
            toolStrip1.SuspendLayout();
            SuspendLayout();
            // 
            // toolStrip1
            // 
            toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { tsBold, tsItalic, tsUnderline, tsSepFormat, tsLeftAlign, tsCenterAlign, tsRightAlign, tsSepAlignment, tsFont, tsColor, tsSepFont, tsShowSource, tsSepSourceCode, tsLabelVariables, tsVariables, toolStripLabel1 });
            toolStrip1.Location = new System.Drawing.Point(0, 0);
            toolStrip1.Name = "toolStrip1";
            toolStrip1.Size = new System.Drawing.Size(526, 25);
            toolStrip1.TabIndex = 0;
            toolStrip1.Text = "toolStrip1";
            // 
            // tsBold
            // 
            tsBold.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            tsBold.Image = Resources.text_bold;
            tsBold.ImageTransparentColor = System.Drawing.Color.Magenta;
            tsBold.Name = "tsBold";
            tsBold.Size = new System.Drawing.Size(23, 22);
            tsBold.Text = "Bold";
            tsBold.Click += new System.EventHandler(HandleToolbar);
            // 
            // tsItalic
            // 
            tsItalic.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            tsItalic.Image = Resources.text_italic;
            tsItalic.ImageTransparentColor = System.Drawing.Color.Magenta;
            tsItalic.Name = "tsItalic";
            tsItalic.Size = new System.Drawing.Size(23, 22);
            tsItalic.Text = "Italic";
            tsItalic.Click += new System.EventHandler(HandleToolbar);
            // 
            // tsUnderline
            // 
            tsUnderline.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            tsUnderline.Image = Resources.text_underline;
            tsUnderline.ImageTransparentColor = System.Drawing.Color.Magenta;
            tsUnderline.Name = "tsUnderline";
            tsUnderline.Size = new System.Drawing.Size(23, 22);
            tsUnderline.Text = "Underline";
            tsUnderline.Click += new System.EventHandler(HandleToolbar);
            // 
            // tsSepFormat
            // 
            tsSepFormat.Name = "tsSepFormat";
            tsSepFormat.Size = new System.Drawing.Size(6, 25);
            // 
            // tsLeftAlign
            // 
            tsLeftAlign.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            tsLeftAlign.Image = Resources.text_align_left;
            tsLeftAlign.ImageTransparentColor = System.Drawing.Color.Magenta;
            tsLeftAlign.Name = "tsLeftAlign";
            tsLeftAlign.Size = new System.Drawing.Size(23, 22);
            tsLeftAlign.Text = "Left";
            tsLeftAlign.Click += new System.EventHandler(HandleToolbar);
            // 
            // tsCenterAlign
            // 
            tsCenterAlign.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            tsCenterAlign.Image = Resources.text_align_center;
            tsCenterAlign.ImageTransparentColor = System.Drawing.Color.Magenta;
            tsCenterAlign.Name = "tsCenterAlign";
            tsCenterAlign.Size = new System.Drawing.Size(23, 22);
            tsCenterAlign.Text = "Center";
            tsCenterAlign.Click += new System.EventHandler(HandleToolbar);
            // 
            // tsRightAlign
            // 
            tsRightAlign.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            tsRightAlign.Image = Resources.text_align_right;
            tsRightAlign.ImageTransparentColor = System.Drawing.Color.Magenta;
            tsRightAlign.Name = "tsRightAlign";
            tsRightAlign.Size = new System.Drawing.Size(23, 22);
            tsRightAlign.Text = "Right";
            tsRightAlign.Click += new System.EventHandler(HandleToolbar);
            // 
            // tsSepAlignment
            // 
            tsSepAlignment.Name = "tsSepAlignment";
            tsSepAlignment.Size = new System.Drawing.Size(6, 25);
            // 
            // tsFont
            // 
            tsFont.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            tsFont.Image = Resources.font;
            tsFont.ImageTransparentColor = System.Drawing.Color.Magenta;
            tsFont.Name = "tsFont";
            tsFont.Size = new System.Drawing.Size(23, 22);
            tsFont.Text = "Choose Font";
            tsFont.Click += new System.EventHandler(HandleToolbar);
            // 
            // tsColor
            // 
            tsColor.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            tsColor.Image = Resources.color_swatch;
            tsColor.ImageTransparentColor = System.Drawing.Color.Magenta;
            tsColor.Name = "tsColor";
            tsColor.Size = new System.Drawing.Size(23, 22);
            tsColor.Text = "Choose color";
            tsColor.Click += new System.EventHandler(HandleToolbar);
            // 
            // tsSepFont
            // 
            tsSepFont.Name = "tsSepFont";
            tsSepFont.Size = new System.Drawing.Size(6, 25);
            // 
            // tsShowSource
            // 
            tsShowSource.CheckOnClick = true;
            tsShowSource.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            tsShowSource.Image = Resources.tag;
            tsShowSource.ImageTransparentColor = System.Drawing.Color.Magenta;
            tsShowSource.Name = "tsShowSource";
            tsShowSource.Size = new System.Drawing.Size(23, 22);
            tsShowSource.Text = "Show HTML Code";
            tsShowSource.Click += new System.EventHandler(tsShowSource_Click);
            // 
            // tsSepSourceCode
            // 
            tsSepSourceCode.Name = "tsSepSourceCode";
            tsSepSourceCode.Size = new System.Drawing.Size(6, 25);
            // 
            // tsLabelVariables
            // 
            tsLabelVariables.Name = "tsLabelVariables";
            tsLabelVariables.Size = new System.Drawing.Size(74, 22);
            tsLabelVariables.Text = "Add Variable";
            // 
            // tsVariables
            // 
            tsVariables.AutoSize = false;
            tsVariables.Margin = new System.Windows.Forms.Padding(0, 2, 0, 2);
            tsVariables.Name = "tsVariables";
            tsVariables.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            tsVariables.Size = new System.Drawing.Size(186, 21);
            // 
            // toolStripLabel1
            // 
            toolStripLabel1.Name = "toolStripLabel1";
            toolStripLabel1.Size = new System.Drawing.Size(0, 22);
            // 
            // btnOK
            // 
            btnOK.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            btnOK.Location = new System.Drawing.Point(358, 181);
            btnOK.Name = "btnOK";
            btnOK.Size = new System.Drawing.Size(75, 23);
            btnOK.TabIndex = 1;
            btnOK.Text = "OK";
            btnOK.UseVisualStyleBackColor = true;
            btnOK.Click += new System.EventHandler(btnOK_Click);
            // 
            // btnCancel
            // 
            btnCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnCancel.Location = new System.Drawing.Point(439, 181);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(75, 23);
            btnCancel.TabIndex = 2;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += new System.EventHandler(btnCancel_Click);
            // 
            // fontDialog
            // 
            fontDialog.Color = System.Drawing.SystemColors.ControlText;
            // 
            // txtFormattedText
            // 
            txtFormattedText.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            txtFormattedText.Location = new System.Drawing.Point(6, 28);
            txtFormattedText.Name = "txtFormattedText";
            txtFormattedText.Size = new System.Drawing.Size(508, 147);
            txtFormattedText.TabIndex = 3;
            txtFormattedText.Text = "";
            txtFormattedText.SelectionChanged += new System.EventHandler(htmlRichTextBox_SelectionChanged);
            // 
            // txtSourceCode
            // 
            txtSourceCode.AllowDrop = true;
            txtSourceCode.AutoScrollMinSize = new System.Drawing.Size(25, 15);
            txtSourceCode.BackBrush = null;
            txtSourceCode.Cursor = System.Windows.Forms.Cursors.IBeam;
            txtSourceCode.DisabledColor = System.Drawing.Color.FromArgb(100, 180, 180, 180);
            txtSourceCode.Font = new System.Drawing.Font("Consolas", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            txtSourceCode.Location = new System.Drawing.Point(68, 181);
            txtSourceCode.Name = "txtSourceCode";
            txtSourceCode.Paddings = new System.Windows.Forms.Padding(0);
            txtSourceCode.SelectionColor = System.Drawing.Color.FromArgb(50, 0, 0, 255);
            txtSourceCode.Size = new System.Drawing.Size(160, 23);
            txtSourceCode.TabIndex = 4;
            txtSourceCode.Visible = false;
            // 
            // TextEditor
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new System.Drawing.Size(526, 216);
            Controls.Add(txtSourceCode);
            Controls.Add(txtFormattedText);
            Controls.Add(btnCancel);
            Controls.Add(btnOK);
            Controls.Add(toolStrip1);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            MinimizeBox = false;
            MinimumSize = new System.Drawing.Size(500, 180);
            Name = "TextEditor";
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Text Editor";
            Load += new System.EventHandler(TextEditor_Load);
            toolStrip1.ResumeLayout(false);
            toolStrip1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private ToolStrip toolStrip1;
        private Button btnOK;
        private Button btnCancel;
        private ToolStripButton tsBold;
        private ToolStripButton tsItalic;
        private ToolStripButton tsUnderline;
        private ToolStripSeparator tsSepFormat;
        private ToolStripButton tsLeftAlign;
        private ToolStripButton tsCenterAlign;
        private ToolStripButton tsRightAlign;
        private ToolStripSeparator tsSepAlignment;
        private ToolStripButton tsFont;
        private ToolStripButton tsColor;
        private ColorDialog colorDialog;
        private FontDialog fontDialog;
        private HtmlRichTextBox txtFormattedText;
        private ToolStripSeparator tsSepFont;
        private ToolStripLabel tsLabelVariables;
        private ToolStripPlaceholderComboBox tsVariables;
        private ToolStripLabel toolStripLabel1;
        private ToolStripButton tsShowSource;
        private ToolStripSeparator tsSepSourceCode;
        private FastColoredTextBox txtSourceCode;
    }
}
