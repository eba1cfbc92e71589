/*
 * Plain data holders: a Range pairs a high and a low Reading, each holding three doubles.
 */
using System;

namespace Current.Views
{
    public class Reading
    {
        public Reading()
        {
        }
        public double Value { get; set; }
        public double Fraction { get; set; }
        public double Position { get; set; }
    }
    public class Range
    {
        public Range()
        {
        }
        /// <summary>
        /// High and Low start null, since the constructor creates no Reading objects.
        /// </summary>
        public Reading High { get; set; }
        public Reading Low { get; set; }
    }
}
