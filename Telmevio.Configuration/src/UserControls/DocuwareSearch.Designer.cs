namespace Telmevio.Configuration.UserControls
{
  partial class DocuwareSearch
  {
    private global::Telmevio.Controls.Telmevio.Controls.PropertyGridEx gridFields;
    private System.Windows.Forms.GroupBox groupBox1;
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.gridFields = new global::Telmevio.Controls.Telmevio.Controls.PropertyGridEx();
      this.toolStrip1 = new System.Windows.Forms.ToolStrip();
      this.tsLabelFileCabinet = new System.Windows.Forms.ToolStripLabel();
      this.tsComboFileCabinets = new System.Windows.Forms.ToolStripComboBox();
      this.tsSeparatorFileCabinet = new System.Windows.Forms.ToolStripSeparator();
      this.groupBox1.SuspendLayout();
      this.toolStrip1.SuspendLayout();
      this.SuspendLayout();
      // 
      // groupBox1
      // 
      this.groupBox1.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right);
      this.groupBox1.Controls.Add(this.gridFields);
      this.groupBox1.Location = new System.Drawing.Point(6, 28);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new System.Drawing.Size(471, 241);
      this.groupBox1.TabIndex = 2;
      this.groupBox1.TabStop = false;
      this.groupBox1.Text = "Fields from File Cabinet";
      // 
      // gridFields
      // 
      this.gridFields.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right);
      this.gridFields.DocCommentDescription.AutoEllipsis = true;
      this.gridFields.DocCommentDescription.Cursor = System.Windows.Forms.Cursors.Default;
      this.gridFields.DocCommentDescription.Location = new System.Drawing.Point(3, 18);
      this.gridFields.DocCommentDescription.Name = "";
      this.gridFields.DocCommentDescription.Size = new System.Drawing.Size(453, 37);
      this.gridFields.DocCommentDescription.TabIndex = 1;
      this.gridFields.DocCommentImage = null;
      this.gridFields.DocCommentTitle.Cursor = System.Windows.Forms.Cursors.Default;
      this.gridFields.DocCommentTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
      this.gridFields.DocCommentTitle.Location = new System.Drawing.Point(3, 3);
      this.gridFields.DocCommentTitle.Name = "";
      this.gridFields.DocCommentTitle.Size = new System.Drawing.Size(453, 15);
      this.gridFields.DocCommentTitle.TabIndex = 0;
      this.gridFields.DocCommentTitle.UseMnemonic = false;
      this.gridFields.Location = new System.Drawing.Point(6, 19);
      this.gridFields.Name = "gridFields";
      this.gridFields.Size = new System.Drawing.Size(459, 216);
      this.gridFields.TabIndex = 0;
      this.gridFields.ToolStrip.AccessibleName = "ToolBar";
      this.gridFields.ToolStrip.AccessibleRole = System.Windows.Forms.AccessibleRole.ToolBar;
      this.gridFields.ToolStrip.AllowMerge = false;
      this.gridFields.ToolStrip.AutoSize = false;
      this.gridFields.ToolStrip.CanOverflow = false;
      this.gridFields.ToolStrip.Dock = System.Windows.Forms.DockStyle.None;
      this.gridFields.ToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
      this.gridFields.ToolStrip.Location = new System.Drawing.Point(0, 1);
      this.gridFields.ToolStrip.Name = "";
      this.gridFields.ToolStrip.Padding = new System.Windows.Forms.Padding(2, 0, 1, 0);
      this.gridFields.ToolStrip.Size = new System.Drawing.Size(459, 25);
      this.gridFields.ToolStrip.TabIndex = 1;
      this.gridFields.ToolStrip.TabStop = true;
      this.gridFields.ToolStrip.Text = "PropertyGridToolBar";
      // 
      // toolStrip1
      // 
      this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
      this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsLabelFileCabinet,
            this.tsComboFileCabinets,
            this.tsSeparatorFileCabinet});
      this.toolStrip1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
      this.toolStrip1.Location = new System.Drawing.Point(0, 0);
      this.toolStrip1.Name = "toolStrip1";
      this.toolStrip1.Size = new System.Drawing.Size(480, 25);
      this.toolStrip1.TabIndex = 3;
      this.toolStrip1.Text = "toolStrip1";
      // 
      // tsLabelFileCabinet
      // 
      this.tsLabelFileCabinet.Name = "tsLabelFileCabinet";
      this.tsLabelFileCabinet.Size = new System.Drawing.Size(112, 22);
      this.tsLabelFileCabinet.Text = "Choose File Cabinet";
      // 
      // tsComboFileCabinets
      // 
      this.tsComboFileCabinets.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.tsComboFileCabinets.Name = "tsComboFileCabinets";
      this.tsComboFileCabinets.Size = new System.Drawing.Size(121, 25);
      // 
      // tsSeparatorFileCabinet
      // 
      this.tsSeparatorFileCabinet.Name = "tsSeparatorFileCabinet";
      this.tsSeparatorFileCabinet.Size = new System.Drawing.Size(6, 25);
      // 
      // DocuwareSearch
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.toolStrip1);
      this.Controls.Add(this.groupBox1);
      this.MinimumSize = new System.Drawing.Size(480, 200);
      this.Name = "DocuwareSearch";
      this.Size = new System.Drawing.Size(480, 269);
      this.Load += new System.EventHandler(this.DocuwareSearch_Load);
      this.groupBox1.ResumeLayout(false);
      this.toolStrip1.ResumeLayout(false);
      this.toolStrip1.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    private System.Windows.Forms.ToolStrip toolStrip1;
    private System.Windows.Forms.ToolStripLabel tsLabelFileCabinet;
    private System.Windows.Forms.ToolStripComboBox tsComboFileCabinets;
    private System.Windows.Forms.ToolStripSeparator tsSeparatorFileCabinet;
  }
}
