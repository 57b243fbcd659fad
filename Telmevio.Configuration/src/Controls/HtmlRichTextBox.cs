using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Telmevio.Controls
{
    /// <summary>
    /// A rich text box that reads and writes its text as HTML with the tags b, i, u, s, sub, sup,
    /// span (color, font-family, font-size), p (text-align) and ul/li. A list item is a line that
    /// starts with a bullet. The box keeps each character's font, color and sub/sup itself and
    /// shows them through the RichTextBox, because Mono's RichTextBox does not keep
    /// SelectionCharOffset and does not read the format back reliably where it changes.
    /// </summary>
    public class HtmlRichTextBox : RichTextBox
    {
        private const string Bullet = "\u2022 ";
        private static readonly Regex TagRegex = new Regex(@"<(/?)([a-zA-Z]+)([^>]*)>");
        private static readonly Regex StyleRegex = new Regex(@"([\w-]+)\s*:\s*([^;""']+)");

        private static readonly Dictionary<string, FontStyle> FontStyleTags = new Dictionary<string, FontStyle>
        {
            { "b", FontStyle.Bold }, { "i", FontStyle.Italic }, { "u", FontStyle.Underline }, { "s", FontStyle.Strikeout }
        };

        // One entry per character of Text.
        private readonly List<CharFormat> _formats = new List<CharFormat>();
        private string _lastText = string.Empty;

        // The format of the next typed text, chosen while nothing was selected.
        private CharFormat _typingFormat;

        /// <summary>
        /// True while the box moves its own selection to read or write formatting.
        /// </summary>
        public bool InternalUpdating { get; private set; }

        /// <summary>
        /// The selection's font, or null when it mixes fonts.
        /// </summary>
        public new Font SelectionFont
        {
            get
            {
                var fonts = SelectedFormats.Select(f => f.Font).Distinct().ToList();
                return fonts.Count == 1 ? fonts[0] : null;
            }
            set { Format(SelectionStart, SelectionLength, f => f.Font = value); }
        }

        /// <summary>
        /// The selection's color, or Color.Empty when it mixes colors.
        /// </summary>
        public new Color SelectionColor
        {
            get
            {
                var colors = SelectedFormats.Select(f => f.Color).Distinct().ToList();
                return colors.Count == 1 ? colors[0] : Color.Empty;
            }
            set { Format(SelectionStart, SelectionLength, f => f.Color = value); }
        }

        /// <summary>
        /// Setting Text or Font gives the whole text that font, as the RichTextBox does.
        /// </summary>
        public override string Text
        {
            get { return base.Text; }
            set
            {
                base.Text = value;
                _formats.ForEach(f => { f.Font = Font; f.Color = ForeColor; f.Offset = 0; });
            }
        }

        public override Font Font
        {
            get { return base.Font; }
            set
            {
                base.Font = value;
                _formats.ForEach(f => f.Font = value);
            }
        }

        /// <summary>
        /// Appends the text of the HTML with its formatting. Other tags are dropped, their text stays.
        /// </summary>
        public void AddHTML(string html)
        {
            InternalUpdating = true;

            // Mono's RichTextBox formats its text anew when its handle is created, so the handle is
            // made first.
            if (!IsHandleCreated)
                CreateHandle();

            // The whole text is added first and formatted afterwards: Mono's RichTextBox loses the
            // format of a single character when text is appended after it.
            int start = TextLength;
            var text = new StringBuilder();
            var formats = new List<Action>();
            var spans = new Stack<Tuple<string, float, Color>>();
            string family = Font.FontFamily.Name;
            float size = Font.Size;
            Color color = ForeColor;
            FontStyle style = FontStyle.Regular;
            int offset = 0;
            int lineStart = 0;
            HorizontalAlignment alignment = HorizontalAlignment.Left;
            int position = 0;

            void Add(string part, Font font, Color partColor, int partOffset)
            {
                part = WebUtility.HtmlDecode(part).Replace("\r\n", "\n");
                if (part.Length == 0) return;

                int from = start + text.Length;
                text.Append(part);
                formats.Add(() => Format(from, part.Length, f =>
                {
                    f.Font = font;
                    f.Color = partColor;
                    f.Offset = partOffset;
                }));
            }

            foreach (Match tag in TagRegex.Matches(html))
            {
                Add(html.Substring(position, tag.Index - position), new Font(family, size, style), color, offset);
                position = tag.Index + tag.Length;

                bool closing = tag.Groups[1].Value == "/";
                string name = tag.Groups[2].Value;
                var css = StyleRegex.Matches(tag.Groups[3].Value).Cast<Match>()
                    .ToDictionary(m => m.Groups[1].Value.ToLowerInvariant(), m => m.Groups[2].Value.Trim());

                if (FontStyleTags.ContainsKey(name))
                    style = closing ? style & ~FontStyleTags[name] : style | FontStyleTags[name];
                else if (name == "sub" || name == "sup")
                    offset = closing ? 0 : name == "sub" ? -1 : 1;
                else if (name == "span" && closing && spans.Count > 0)
                {
                    var outer = spans.Pop();
                    family = outer.Item1;
                    size = outer.Item2;
                    color = outer.Item3;
                }
                else if (name == "span" && !closing)
                {
                    spans.Push(Tuple.Create(family, size, color));
                    if (css.ContainsKey("font-family")) family = css["font-family"];
                    if (css.ContainsKey("font-size")) size = float.Parse(css["font-size"].Replace("pt", ""), CultureInfo.InvariantCulture);
                    if (css.ContainsKey("color")) color = ColorTranslator.FromHtml(css["color"]);
                }
                else if ((name == "p" || name == "li") && closing)
                {
                    int from = lineStart, to = start + text.Length;
                    var lineAlignment = alignment;
                    formats.Add(() =>
                    {
                        Select(from, to - from);
                        SelectionAlignment = lineAlignment;
                    });
                }
                else if (name == "p" || name == "li")
                {
                    if (start + text.Length > 0)
                        text.Append("\n");
                    lineStart = start + text.Length;
                    if (!css.ContainsKey("text-align") || !Enum.TryParse(css["text-align"], true, out alignment))
                        alignment = HorizontalAlignment.Left;
                    if (name == "li")
                        Add(Bullet, Font, ForeColor, 0);
                }
            }

            Add(html.Substring(position), new Font(family, size, style), color, offset);
            AppendText(text.ToString());
            foreach (var format in formats)
                format();

            Select(TextLength, 0);
            InternalUpdating = false;
        }

        /// <summary>
        /// Returns the text as HTML.
        /// </summary>
        /// <param name="paragraphs">Writes each line as a p, or as an li of a ul when it starts with a
        /// bullet, with its alignment; otherwise the lines are joined with line breaks.</param>
        /// <param name="spans">Writes the color, font and size that differ from the box's own as a span.</param>
        public string GetHTML(bool paragraphs, bool spans)
        {
            string text = Text;
            if (text.Length == 0) return string.Empty;

            InternalUpdating = true;
            int selectionStart = SelectionStart;
            int selectionLength = SelectionLength;
            var html = new StringBuilder();
            bool inList = false;
            int lineStart = 0;

            foreach (string line in text.Split('\n'))
            {
                bool bullet = paragraphs && line.StartsWith(Bullet);
                string block = bullet ? "li" : "p";
                if (paragraphs)
                {
                    if (bullet != inList)
                        html.Append(bullet ? "<ul>" : "</ul>");
                    inList = bullet;

                    Select(lineStart, 0);
                    html.Append("<" + block);
                    if (SelectionAlignment != HorizontalAlignment.Left)
                        html.Append(" style=\"text-align:" + SelectionAlignment.ToString().ToLowerInvariant() + "\"");
                    html.Append(">");
                }
                else if (lineStart > 0)
                    html.Append("\n");

                string open = string.Empty;
                for (int i = lineStart + (bullet ? Bullet.Length : 0); i < lineStart + line.Length; i++)
                {
                    string tags = OpeningTags(_formats[i], spans);
                    if (tags != open)
                    {
                        html.Append(ClosingTags(open) + tags);
                        open = tags;
                    }
                    html.Append(text[i] == '&' ? "&amp;" : text[i] == '<' ? "&lt;" : text[i] == '>' ? "&gt;" : text[i].ToString());
                }
                html.Append(ClosingTags(open));

                if (paragraphs)
                    html.Append("</" + block + ">");
                lineStart += line.Length + 1;
            }

            if (inList)
                html.Append("</ul>");

            Select(selectionStart, selectionLength);
            InternalUpdating = false;
            return html.ToString();
        }

        /// <summary>
        /// Keeps one format per character: the unchanged start and end of the text keep theirs, what
        /// was typed or pasted between them gets the typing format or that of the character before.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            string text = Text;
            int start = 0;
            while (start < text.Length && start < _lastText.Length && text[start] == _lastText[start])
                start++;
            int end = 0;
            while (end < text.Length - start && end < _lastText.Length - start &&
                   text[text.Length - 1 - end] == _lastText[_lastText.Length - 1 - end])
                end++;

            var typed = _typingFormat ?? (start > 0 ? _formats[start - 1] : new CharFormat { Font = Font, Color = ForeColor });
            _formats.RemoveRange(start, _lastText.Length - start - end);
            _formats.InsertRange(start, Enumerable.Range(0, text.Length - start - end).Select(i => typed.Copy()));
            _lastText = text;
            if (_typingFormat != null)
            {
                // Mono's RichTextBox gives typed text the format of the character before it.
                _typingFormat = null;
                Format(start, text.Length - start - end, f => { });
            }

            base.OnTextChanged(e);
        }

        private IEnumerable<CharFormat> SelectedFormats
        {
            get
            {
                if (SelectionLength > 0)
                    return _formats.Skip(SelectionStart).Take(SelectionLength);
                if (_typingFormat != null)
                    return new[] { _typingFormat };
                return SelectionStart > 0 ? _formats.Skip(SelectionStart - 1).Take(1) : new[] { new CharFormat { Font = Font, Color = ForeColor } };
            }
        }

        /// <summary>
        /// Changes the format of the characters and shows it; with none, that of the next typed text.
        /// </summary>
        private void Format(int start, int length, Action<CharFormat> change)
        {
            if (length == 0)
            {
                _typingFormat = SelectedFormats.First().Copy();
                change(_typingFormat);
                base.SelectionFont = _typingFormat.Font;
                base.SelectionColor = _typingFormat.Color;
                return;
            }

            bool internalUpdating = InternalUpdating;
            InternalUpdating = true;
            int selectionStart = SelectionStart;
            int selectionLength = SelectionLength;
            for (int i = start; i < start + length; i++)
                change(_formats[i]);

            // Shows each run of equal formats.
            for (int i = start, next; i < start + length; i = next)
            {
                var format = _formats[i];
                for (next = i + 1; next < start + length; next++)
                    if (!_formats[next].Font.Equals(format.Font) || _formats[next].Color != format.Color || _formats[next].Offset != format.Offset)
                        break;

                Select(i, next - i);
                base.SelectionFont = format.Font;
                base.SelectionColor = format.Color;
                base.SelectionCharOffset = format.Offset * format.Font.Height / 3;
            }

            Select(selectionStart, selectionLength);
            InternalUpdating = internalUpdating;
        }

        private string OpeningTags(CharFormat format, bool spans)
        {
            var tags = new StringBuilder();

            var css = new List<string>();
            if (format.Color.ToArgb() != ForeColor.ToArgb())
                css.Add(string.Format("color:#{0:X2}{1:X2}{2:X2}", format.Color.R, format.Color.G, format.Color.B));
            if (format.Font.Name != Font.Name)
                css.Add("font-family:" + format.Font.Name);
            if (format.Font.Size != Font.Size)
                css.Add("font-size:" + format.Font.Size.ToString(CultureInfo.InvariantCulture) + "pt");
            if (spans && css.Count > 0)
                tags.Append("<span style=\"" + string.Join(";", css) + "\">");

            foreach (var tag in FontStyleTags)
                if ((format.Font.Style & tag.Value) != 0)
                    tags.Append("<" + tag.Key + ">");

            if (format.Offset != 0)
                tags.Append(format.Offset < 0 ? "<sub>" : "<sup>");

            return tags.ToString();
        }

        private static string ClosingTags(string openingTags)
        {
            return string.Concat(TagRegex.Matches(openingTags).Cast<Match>().Reverse()
                .Select(m => "</" + m.Groups[2].Value + ">"));
        }

        private class CharFormat
        {
            public Font Font;
            public Color Color;
            // -1 sub, 1 sup, 0 neither.
            public int Offset;

            public CharFormat Copy() => (CharFormat)MemberwiseClone();
        }
    }
}
