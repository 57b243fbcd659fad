/*
 * Holds one named field value together with its length, type, index and optional table content.
 * The constructors check the name and, in the typed form, either validate the value or truncate
 * it, depending on the field type. GetFieldValueAsArray splits the value into keywords on
 * KeywordFieldSeparator. Equality and ordering look only at FieldName, so list lookups such as
 * those in MetadataCollection match entries by name alone.
 */
using System;
using System.Data;
using System.Globalization;
using Telmevio.Common;
using log4net;
using System.Collections.Generic;

namespace Telmevio.Docuware
{
	public class Metadata : IComparable<Metadata>, IEquatable<Metadata>
	{
        private string _keywordFieldSeparator = ";";

		public bool KeepEmptyValue { get; set; } = false;

		public Metadata()
		{
	        
		}


		public Metadata(string fieldName, string fieldValue) : this(fieldName, fieldValue, 0)
		{
		}


		/// <summary>
		/// A blank or whitespace name throws ArgumentNullException. The value is passed through
		/// StringExtensions.Truncate with fieldLength before it is stored, and the two-argument
		/// constructor passes 0.
		/// </summary>
		public Metadata(string fieldName, string fieldValue, int fieldLength)
		{
			if (string.IsNullOrWhiteSpace(fieldName))
				throw new ArgumentNullException("fieldName");

			FieldName = fieldName;
			FieldValue = StringExtensions.Truncate(fieldValue, fieldLength);
			FieldLength = fieldLength;
	        
		}

        public Metadata(string fieldName, string fieldValue, int fieldLength, Type fieldType) : this(fieldName, fieldValue, fieldLength, fieldType, 0)
        {
            
        }

        public Metadata(string fieldName, string fieldValue, int fieldLength, Type fieldType, int fieldIndex) : this(fieldName, fieldValue, fieldLength, fieldType, fieldIndex, false)
        {
            
        }

        /// <summary>
        /// Validation runs only when ignoreValidation is false and the value is not null; it never
        /// converts the value. Int32, Decimal and DateTime values are only checked and are stored
        /// exactly as given, and only String values are truncated. Any other type code throws
        /// ArgumentException. With ignoreValidation true, fieldType may be null and the value is
        /// stored untouched, which is what Clone relies on.
        /// </summary>
        public Metadata(string fieldName, string fieldValue, int fieldLength, Type fieldType, int fieldIndex, bool ignoreValidation)
        {
            if (string.IsNullOrWhiteSpace(fieldName))
                throw new ArgumentNullException("fieldName");

            if (fieldType == null && !ignoreValidation)
                throw new ArgumentNullException("fieldType");

            FieldName = fieldName;
            if (!ignoreValidation)
            {
                if (fieldValue != null)
                {
                    switch (Type.GetTypeCode(fieldType))
                    {
                        case TypeCode.Int32:
                            {
                                int result;
                                // Invariant culture with NumberStyles.Integer accepts " -42 " but
                                // rejects "4.2" and "1,000".
                                if (!int.TryParse(fieldValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out result)) throw new InvalidCastException("fieldValue is not a valid Int32 value.");
                            }
                            break;
                        case TypeCode.Decimal:
                            {
                                decimal result;
                                // NumberStyles.Number with the invariant culture accepts
                                // "1,234.50" and rejects currency symbols.
                                if (!decimal.TryParse(fieldValue, NumberStyles.Number, CultureInfo.InvariantCulture, out result)) throw new InvalidCastException("fieldValue is not a valid Decimal value.");
                            }
                            break;
                        case TypeCode.String:
                            fieldValue = StringExtensions.Truncate(fieldValue, fieldLength);
                            break;
                        case TypeCode.DateTime:
                            // A blank date is accepted, and DateTime.TryParse here uses the
                            // current culture.
                            if (!string.IsNullOrWhiteSpace(fieldValue))
                            {
                                DateTime result;
                                if (!DateTime.TryParse(fieldValue, out result)) throw new InvalidCastException("fieldValue is not a valid DateTime value.");
                            }
                            break;
                        default:
                            throw new ArgumentException(fieldType + " is not supported.");
                    }
                }
            }
            FieldValue = fieldValue;
            FieldLength = fieldLength;
            FieldType = fieldType;
            FieldIndex = fieldIndex;
        }

		public string FieldName { get; set; }

		public string FieldValue { get; set; }

		public DataTable TableContent { get; set; }

		public Type FieldType { get; internal set; }

		public int FieldLength { get; set; }

	    public int FieldIndex { get; set; }

        public bool IsTable { get; set; }

        /// <summary>
        /// Setting a null or whitespace separator stores a single space instead, so Split never
        /// receives an empty separator.
        /// </summary>
        public string KeywordFieldSeparator
        {
            get => _keywordFieldSeparator;
            set => _keywordFieldSeparator = string.IsNullOrWhiteSpace(value) ? " " : value;
        }

        /// <summary>
        /// Each keyword is truncated after it has been split and trimmed.
        /// </summary>
        public string[] GetFieldValueAsArray(int truncateLength)
		{
			string[] array = this.GetFieldValueAsArray();
			for (int i = 0; i < array.Length; i++)
			{
				array[i] = StringExtensions.Truncate(array[i], truncateLength);
			}
			return array;
		}

        /// <summary>
        /// Parts are trimmed only after the empty ones have been removed. With ";", "a ; ; b"
        /// becomes ["a", "", "b"], because the whitespace-only middle part survives the split and
        /// then trims to an empty string. A blank FieldValue returns an empty array.
        /// </summary>
        public string[] GetFieldValueAsArray()
        {
            if (string.IsNullOrWhiteSpace(FieldValue))
            {
                   return new List<string>().ToArray();
            }
            string[] array = FieldValue.Split(new []{ _keywordFieldSeparator}, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = array[i].Trim();
            }
            return array;
        }

        public override string ToString()
		{
			return this.FieldName + ": " + this.FieldValue;
		}

		/// <summary>
		/// Sorts by an ordinal, case-sensitive comparison of field names and ignores the values.
		/// </summary>
		public int CompareTo(Metadata other)
		{
			return string.CompareOrdinal(FieldName, other.FieldName);
		}

		/// <summary>
		/// Two entries are equal when their names match exactly, whatever their values.
		/// </summary>
		public bool Equals(Metadata other)
		{
			return FieldName.Equals(other.FieldName);
		}
	}
}
