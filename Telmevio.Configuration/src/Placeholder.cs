namespace Telmevio.Configuration
{
    /// <summary>
    /// Workflow placeholders e.g. {SERVERADDRESS} or {DOCUWARE_USER}
    /// </summary>
    public class Placeholder
    {
        /// <summary>
        /// All three properties are set to non-null values by every constructor.
        /// </summary>
        public string Category { get; set; }    // Category of Placeholder
        public string Name { get; set; }        // Name of Placeholder
        public string Value { get; set; }       // Value of the Placeholder

        /// <summary>
        /// Default ctor for serialization only
        /// </summary>
        public Placeholder()
        {
            // The parameterless constructor gives empty strings rather than nulls, so values read
            // back through GetValueList stay non-null.
            Category = string.Empty;
            Name = string.Empty;
            Value = string.Empty;
        }

        /// <summary>
        /// Base ctor
        /// </summary>
        /// <param name="category">Primary name e.g.USER</param>
        /// <param name="name">Seconds name e.g. ABSOLUTE_PATH</param>
        public Placeholder(string category, string name)
        {
            // Null arguments become empty strings.
            Category = category ?? string.Empty;
            Name = name ?? string.Empty;
            Value = string.Empty;
        }

        /// <summary>
        /// ctor with value
        /// </summary>
        /// <param name="category">Primary name e.g.USER</param>
        /// <param name="name">Seconds name e.g. ABSOLUTE_PATH</param>
        /// <param name="value">the value that shall be set or which is already set</param>
        public Placeholder(string category, string name, string value)
            : this(category, name)
        {
            // This runs after the chained constructor, so a null value also ends as an empty
            // string.
            Value = value ?? string.Empty;
        }
    }
}
