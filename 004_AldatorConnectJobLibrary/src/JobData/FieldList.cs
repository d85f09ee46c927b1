/*
 * Looks up a Field in this list by name, either exactly or ignoring case, and returns the first
 * match or null when none exists.
 */
using System;
using System.Collections.Generic;

namespace Aldator.Connect.JobLibrary.JobData {
    public class FieldList : List<Field> {
        public Field GetByName(string aName) {
            // The comparison is ordinal and case-sensitive, and with duplicate names the earliest
            // field in list order wins.
            foreach (Field vField in this) {
                if (vField.Name == aName) {
                    return vField;
                }
            }
            return null;
        }

        /// <summary>
        /// The field of that name, ignoring case, or null.
        /// </summary>
        public Field GetFieldWithGivenName(string aName) {
            return GetByNameNOCase(aName);
        }

        public Field GetByNameNOCase(string aName) {
            foreach (Field vField in this) {
                // Both names are lowercased with the current culture on every pass, so "ID"
                // matches "id".
                if (vField.Name.ToLower() == aName.ToLower()) {
                    return vField;
                }
            }
            return null;
        }
    }
}
