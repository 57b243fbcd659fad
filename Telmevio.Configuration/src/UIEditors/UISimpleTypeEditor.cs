/*
 * Opens a modal TextEditor dialog from the property grid to edit string settings. Placeholders and
 * form property values come from the first ExtendedTagAttribute attached to the string through
 * TypeDescriptor. On OK, the edited text replaces the value and that attribute is attached to the
 * new string.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace Telmevio.Configuration.UIEditors
{
    public class UISimpleTypeEditor : UITypeEditor
    {
        private int _index;
        public UISimpleTypeEditor()
        {
        }

        public UISimpleTypeEditor(int index)
            : base()
        {
            _index = index;
        }

        /// <summary>
        /// Read-only properties get no edit button; without a context or instance, the base style
        /// decides.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            if (context != null && context.Instance != null)
            {
                if (context.PropertyDescriptor.IsReadOnly)
                    return UITypeEditorEditStyle.None;
                return UITypeEditorEditStyle.Modal;
            }
            return base.GetEditStyle(context);
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var edSvc = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;

            var input = value as string;
            if (edSvc != null && input != null)
            {
                using (var form = new TextEditor())
                {
                    ExtendedTagAttribute customAttribut = null;
                    var collection = TypeDescriptor.GetAttributes(value);
                    // Only the first ExtendedTagAttribute is used; if there is none, every cast
                    // fails and customAttribut ends as null.
                    foreach (var attr in collection)
                    {
                        customAttribut = attr as ExtendedTagAttribute;
                        if (customAttribut == null)
                            continue;
                        if (customAttribut.Placeholders != null)
                        {
                            foreach (Placeholder placeholder in customAttribut.Placeholders)
                                form.AddPlaceholder(placeholder.Category, placeholder.Name, placeholder.Value);
                        }
                        // Each public form property whose name is a key in UIEditorPropertyValues
                        // is set by reflection; keys that match no property are ignored.
                        var properties = form.GetType().GetProperties();
                        foreach (var prop in properties)
                            if (customAttribut.UIEditorPropertyValues.ContainsKey(prop.Name))
                                prop.SetValue(form, customAttribut.UIEditorPropertyValues[prop.Name], null);

                        break;
                    }

                    form.FormattedText = input;
                    if (edSvc.ShowDialog(form) == System.Windows.Forms.DialogResult.OK)
                    {
                        value = form.FormattedText;
                        // TypeDescriptor attributes belong to an object, and the edited text is a
                        // new string, so without re-adding the attribute the next edit would lose
                        // its placeholders and settings.
                        if (customAttribut != null)
                            TypeDescriptor.AddAttributes(value, customAttribut);
                    }
                }
            }
            // On cancel, a missing editor service or a non-string value, the original value is
            // returned.
            return value;
        }
    }
}
