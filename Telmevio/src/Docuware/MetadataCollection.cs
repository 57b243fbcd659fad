/*
 * Keeps an ordered list of Metadata entries in which the field name acts as the key, since
 * Metadata equality compares names only. The new Add, SetValue and Merge decide how an incoming
 * value meets an existing entry with the same name. Remove(string), ClearEmptyEntries and
 * ClearEntriesContains delete entries by name. Clone makes fresh Metadata copies without
 * validation, and GetIntersectingCollection keeps only the fields that carry the same value in
 * every collection. When IsInitialized is set, Merge restricts updates to fields that are already
 * present.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Telmevio.Common;
using log4net;

namespace Telmevio.Docuware
{
    public class MetadataCollection : List<Metadata>
    {
		protected static readonly ILog _Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public Guid FileCabinetGuid { get; set; }

        public bool IsInitialized { get; internal set; }

        #region Properties

        /// <summary>
        /// A name that is not present gives IndexOf -1, and the base list indexer then throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public Metadata this[string fieldName]
        {
            get
            {
                int index = this.IndexOf(fieldName);
                return this[index];
            }
        }

        #endregion Properties

        #region Methods

        public bool Contains(string fieldName)
        {
            if (string.IsNullOrWhiteSpace(fieldName)) return false;
            
            for (int i = 0; i < Count; i++)
            {
                if (this[i].FieldName == fieldName) return true;
            }
            return false;
        }

        /// <summary>
        /// Hides List.Add, so a call through a List&lt;Metadata&gt; reference bypasses the
        /// duplicate-name handling.
        /// </summary>
        public new void Add(Metadata value)
        {
            
            Add(value, false);
        }

        /// <summary>
        /// Contains, IndexOf and Remove match by field name here. An existing entry whose value is
        /// null takes the incoming value and keeps its position. Otherwise, with overwriteExisting,
        /// the old entry is removed and the new one is appended at the end. Without it, the
        /// incoming entry is dropped.
        /// </summary>
        public void Add(Metadata value, bool overwriteExisting)
        {
            if (value == null) throw new ArgumentNullException("value");

            if (Contains(value))
            {
                Metadata md = this[IndexOf(value)];
                if (md.FieldValue == null) md.FieldValue = value.FieldValue;
                else if (overwriteExisting)
                {
                    Remove(value);
                    base.Add(value);
                }
            }
            else
            {
                base.Add(value);
            }
        }

        public void SetValue(string fieldName, string fieldValue, bool addNotExisting = true)
        {
            int index = IndexOf(fieldName);
            if (index == -1)
            {
                if (!addNotExisting) return;
                // The object initializer can set FieldType because its setter is internal to this
                // assembly.
                var md = new Metadata(fieldName, fieldValue){FieldType = typeof(string)};
                Add(md);
            }
            else
            {
                var md = this[index];
                md.FieldValue = fieldValue;
            }
        }

        /// <summary>
        /// Only the first separator splits key from value, and the rest are joined back in. For
        /// example, "Path=a=b" sets Path to "a=b". An item without a separator throws
        /// ArgumentException, but the items before it have already been applied.
        /// </summary>
        public void SetValues(List<string> valuesList, bool addNotExisting = true, char separator = '=')
        {
            foreach (string val in valuesList)
            {
                var pair = val.Split(separator);

                if(pair.Length < 2)
					throw new ArgumentException("Invalid list of key/values", "valuesList");

	            string value = pair[1];
	            if (pair.Length > 2)
	            {
		            for (int i = 2; i < pair.Length; i++)
			            value += separator + pair[i];
	            }

                SetValue(pair[0], value, addNotExisting);
            }
        }

        public int IndexOf(string fieldName)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].FieldName == fieldName) return i;
            }
            return -1;
        }

        /// <summary>
        /// Iterates over a clone so the list can be changed during the loop. Each clone entry with
        /// the given name removes the first name match from this list, so every entry with that
        /// name goes. The clone's own duplicate handling keeps one entry per name, so after the
        /// first removal the name is no longer found and any later same-named entries stay in the
        /// list.
        /// </summary>
        public new void Remove(string fieldName)
        {
            MetadataCollection cloneList = Clone();
            foreach (Metadata item in cloneList)
            {
                if (item.FieldName == fieldName) Remove(item);
            }
        }

        /// <summary>
        /// Names are collected first and removed afterwards. Removal is by name, so a non-empty
        /// entry that shares its name with an empty one is removed as well.
        /// </summary>
        public void ClearEmptyEntries()
        {
            if (Count == 0)
                return;

            var fieldsTemp = new List<string>();
            for (int i = 0; i < Count; i++)
            {
                if (string.IsNullOrWhiteSpace(this[i].FieldValue))
                    fieldsTemp.Add(this[i].FieldName);
            }

            foreach (string fieldName in fieldsTemp)
            {
                Remove(fieldName);
            }
        }

	    /// <summary>
	    /// Entries with a null value are skipped. Matching uses string.Contains, which is an
	    /// ordinal, case-sensitive substring test.
	    /// </summary>
	    public void ClearEntriesContains(string value)
	    {
		    if (Count == 0)
			    return;

		    var fieldsTemp = new List<string>();
		    for (int i = 0; i < Count; i++)
		    {
			    if (this[i].FieldValue == null)
			    { 
			    }
			    else if (this[i].FieldValue.Contains(value))
				    fieldsTemp.Add(this[i].FieldName);
		    }

		    foreach (string fieldName in fieldsTemp)
		    {
			    Remove(fieldName);
		    }
	    }

        /// <summary>
        /// Copies go through the non-validating constructor and keep the separator, but not
        /// TableContent, IsTable or KeepEmptyValue. Null entries are skipped. Because they are
        /// added through the name-aware Add, repeated names collapse to the first entry.
        /// </summary>
        public MetadataCollection Clone()
        {
            var newList = new MetadataCollection
            {
                IsInitialized = IsInitialized,
				FileCabinetGuid = FileCabinetGuid
            };

            for (int i = 0; i < Count; i++)
            {
                Metadata metadata = this[i];
                if (metadata == null)
                { 
	            }
				else
				{
					var md = new Metadata(metadata.FieldName, metadata.FieldValue, metadata.FieldLength, metadata.FieldType, metadata.FieldIndex, true);
	                md.KeywordFieldSeparator = metadata.KeywordFieldSeparator;
					newList.Add(md);
				}

            }

            return newList;
        }

        /// <summary>
        /// When this collection is initialized, incoming fields it lacks are skipped. With
        /// ignoreNullOrEmpty, a blank incoming value does not overwrite an existing field, but a
        /// missing field is still added with that blank value if the collection is not initialized.
        /// </summary>
        public void Merge(MetadataCollection metadataCollection, bool ignoreNullOrEmpty)
        {
            if (metadataCollection == null) throw new ArgumentNullException("metadataCollection");
            if (metadataCollection.Count == 0) return;
            foreach (Metadata m in metadataCollection)
            {
                bool containsMd = Contains(m.FieldName);
                if (IsInitialized && !containsMd)
                    continue;
                if (ignoreNullOrEmpty && string.IsNullOrWhiteSpace(m.FieldValue) && containsMd)
                    continue;

                SetValue(m.FieldName, m.FieldValue);
	        }
        }

        /// <summary>
        /// A single collection is returned as the same instance, not a copy. Candidate names are
        /// those with a non-blank value in any collection, taken in order of first appearance. A
        /// name is kept only if every collection has it and all first-match values are equal, with
        /// null counted as empty. For example, {X=1,Y=2} and {X=1,Y=3} yield {X=1}.
        /// </summary>
        public static MetadataCollection GetIntersectingCollection(List<MetadataCollection> metadataCollections)
        {
            if (metadataCollections == null) throw new ArgumentNullException("metadataCollections");
            if (metadataCollections.Count == 0) throw new ArgumentException("Please provide at least one MetadataCollection in metadataCollections parameter");
            if (metadataCollections.Count == 1) return metadataCollections[0];
            var uniqueFieldNames = new List<string>();

            foreach (MetadataCollection mdc in metadataCollections)
            {
                foreach (Metadata md in mdc)
                {
                    if (!String.IsNullOrWhiteSpace(md.FieldValue)&& !uniqueFieldNames.Contains(md.FieldName)) uniqueFieldNames.Add(md.FieldName);
                }
            }

            var finalCollection = new MetadataCollection();
            foreach (string fieldname in uniqueFieldNames)
            {
                bool match = true;
                string currentValue = null;

                foreach (MetadataCollection mdc in metadataCollections)
                {
                    if (!mdc.Contains(fieldname))
                    {
                        match = false;
                        break;
                    }

                    string value = mdc[fieldname].FieldValue ?? String.Empty;

                    if (currentValue != null && !value.Equals(currentValue))
                    {
                        match = false;
                        break;
                    }

                    currentValue = value;
                }

                if (match) finalCollection.SetValue(fieldname, currentValue);
            }

            return finalCollection;
        }

        /// <summary>
        /// The default pattern deletes brace tokens that contain an underscore, so "Invoice
        /// {DOC_NR}" becomes "Invoice ", while "{AB}" is left as it is.
        /// </summary>
        public void RemovePlaceholders()
        {
            RemovePlaceholders(@"{([^}{]*?)_([^}{].*?)}", string.Empty);
        }

        public void RemovePlaceholders(string regexPattern, string replaceValue)
        {
            for (int i = 0; i < Count; i++)
            {
                Metadata m = this[i];
                if (m == null || string.IsNullOrWhiteSpace(m.FieldValue)) continue;
                m.FieldValue = Regex.Replace(m.FieldValue, regexPattern, replaceValue);
            }
        }

		public override string ToString()
		{
			return string.Format("Entries: {0}; IsInitialized: {1} FileCabinet: {2}", Count, IsInitialized, FileCabinetGuid);
		}

		#endregion
    }
}
