/*
 * Holds the rows a PropertyGridEx shows: each row keeps its name, value, category, description,
 * read-only and visible flags, an optional editor and a free tag, and the collection builds a row
 * from those values and adds it.
 */
using System.Collections.Generic;
using System.Drawing.Design;

namespace Telmevio.Controls.Telmevio.Controls
{
    /// <summary>
    /// One row of a PropertyGridEx: a named value under a category, with an optional editor.
    /// </summary>
    public class CustomProperty
    {
        /// <summary>
        /// Leaves Visible false, so the grid hides such a row until Visible is set.
        /// </summary>
        public CustomProperty()
        {
        }

        public CustomProperty(string name, object value, bool isReadOnly, string category, string description, bool visible)
        {
            Name = name;
            Value = value;
            IsReadOnly = isReadOnly;
            Category = category;
            Description = description;
            Visible = visible;
        }

        public string Name { get; set; }
        public object Value { get; set; }
        public bool IsReadOnly { get; set; }
        public string Category { get; set; }
        public string Description { get; set; }
        public bool Visible { get; set; }
        /// <summary>
        /// When set, the grid uses this editor for the row in place of the default one.
        /// </summary>
        public UITypeEditor CustomEditor { get; set; }
        public object Tag { get; set; }
    }

    /// <summary>
    /// The rows of a PropertyGridEx.
    /// </summary>
    public class CustomPropertyCollection : List<CustomProperty>
    {
        public void Add(string name, object value, bool isReadOnly, string category, string description, bool visible)
        {
            Add(new CustomProperty(name, value, isReadOnly, category, description, visible));
        }
    }
}
