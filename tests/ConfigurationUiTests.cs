/*
 * Drives the Windows Forms parts of the configuration UI without a user. It covers the HTML rich
 * text box, the text editor dialog with its formatting toolbar, source view and placeholder list,
 * the string UI type editor, and the cabinet search control. Find and Tool locate child controls
 * and toolbar items by their designer names. Moq mocks stand in for the editor service and the
 * server proxy, so no real dialog opens and no server is contacted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Moq;
using Telmevio.Configuration;
using Telmevio.Configuration.UIEditors;
using Telmevio.Configuration.UserControls;
using Telmevio.Controls;
using Telmevio.Controls.Telmevio.Controls;
using Telmevio.Docuware;
using Xunit;

namespace Telmevio.Tests
{
    public class ConfigurationUiTests
    {
        private static T Find<T>(Control parent, string name) where T : Control
        {
            // Searches all nested controls; Single fails the test if the name is missing or used
            // twice.
            return (T)parent.Controls.Find(name, true).Single();
        }

        private static T Tool<T>(Control parent, string name) where T : ToolStripItem
        {
            // Every toolbar item is looked up on the strip named "toolStrip1".
            return (T)Find<ToolStrip>(parent, "toolStrip1").Items[name];
        }

        [Theory]
        [InlineData("<p><b>bold</b> <i>italic</i> <u>under</u> <s>strike</s> <b><i>both</i></b></p>")]
        [InlineData("<p>H<sub>2</sub>O x<sup>2</sup> &lt;tag&gt; &amp;</p>")]
        [InlineData("<p style=\"text-align:center\"><span style=\"color:#FF0000;font-size:14pt\">red</span></p><p>next</p>")]
        [InlineData("<ul><li>one</li><li><b>two</b></li></ul><p style=\"text-align:right\">after</p>")]
        public void HtmlRichTextBoxGivesBackTheHtmlOfEachSupportedTag(string html)
        {
            using (var box = new HtmlRichTextBox())
            {
                box.AddHTML(html);

                Assert.Equal(html, box.GetHTML(true, true));
            }
        }

        [Fact]
        public void HtmlRichTextBoxGivesTypedTextTheFormatBeforeIt()
        {
            using (var box = new HtmlRichTextBox())
            {
                box.AddHTML("<p><b>bold</b></p>");
                // The inserted text joins the bold run, so the output holds one b element rather
                // than two.
                box.SelectedText = "er";

                Assert.Equal("<p><b>bolder</b></p>", box.GetHTML(true, true));
            }
        }

        [Fact]
        public void TextEditorShowsTheFormattedTextAndItsSourceAndReturnsTheEdits()
        {
            using (var editor = new TextEditor())
            {
                editor.FormattedText = "<p><b>Hello</b> world</p>";
                editor.Show();
                var box = Find<HtmlRichTextBox>(editor, "txtFormattedText");
                var source = Find<Control>(editor, "txtSourceCode");

                // Characters 0 to 4 ("Hello") read as bold. Then "world", starting at 6, is
                // selected and both toggles act on it, nesting i inside b.
                box.Select(0, 5);
                Assert.True(box.SelectionFont.Bold);
                box.Select(6, 5);
                Tool<ToolStripButton>(editor, "tsBold").PerformClick();
                Tool<ToolStripButton>(editor, "tsItalic").PerformClick();
                Assert.Equal("<p><b>Hello</b> <b><i>world</i></b></p>", editor.FormattedText);

                // While the source view shows, the formatting buttons are disabled and the source
                // holds the current HTML.
                Tool<ToolStripButton>(editor, "tsShowSource").PerformClick();
                Assert.True(source.Visible);
                Assert.False(Tool<ToolStripButton>(editor, "tsBold").Enabled);
                Assert.Equal("<p><b>Hello</b> <b><i>world</i></b></p>", source.Text);
                source.Text = "<p><u>Bye</u></p>";
                // Pressing OK with the source view open returns the edited source as
                // FormattedText.
                Find<Button>(editor, "btnOK").PerformClick();

                Assert.Equal(DialogResult.OK, editor.DialogResult);
                Assert.Equal("<p><u>Bye</u></p>", editor.FormattedText);
            }
        }

        [Fact]
        public void TextEditorOpensTextWithAnUnsupportedTagInTheSourceViewAndReturnsItUnchanged()
        {
            using (var editor = new TextEditor())
            {
                // A div is not supported, so the editor opens straight in the source view and
                // hides both the formatting buttons and the view toggle. The text comes back
                // unchanged.
                editor.FormattedText = "<div>Hello</div>";
                editor.Show();

                Assert.True(Find<Control>(editor, "txtSourceCode").Visible);
                Assert.Equal("<div>Hello</div>", Find<Control>(editor, "txtSourceCode").Text);
                Assert.False(Tool<ToolStripButton>(editor, "tsBold").Visible);
                Assert.False(Tool<ToolStripButton>(editor, "tsShowSource").Visible);

                Find<Button>(editor, "btnOK").PerformClick();
                Assert.Equal("<div>Hello</div>", editor.FormattedText);
            }
        }

        [Fact]
        public void TextEditorInsertsTheChosenPlaceholderAtTheCaret()
        {
            using (var editor = new TextEditor())
            {
                editor.AddPlaceholder("User", "NAME", "Anna");
                editor.AddPlaceholder("Server", "URL", "file:///srv");
                editor.AddPlaceholder("User", "MAIL", "anna@example.org");
                // The "Server" group, named as the control placeholder name, is left out of the
                // list. The list shows each remaining group followed by its indented entries in
                // the order they were added.
                editor.ControlPlaceholderName = "Server";
                editor.Show();
                var box = Find<HtmlRichTextBox>(editor, "txtFormattedText");
                var variables = Tool<ToolStripPlaceholderComboBox>(editor, "tsVariables").ComboBoxTree;
                box.Text = "Hello world";
                box.Select(0, 5);
                box.SelectionFont = new Font(box.Font, FontStyle.Bold);
                box.Select(6, 5);

                Assert.Equal(new[] { "User", "    NAME", "    MAIL" }, variables.Items.Cast<object>().Select(variables.GetItemText));
                // Index 0 is a group heading, and choosing it inserts nothing.
                variables.SelectedIndex = 0;
                Assert.Equal("Hello world", box.Text);
                // Index 2 is MAIL. It replaces the selected "world", and the caret lands after it
                // at 6 + 6 = 12. The inserted text is not bold, and the list goes back to no
                // selection.
                variables.SelectedIndex = 2;

                Assert.Equal("Hello {MAIL}", box.Text);
                Assert.Equal(12, box.SelectionStart);
                Assert.Equal("<p><b>Hello</b> {MAIL}</p>", box.GetHTML(true, false));
                Assert.Equal(-1, variables.SelectedIndex);

                Tool<ToolStripButton>(editor, "tsShowSource").PerformClick();
                var source = Find<TextBox>(editor, "txtSourceCode");
                // In the source view the caret sits just before "</p>", so NAME is inserted there
                // and appears after {MAIL} once the formatted view returns.
                source.Select(source.Text.IndexOf("</p>"), 0);
                variables.SelectedIndex = 1;
                Tool<ToolStripButton>(editor, "tsShowSource").PerformClick();
                Assert.Equal("Hello {MAIL}{NAME}", box.Text);
            }
        }

        [Fact]
        public void UISimpleTypeEditorEditsAStringWithTheValuesExtendedTag()
        {
            // With HtmlEnabled false, the box shows the tags as plain text instead of formatting
            // them.
            var tag = new ExtendedTagAttribute
            {
                Placeholders = new List<Placeholder> { new Placeholder("User", "NAME", "Anna") },
                UIEditorPropertyValues = new Dictionary<string, object> { { "HtmlEnabled", false } }
            };
            // new string builds a separate instance, so the attribute added through TypeDescriptor
            // is tied to this value rather than to the shared literal.
            var value = new string("a <b>b</b>".ToCharArray());
            TypeDescriptor.AddAttributes(value, tag);
            var editorService = new Mock<IWindowsFormsEditorService>();
            // The mocked ShowDialog plays the user. It checks that the dialog lists the group and
            // its one placeholder, sets new plain text and accepts.
            editorService.Setup(s => s.ShowDialog(It.IsAny<Form>())).Returns((Form form) =>
            {
                var variables = Tool<ToolStripPlaceholderComboBox>(form, "tsVariables").ComboBoxTree;
                Assert.Equal(2, variables.Items.Count);
                Assert.Equal("a <b>b</b>", Find<HtmlRichTextBox>(form, "txtFormattedText").Text);
                ((TextEditor)form).PlainText = "c <i>d</i>";
                return DialogResult.OK;
            });
            var provider = new Mock<IServiceProvider>();
            provider.Setup(p => p.GetService(typeof(IWindowsFormsEditorService))).Returns(editorService.Object);

            var edited = new UISimpleTypeEditor().EditValue(null, provider.Object, value);

            Assert.Equal("c <i>d</i>", edited);
            // The returned string carries the same tag instance as the input.
            Assert.Same(tag, TypeDescriptor.GetAttributes(edited)[typeof(ExtendedTagAttribute)]);
        }

        [Fact]
        public void DocuwareSearchListsTheFieldsOfTheChosenCabinetAndReturnsTheCriteria()
        {
            var cabinet = new DocuwareFileCabinet { Name = "Invoices", Guid = Guid.NewGuid() };
            var proxy = new Mock<DocuwareProxyBase>();
            // A blank entry with an empty Guid comes first in the cabinet list, ahead of the
            // selected cabinet.
            proxy.Setup(p => p.GetFileCabinets(true)).Returns(new List<DocuwareFileCabinet>
            {
                new DocuwareFileCabinet { Name = "", Guid = Guid.Empty }, cabinet
            });
            proxy.Setup(p => p.GetFields(cabinet.Guid)).Returns(new List<DocuwareField>
            {
                new DocuwareField { DatabaseName = "NAME", DisplayName = "Name" },
                new DocuwareField { DatabaseName = "CITY", DisplayName = "City" }
            });
            var values = new MetadataCollection();
            values.SetValue("CITY", "Berlin");

            using (var form = new Form())
            {
                var search = new DocuwareSearch
                {
                    DocuwareProxy = proxy.Object, MetadataCollection = values, IsSearchMode = true,
                    SearchModeOperator = SearchMode.And, SelectedFileCabinet = cabinet
                };
                form.Controls.Add(search);
                form.Show();
                var cabinets = Find<ToolStrip>(search, "toolStrip1").Items.OfType<ToolStripComboBox>().Single().ComboBox;
                var grid = Find<PropertyGridEx>(search, "gridFields");

                Assert.Equal(new[] { "", "Invoices" }, cabinets.Items.Cast<DocuwareFileCabinet>().Select(c => c.Name));
                Assert.Equal(1, cabinets.SelectedIndex);

                // In search mode the grid starts with the operator row, followed by one name and
                // value pair per field. Fields that have a value come first, so CITY precedes NAME
                // even though the proxy lists NAME first, and a field without a value shows "".
                Assert.Equal(new[] { "Search Operator", "Database Name", "Search Value", "Database Name", "Search Value" },
                    grid.Item.Select(p => p.Name));
                Assert.Equal(new object[] { SearchMode.And, "CITY", "Berlin", "NAME", "" }, grid.Item.Select(p => p.Value));
                var rows = TypeDescriptor.GetProperties(grid.SelectedObject);
                Assert.Equal(5, rows.Count);
                // Values are set through the property descriptors, as the grid itself would.
                // Setting CITY to a single space drops it from the criteria, leaving only NAME.
                rows[0].SetValue(grid.SelectedObject, SearchMode.Or);
                rows[2].SetValue(grid.SelectedObject, " ");
                rows[4].SetValue(grid.SelectedObject, "Smith*");

                var criteria = search.MetadataCollection;
                Assert.Equal(cabinet.Guid, criteria.FileCabinetGuid);
                Assert.Equal(new[] { "NAME=Smith*" }, criteria.Select(m => m.FieldName + "=" + m.FieldValue));
                Assert.Equal(SearchMode.Or, search.SearchModeOperator);

                // Leaving search mode and switching to the blank cabinet and back rebuilds the
                // grid with only the two field pairs, and the operator reads And again.
                search.IsSearchMode = false;
                cabinets.SelectedIndex = 0;
                cabinets.SelectedIndex = 1;
                Assert.Equal(4, grid.Item.Count);
                Assert.Equal(SearchMode.And, search.SearchModeOperator);
            }
        }
    }
}
