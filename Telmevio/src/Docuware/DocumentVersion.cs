/*
 * A major.minor document version with a comment that is never null. Versions order by major and
 * then by minor. The comparison operators and NewVersion all build on CompareTo and
 * SetVersionFromString, and ToString gives text that SetVersionFromString reads back.
 */
using System;

namespace Telmevio.Docuware
{
    public class DocumentVersion : IComparable<DocumentVersion>
    {
        #region members & fields

        /// <summary>
        /// Both the getter and the setter turn null into an empty string.
        /// </summary>
        private string _comment = string.Empty;

        #endregion

        #region ctor
        public DocumentVersion() { }

        /// <summary>
        /// Convert.ToInt32 rounds decimals to the nearest even number: 1.5 becomes 2, and 2.5 also
        /// becomes 2.
        /// </summary>
        public DocumentVersion(decimal major, decimal minor) : this(Convert.ToInt32(major), Convert.ToInt32(minor)) { }
        public DocumentVersion(decimal major, decimal minor, string comment) : this(Convert.ToInt32(major), Convert.ToInt32(minor), comment) { }

        public DocumentVersion(int major, int minor)
        {
            Major = major;
            Minor = minor;
        }
        public DocumentVersion(int major, int minor, string comment) : this(major, minor)
        {
            Comment = comment;
        }
        #endregion
        #region properties

        public int Major { get; set; }
        public int Minor { get; set; }

        public string Comment
        {
            get { return _comment ?? (_comment = string.Empty); }
            set { _comment = (value == null ? string.Empty : value); }
        }

        #endregion

        #region methods
        /// <summary>
        /// Major sets the minor number to 0, so 2.3 becomes 3.0. Major is tested by equality and
        /// Minor by HasFlag. A combined value of 3 therefore only increments the minor number, and
        /// None changes nothing.
        /// </summary>
        public void Increment(Incrementation mode)
        {
            if (mode == Incrementation.Major)
            {
                Major++;
                Minor = 0;
            }

            if (mode.HasFlag(Incrementation.Minor)) Minor++;
        }

        /// <summary>
        /// Returns a new instance and leaves this one unchanged: 2.3 gives 3.0, or 3.3 with
        /// keepMinor set. The comment is copied.
        /// </summary>
        public DocumentVersion NextMajor(bool keepMinor = false)
        {
            return new DocumentVersion(Major + 1, keepMinor ? Minor : 0, _comment);
        }

        public DocumentVersion NextMinor()
        {
            return new DocumentVersion(Major, Minor + 1, _comment);
        }


        /// <summary>
        /// Blank input leaves the version as it is. "1.5" gives major 1 and minor 5, while "1.5.2",
        /// "1" and "a.1" throw FormatException. Major and minor are assigned only after both parts
        /// have parsed.
        /// </summary>
        public void SetVersionFromString(string version)
        {
            if (string.IsNullOrWhiteSpace(version))
                return;

            string[] splitted = version.Split('.');
            if (splitted.Length != 2)
                throw new FormatException("Version has invalid format. Format must be major.minor (e.g. 1.5)");

            int newMajor;
            if (!int.TryParse(splitted[0], out newMajor))
                throw new FormatException("Version has invalid format. Format must be major.minor (e.g. 1.5)");
            int newMinor;
            if (!int.TryParse(splitted[1], out newMinor))
                throw new FormatException("Version has invalid format. Format must be major.minor (e.g. 1.5)");

            this.Major = newMajor;
            this.Minor = newMinor;
        }
        #endregion

        /// <summary>
        /// Compares the major numbers first, so 1.9 is less than 2.0. Returns only -1, 0 or 1,
        /// which the &lt; and &gt; operators rely on. other must not be null.
        /// </summary>
        public int CompareTo(DocumentVersion other)
        {
            if (this.Major == other.Major && this.Minor == other.Minor)
                return 0;
            if (this.Major < other.Major)
                return -1;
            if (this.Major > other.Major)
                return 1;
            if (this.Minor < other.Minor)
                return -1;
            if (this.Minor > other.Minor)
                return 1;
            return 0;
        }

        /// <summary>
        /// A single shared instance. Its Major and Minor setters are public, so any change affects
        /// every user of it.
        /// </summary>
        public static readonly DocumentVersion OneDotZero = new DocumentVersion(1, 0);

        public enum Incrementation
        {
            None = 0,
            Major = 1,
            Minor = 2,
        }

        #region operator overloads

        /// <summary>
        ///  Checks equality of DocuwareVersion instances.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns>Returns true if both instances are considered equal, otherwise false.</returns>
        public static bool operator == (DocumentVersion left, DocumentVersion right)
        {
            // Two nulls are equal, one null is unequal to any instance, and otherwise the versions
            // are compared by number with comments ignored.
            if (ReferenceEquals(left, right))
                return true;

            if (((object)left == null) || ((object)right == null))
                return false;

            return left.CompareTo(right) == 0;
        }

        /// <summary>
        /// Checks inequality of DocuwareVersion instances.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns>Return true if both instances are not considered equal, otherwise false.</returns>
        public static bool operator !=(DocumentVersion left, DocumentVersion right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Checks if the left part is smaller than the right part.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator <(DocumentVersion left, DocumentVersion right)
        {
            // The left operand must not be null, because it calls CompareTo.
            return (left.CompareTo(right) == -1);
        }

        /// <summary>
        /// Checks if the left part is larger than the right part.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public static bool operator >(DocumentVersion left, DocumentVersion right)
        {
            return (left.CompareTo(right) == 1);
        }

        #endregion

        /// <inheritdoc/>
        public override string ToString()
        {
            // The comment is left out, so 1.5 with any comment gives "1.5".
            return $"{this.Major}.{this.Minor}";
        }

        /// <summary>
        /// Starts from the default constructor, so blank input gives 0.0.
        /// </summary>
        public static DocumentVersion NewVersion(string version)
        {
            var retVal = new DocumentVersion();
            retVal.SetVersionFromString(version);
            return retVal;
        }
    }
}
