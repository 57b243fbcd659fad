/*
 * Shows the rows of a CustomPropertyCollection in a PropertyGrid by giving the grid a type
 * descriptor whose properties are built from those rows. Setting ShowCustomProperties to true, or
 * calling Refresh while it is set, wraps the shared collection in a new CustomPropertyOwner, which
 * makes one descriptor for each visible row. Each descriptor reads and writes the row's Value
 * directly, so an edit in the grid changes the row in Item. The help labels, image and tool strip
 * are found by searching the grid's child controls.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;

namespace Telmevio.Controls.Telmevio.Controls
{
    /// <summary>
    /// A property grid that shows the rows of Item instead of an object's properties while
    /// ShowCustomProperties is set, and gives access to its help labels and tool strip.
    /// </summary>
    public class PropertyGridEx : PropertyGrid
    {
        /// <summary>
        /// The one collection that every descriptor owner reads; rows added through Item appear
        /// after the next Refresh or the next setting of ShowCustomProperties to true.
        /// </summary>
        private readonly CustomPropertyCollection _item = new CustomPropertyCollection();
        private bool _showCustomProperties;

        public CustomPropertyCollection Item => _item;

        public bool ShowCustomProperties
        {
            get { return _showCustomProperties; }
            set
            {
                _showCustomProperties = value;
                // Setting false leaves the rows shown last as the selected object; only true
                // replaces it.
                if (value)
                    SelectedObject = new CustomPropertyOwner(_item);
            }
        }

        public Label DocCommentTitle => DocCommentLabel(true);

        public Label DocCommentDescription => DocCommentLabel(false);

        public Image DocCommentImage
        {
            get { return DocCommentTitle.Parent.BackgroundImage; }
            set { DocCommentTitle.Parent.BackgroundImage = value; }
        }

        public ToolStrip ToolStrip => Controls.OfType<ToolStrip>().First();

        /// <summary>
        /// Also reloads the rows, which may have changed since they were shown.
        /// </summary>
        public override void Refresh()
        {
            if (_showCustomProperties)
                SelectedObject = new CustomPropertyOwner(_item);
            base.Refresh();
        }

        // The help area's labels; its title is the bold one.
        private Label DocCommentLabel(bool title)
        {
            // Searches only one level below the grid's children; First throws if no label of that
            // boldness is found.
            return Controls.Cast<Control>().SelectMany(c => c.Controls.OfType<Label>()).First(l => l.Font.Bold == title);
        }

        private class CustomPropertyOwner : CustomTypeDescriptor
        {
            private readonly CustomPropertyCollection _properties;

            public CustomPropertyOwner(CustomPropertyCollection properties)
            {
                _properties = properties;
            }

            public override PropertyDescriptorCollection GetProperties()
            {
                return GetProperties(null);
            }

            public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
            {
                // Positions count only the visible rows, so hiding a row renumbers the names of
                // those after it: with rows A (hidden), B and C, B gets Property0 and C gets
                // Property1.
                return new PropertyDescriptorCollection(_properties.Where(p => p.Visible)
                    .Select((p, i) => (PropertyDescriptor)new CustomPropertyDescriptor(p, i)).ToArray());
            }

            public override object GetPropertyOwner(PropertyDescriptor pd)
            {
                return this;
            }
        }

        private class CustomPropertyDescriptor : PropertyDescriptor
        {
            private readonly CustomProperty _property;

            // Rows may share a name, so the descriptor's name is its position and the row's name
            // is shown as its display name.
            public CustomPropertyDescriptor(CustomProperty property, int index)
                : base("Property" + index, new Attribute[]
                {
                    new CategoryAttribute(property.Category), new DescriptionAttribute(property.Description)
                })
            {
                _property = property;
            }

            public override string DisplayName => _property.Name;
            public override Type ComponentType => typeof(CustomPropertyOwner);
            public override bool IsReadOnly => _property.IsReadOnly;
            /// <summary>
            /// Follows the type of the current value, so a null value is typed as object.
            /// </summary>
            public override Type PropertyType => _property.Value?.GetType() ?? typeof(object);

            public override object GetValue(object component) => _property.Value;

            public override void SetValue(object component, object value)
            {
                _property.Value = value;
                // Raised after the value is stored, so listeners read the new value.
                OnValueChanged(component, EventArgs.Empty);
            }

            public override object GetEditor(Type editorBaseType)
            {
                // Only a request for a UITypeEditor is answered with the row's editor; other
                // editor kinds fall back to the default lookup.
                if (editorBaseType == typeof(UITypeEditor) && _property.CustomEditor != null)
                    return _property.CustomEditor;
                return base.GetEditor(editorBaseType);
            }

            /// <summary>
            /// Reset is never offered, and no value is marked as changed from a default.
            /// </summary>
            public override bool CanResetValue(object component) => false;
            public override void ResetValue(object component) { }
            public override bool ShouldSerializeValue(object component) => false;
        }
    }
}
