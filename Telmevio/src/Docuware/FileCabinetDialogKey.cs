/*
 * Key made from a file cabinet Guid and a dialog Guid. It sorts by cabinet and then by dialog.
 */
using System;

namespace Telmevio.Docuware
{
    public class FileCabinetDialogKey : IComparable<FileCabinetDialogKey>, IEquatable<FileCabinetDialogKey>
    {
        public Guid FileCabinetGuid { get; set; }

        public Guid DialogGuid { get; set; }

        public static FileCabinetDialogKey Empty
        {
            // Builds a new instance on every call, with both Guids empty.
            get { return new FileCabinetDialogKey(Guid.Empty, Guid.Empty); }
        }

        public FileCabinetDialogKey(Guid fileCabinetGuid, Guid dialogGuid)
        {
            this.FileCabinetGuid = fileCabinetGuid;
            this.DialogGuid = dialogGuid;
        }

        #region IComparable

        /// <summary>
        /// The dialog Guids are compared only when the cabinets match. other must not be null.
        /// </summary>
        public int CompareTo(FileCabinetDialogKey other)
        {
            var comparisonFileCabinet = this.FileCabinetGuid.CompareTo(other.FileCabinetGuid);
            if (comparisonFileCabinet != 0)
                return comparisonFileCabinet;
            return this.DialogGuid.CompareTo(other.DialogGuid);
        }

        #endregion

        #region IEquatable

        public bool Equals(FileCabinetDialogKey other)
        {
            // Only this typed overload is defined, and the argument must not be null.
            return this.FileCabinetGuid.Equals(other.FileCabinetGuid) && this.DialogGuid.Equals(other.DialogGuid);
        }

        /// <summary>
        /// Built from the same two Guids as Equals, so equal keys find each other in dictionaries
        /// and hash sets.
        /// </summary>
        public override int GetHashCode()
        {
            // XOR gives the same hash when the two Guids are swapped, and gives 0 when they are
            // identical.
            return this.FileCabinetGuid.GetHashCode() ^ this.DialogGuid.GetHashCode();
        }

        #endregion
    }
}
