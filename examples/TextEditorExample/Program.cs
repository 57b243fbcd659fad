// The configuration library's example: a property grid on a letter whose Greeting is edited with
// UISimpleTypeEditor, which opens the text editor with the placeholders of the value's tag.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using Telmevio.Configuration;
using Telmevio.Configuration.UIEditors;

namespace TextEditorExample
{
    public class Letter
    {
        [Editor(typeof(UISimpleTypeEditor), typeof(UITypeEditor))]
        public string Greeting { get; set; } = "<p>Dear <b>{NAME}</b>,</p>";
    }

    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            var letter = new Letter();
            TypeDescriptor.AddAttributes(letter.Greeting, new ExtendedTagAttribute
            {
                Placeholders = new List<Placeholder>
                {
                    new Placeholder("Recipient", "NAME", "Anna Smith"),
                    new Placeholder("Recipient", "CITY", "Berlin"),
                    new Placeholder("Document", "DOCUMENT_ID", "42")
                }
            });

            var form = new Form { Text = "Text editor example", Width = 420, Height = 300 };
            form.Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = letter });
            Application.Run(form);
        }
    }
}
