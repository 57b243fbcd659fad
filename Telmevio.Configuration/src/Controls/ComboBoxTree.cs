using System;
using System.Windows.Forms;
using Common = Telmevio.Common;

namespace Telmevio.Controls
{
    /// <summary>
    /// A drop-down list of placeholders grouped under their categories: each category is a
    /// heading with its placeholders indented below it. Choosing a placeholder raises
    /// PlaceholderSelected and clears the choice, so the same one can be chosen again.
    /// </summary>
    public class ComboBoxTree : ComboBox
    {
        public event EventHandler<Common.EventArgs<PlaceholderInfo>> PlaceholderSelected;

        public ComboBoxTree()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
            FormattingEnabled = true;
        }

        /// <summary>
        /// Adds the placeholder at the end of its category, which is added when it is new.
        /// </summary>
        public void AddPlaceholder(string category, string name, string value)
        {
            int index = Items.IndexOf(category);
            if (index < 0)
                index = Items.Add(category);

            do
                index++;
            while (index < Items.Count && Items[index] is PlaceholderInfo);

            Items.Insert(index, new PlaceholderInfo(category, name, value));
        }

        /// <summary>
        /// Removes the category and its placeholders; an unknown category changes nothing.
        /// </summary>
        public void RemoveCategory(string category)
        {
            int index = category == null ? -1 : Items.IndexOf(category);
            if (index < 0) return;

            do
                Items.RemoveAt(index);
            while (index < Items.Count && Items[index] is PlaceholderInfo);
        }

        protected override void OnFormat(ListControlConvertEventArgs e)
        {
            var placeholder = e.ListItem as PlaceholderInfo;
            if (placeholder != null)
                e.Value = "    " + placeholder.Name;

            base.OnFormat(e);
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            if (SelectedIndex < 0) return;

            var placeholder = SelectedItem as PlaceholderInfo;
            SelectedIndex = -1;
            if (placeholder != null)
                PlaceholderSelected?.Invoke(this, new Common.EventArgs<PlaceholderInfo>(placeholder));
        }
    }
}
