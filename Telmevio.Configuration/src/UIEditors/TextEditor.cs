/*
 * Edits a text value either as formatted rich text or as raw HTML in a syntax-highlighted source
 * box, and the source toolbar button switches between them. Callers set HtmlEnabled, the
 * tool-visibility flags, the placeholders and FormattedText before showing the form, and
 * TextEditor_Load then hides tools and may force the source view. Text holding tags outside the
 * supported list stays in the source box, and DisableHtmlEditor is set, so it is never parsed into
 * the rich box. On OK the active view is checked again; if unsupported tags remain, HTML mode is
 * turned off and the raw source is stored as plain text for FormattedText or PlainText to return.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Telmevio.Controls;
using Common = Telmevio.Common;

namespace Telmevio.Configuration.UIEditors
{
    public partial class TextEditor : Form
    {
        /// <summary>
        /// When false, FormattedText reads and writes plain text, and Load hides every tool;
        /// btnOK_Click also clears it when unsupported tags are found.
        /// </summary>
        private bool _htmlEnabled = true;
        private bool _showFormatTools;
        private bool _showAlignmentTools;
        private bool _showFontTools;
        private bool _allowEditSourceCode;

        public TextEditor()
        {
            InitializeComponent();
            // Choosing a variable in the tree inserts it as "{Name}" into whichever editor is
            // visible.
            tsVariables.ComboBoxTree.PlaceholderSelected += ComboBoxTreeOnPlaceholderSelected;
            txtSourceCode.Language = FastColoredTextBoxNS.Language.HTML;
        }

        public bool HtmlEnabled
        {
            get { return _htmlEnabled; }
            set { _htmlEnabled = value; }
        }

        /// <summary>
        /// When true, the two views are never converted into each other, and Load opens the source
        /// view with all tools hidden. Only the FormattedText setter and btnOK_Click change it.
        /// </summary>
        public bool DisableHtmlEditor { get; set; }

        /// <summary>
        /// Each tool setter shows or hides its toolbar items at once, including the separator that
        /// follows them.
        /// </summary>
        public bool ShowFormatTools
        {
            get { return _showFormatTools; }
            set
            {
                _showFormatTools = value;
                tsBold.Visible = value;
                tsItalic.Visible = value;
                tsUnderline.Visible = value;
                tsSepFormat.Visible = value;
            }
        }

        public bool ShowAlignmentTools
        {
            get { return _showAlignmentTools; }
            set
            {
                _showAlignmentTools = value;
                tsLeftAlign.Visible = value;
                tsCenterAlign.Visible = value;
                tsRightAlign.Visible = value;
                tsSepAlignment.Visible = value;
            }
        }

        public bool ShowFontTools
        {
            get { return _showFontTools; }
            set
            {
                _showFontTools = value;

                tsFont.Visible = value;
                tsColor.Visible = value;
                tsSepFont.Visible = value;
            }
        }

        public bool AllowEditSourceCode
        {
            get { return _allowEditSourceCode; }
            set
            {
                _allowEditSourceCode = value;
                tsShowSource.Visible = value;
                tsSepSourceCode.Visible = value;
            }
        }

        /// <summary>
        /// Gets/sets the text converted to HTML
        /// </summary>
        public string FormattedText
        {
            // In HTML mode the getter rebuilds HTML from the rich box's content on every read, so
            // it never returns the string that was set verbatim.
            get { return HtmlEnabled ? txtFormattedText.GetHTML(true, true) : txtFormattedText.Text; }

            set
            {
                // The rich box is emptied first, so the unsupported-tag branch leaves it empty and
                // AddHTML starts from nothing.
                txtFormattedText.Clear();

                if (HtmlEnabled)
                {
                    // For example, "<div>x</div>" contains "div", which is not in the list, so the
                    // whole string goes to the source box unparsed.
                    if (HasHtmlCodeForUnsupportedTags(value))
                    {
                        txtSourceCode.Text = value;
                        DisableHtmlEditor = true;
                    }
                    else
                    {
                        txtFormattedText.AddHTML(value);
                    }
                }
                else
                {
                    txtFormattedText.Text = value;
                }
            }
        }

        /// <summary>
        /// Gets/sets the plain text value
        /// </summary>
        public string PlainText
        {
            get { return txtFormattedText.Text; }
            set { txtFormattedText.Text = value; }
        }

        /// <summary>
        /// Sets the variable groups to be removed (separated by a semicolon)
        /// </summary>
        public string RemovePlaceholderGroups
        {
            set
            {
                // Null, empty or whitespace input removes nothing.
                if (string.IsNullOrWhiteSpace(value)) return;

                // "A;B" removes categories A and B, while "A;;B" also passes an empty name to
                // RemoveCategory.
                var categoriesToRemove = value.Split(';');

                foreach (string s in categoriesToRemove)
                    tsVariables.ComboBoxTree.RemoveCategory(s);
            }
        }

        /// <summary>
        /// Despite the name, this removes a whole category named value through RemoveCategory.
        /// </summary>
        public void RemovePlaceholder(string value)
        {
            tsVariables.ComboBoxTree.RemoveCategory(value);
        }

        /// <summary>
        /// Load removes the category with this name before the form is shown.
        /// </summary>
        public string ControlPlaceholderName { get; set; }

        public void AddPlaceholder(string category, string name, string value)
        {
            tsVariables.ComboBoxTree.AddPlaceholder(category, name, value);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // The else binds to the inner if, so with HtmlEnabled false neither check runs and
            // DisableHtmlEditor keeps its value. Otherwise the check can both set and clear the
            // flag.
            if (HtmlEnabled)
                if (tsShowSource.Checked)
                    DisableHtmlEditor = HasHtmlCodeForUnsupportedTags(txtSourceCode.Text);
                else
                    DisableHtmlEditor = HasHtmlCodeForUnsupportedTags(txtFormattedText.GetHTML(true, true));

            // Source text with only supported tags is parsed back into the rich box, so the getter
            // returns the edits made in source view.
            if (!DisableHtmlEditor && tsShowSource.Checked)
                FormattedText = txtSourceCode.Text;

            // Storing the source as plain text with HTML mode off makes FormattedText return it
            // unchanged instead of regenerating it.
            if (DisableHtmlEditor)
            {
                HtmlEnabled = false;
                txtFormattedText.Text = txtSourceCode.Text;
            }

            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void HandleToolbar(object sender, EventArgs e)
        {
            ToolStripButton button = sender as ToolStripButton;
            if (button == null) return;

            // Dispatch uses the designer Name strings, so renaming a button silently disables its
            // action.
            switch (button.Name)
            {
                case "tsBold": // Bold
                    // SelectionFont is null when the selection mixes fonts, and the toggle is then
                    // skipped. XOR flips only the one style bit: Bold|Italic ^ Bold gives Italic.
                    if (txtFormattedText.SelectionFont != null)
                        txtFormattedText.SelectionFont = new Font(txtFormattedText.SelectionFont,
                            txtFormattedText.SelectionFont.Style ^ FontStyle.Bold);
                    break;
                case "tsItalic":
                    if (txtFormattedText.SelectionFont != null)
                        txtFormattedText.SelectionFont = new Font(txtFormattedText.SelectionFont,
                            txtFormattedText.SelectionFont.Style ^ FontStyle.Italic);
                    break;
                case "tsUnderline":
                    if (txtFormattedText.SelectionFont != null)
                        txtFormattedText.SelectionFont = new Font(txtFormattedText.SelectionFont,
                            txtFormattedText.SelectionFont.Style ^ FontStyle.Underline);
                    break;
                case "tsLeftAlign":
                    txtFormattedText.SelectionAlignment = HorizontalAlignment.Left;
                    break;
                case "tsRightAlign":
                    txtFormattedText.SelectionAlignment = HorizontalAlignment.Right;
                    break;
                case "tsCenterAlign":
                    txtFormattedText.SelectionAlignment = HorizontalAlignment.Center;
                    break;
                case "tsFont":
                    // With a mixed selection the dialog starts from the control's font, and the
                    // choice is applied to the whole control.
                    fontDialog.Font = txtFormattedText.SelectionFont ?? txtFormattedText.Font;

                    if (fontDialog.ShowDialog() == DialogResult.OK)
                    {
                        if (txtFormattedText.SelectionFont != null)
                            txtFormattedText.SelectionFont = fontDialog.Font;
                        else
                            txtFormattedText.Font = fontDialog.Font;
                    }

                    break;
                case "tsColor":
                    colorDialog.Color = txtFormattedText.SelectionColor;

                    if (colorDialog.ShowDialog() == DialogResult.OK)
                    {
                        txtFormattedText.SelectionColor = colorDialog.Color;
                    }

                    break;
            }

            // Checked states are refreshed after every action, so they match the new formatting.
            UpdateToolbarState();
        }

        private void UpdateToolbarState()
        {
            // The checked states follow the selection's font, or the control's font when the
            // selection mixes fonts.
            Font fnt = txtFormattedText.Font;
            if (txtFormattedText.SelectionFont != null)
                fnt = txtFormattedText.SelectionFont;

            tsBold.Checked = fnt.Bold;
            tsItalic.Checked = fnt.Italic;
            tsUnderline.Checked = fnt.Underline;

            tsLeftAlign.Checked = txtFormattedText.SelectionAlignment == HorizontalAlignment.Left;
            tsCenterAlign.Checked = txtFormattedText.SelectionAlignment == HorizontalAlignment.Center;
            tsRightAlign.Checked = txtFormattedText.SelectionAlignment == HorizontalAlignment.Right;
        }

        /// <summary>
        /// The pattern takes "&lt;" plus any following letters. A closing tag such as "&lt;/b&gt;"
        /// yields only "&lt;", which trims to "", so "" is in the list. "&lt;p&gt;Hi&lt;/p&gt;"
        /// gives "p" and "" and returns false, while "&lt;br/&gt;" gives "br" and "&lt;B&gt;" gives
        /// "B", and both return true because the comparison is case-sensitive.
        /// </summary>
        private bool HasHtmlCodeForUnsupportedTags(string html)
        {
            //Supported tags
            var tagList = new List<string>() { "span", "b", "i", "u", "ul", "li", "s", "sub", "sup", "p", "" };
            //Find all tags
            var matches = Regex.Matches(html, @"<[a-zA-Z]*");
            foreach (Match m in matches)
            {
                //First check if the tag is not supported
                //No need to check if the tags are disabled from being editted - in case the text field already holds some html.
                if (!tagList.Contains(m.Value.Trim('<')))
                    return true;
            }

            return false;
        }

        private void htmlRichTextBox_SelectionChanged(object sender, EventArgs e)
        {
            // Toolbar refresh is skipped while the rich box reports InternalUpdating.
            if (txtFormattedText.InternalUpdating) return;

            UpdateToolbarState();
        }

        private void ComboBoxTreeOnPlaceholderSelected(object sender, Common.EventArgs<PlaceholderInfo> e)
        {
            if (e.Value == null) return;

            // A placeholder named Date is inserted as "{Date}".
            var ph = "{" + e.Value.Name + "}";
            // In the source view the placeholder goes into the source box, which the toggle and
            // OK read back.
            if (tsShowSource.Checked)
            {
                txtSourceCode.SelectedText = ph;
                return;
            }

            // The caret is moved past the inserted text: a start of 10 with "{Date}", which is 6
            // long, ends at 16.
            var currentSelection = txtFormattedText.SelectionStart;
            txtFormattedText.SelectedText = ph;
            txtFormattedText.SelectionStart = currentSelection + ph.Length;
        }

        private void tsShowSource_Click(object sender, EventArgs e)
        {
            // Formatting tools act only on the rich box, so they are disabled in source view.
            tsBold.Enabled = !tsShowSource.Checked;
            tsItalic.Enabled = !tsShowSource.Checked;
            tsUnderline.Enabled = !tsShowSource.Checked;
            tsLeftAlign.Enabled = !tsShowSource.Checked;
            tsRightAlign.Enabled = !tsShowSource.Checked;
            tsCenterAlign.Enabled = !tsShowSource.Checked;
            tsFont.Enabled = !tsShowSource.Checked;
            tsColor.Enabled = !tsShowSource.Checked;

            // The source box copies the rich box's position, size and anchors, so it takes the
            // same place.
            txtSourceCode.Location = txtFormattedText.Location;
            txtSourceCode.Size = txtFormattedText.Size;
            txtSourceCode.Anchor = txtFormattedText.Anchor;
            if (tsShowSource.Checked)
            {
                // With DisableHtmlEditor set, the source box keeps its existing text and the rich
                // box is not refilled when switching back, so it stays empty.
                if (!DisableHtmlEditor)
                    txtSourceCode.Text = FormattedText;

                txtFormattedText.Visible = false;
                txtSourceCode.Visible = true;
            }
            else
            {
                // Going back through the FormattedText setter can itself set DisableHtmlEditor
                // when the edited source gains unsupported tags.
                if (!DisableHtmlEditor)
                    FormattedText = txtSourceCode.Text;

                txtSourceCode.Visible = false;
                txtFormattedText.Visible = true;
            }
        }

        private void TextEditor_Load(object sender, EventArgs e)
        {
            RemovePlaceholder(ControlPlaceholderName);

            // Plain mode offers no formatting, so every tool group and the source toggle are
            // hidden.
            if (!_htmlEnabled)
            {
                ShowFormatTools = false;
                ShowAlignmentTools = false;
                ShowFontTools = false;
                AllowEditSourceCode = false;
            }

            if (DisableHtmlEditor)
            {
                ShowFormatTools = false;
                ShowAlignmentTools = false;
                ShowFontTools = false;
                AllowEditSourceCode = false;

                // Setting Checked in code does not raise Click, so the handler is called directly
                // to swap the views. With the toggle hidden, the form stays in source view.
                tsShowSource.Checked = true;
                tsShowSource_Click(tsShowSource, EventArgs.Empty);
            }
        }
    }
}
