/*
 * Point-of-interest record with name, type and level, sortable by name.
 */
using System;

using Xamarin.Forms;

namespace Current.Models
{

    class POI : IComparable<POI>
    {
        public string Name { get; set; }

        public string Type { get; set; }

        public string Level { get; set; }

        /// <summary>
        /// Orders by Name with culture-sensitive string comparison; Type and Level play no part in
        /// the ordering.
        /// </summary>
        public int CompareTo(POI other)
        {
            return this.Name.CompareTo(other.Name);
        }
    }
}
