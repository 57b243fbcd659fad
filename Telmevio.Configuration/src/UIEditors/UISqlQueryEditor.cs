/*
 * Opens a modal SqlQueryEditor dialog from the property grid to edit SqlType settings, loading the
 * setting's query, connection string and database type into it. Placeholders and form property
 * values come from the first ExtendedTagAttribute attached to the value through TypeDescriptor. On
 * OK, the dialog's fields are written back into the same SqlType object, which is then returned.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using Telmevio.Common;
using Telmevio.Configuration.SettingTypes;
using Telmevio.Database;

namespace Telmevio.Configuration.UIEditors
{
    public class UISqlQueryEditor : UITypeEditor
    {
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

            var input = value as SqlType;
            if (edSvc != null && input != null)
            {
                using (var form = new SqlQueryEditor())
                {
                    // The break below ends the scan after the first ExtendedTagAttribute, so any
                    // later ones are ignored.
                    var collection = TypeDescriptor.GetAttributes(value);
                    foreach (var attr in collection)
                    {
                        var customAttribut = attr as ExtendedTagAttribute;
                        if (customAttribut == null)
                            continue;
                        // As in the text editor, an attribute without placeholders adds none.
                        if (customAttribut.Placeholders != null)
                        {
                            foreach(Placeholder placeholder in customAttribut.Placeholders)
                                form.AddPlaceholder(placeholder.Category, placeholder.Name, placeholder.Value);
                        }
                        // Attribute values are applied by reflection to public form properties
                        // with matching names; unmatched keys are skipped.
                        var properties = form.GetType().GetProperties();
                        foreach (var prop in properties)
                            if (customAttribut.UIEditorPropertyValues.ContainsKey(prop.Name))
                                prop.SetValue(form, customAttribut.UIEditorPropertyValues[prop.Name], null);

                        break;
                    }

                    form.Query = input.Query;
                    form.ConnectionString = input.ConnectionString;
                    // The setting stores the database type as a string; it is converted to the
                    // DatabaseType enum for the dialog and written back with ToString, so the
                    // stored text is the enum member name.
                    form.DatabaseType = input.DatabaseType.ToEnumValue<DatabaseType>();
                    if (edSvc.ShowDialog(form) == System.Windows.Forms.DialogResult.OK)
                    {
                        // The SqlType is changed in place rather than replaced, so its attributes
                        // stay attached and, unlike the string in the text editor, need no
                        // re-adding.
                        input.Query = form.Query;
                        input.ConnectionString = form.ConnectionString;
                        input.DatabaseType = form.DatabaseType.ToString();
                    }
                }
            }
            // This is the same SqlType reference that was passed in, modified only when the dialog
            // returned OK.
            return value;
        }
    }
}
