/*
 * Four plain data holders for chart-style points. Each pairs an index and a date with either one
 * value or a low/high pair, plus an Actual flag, and each constructor copies its arguments into
 * public fields.
 */
using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Net.Http;

namespace Current {
    public class DataPoint {
        public int Index;
        public double Value;
        public DateTime Date;
        public bool Actual;

        public DataPoint(int index, double value, DateTime date, bool actual)
        {
            Index = index;
            Value = value;
            Date = date;
            Actual = actual;
        }
    }

    /// <summary>
    /// Carries a low and a high value for one index instead of a single value, so one instance can
    /// describe a band at a date.
    /// </summary>
    public class DataPointRange
    {
        public int Index;
        public double LowValue;
        public double HighValue;
        public DateTime Date;
        public bool Actual;
        public DataPointRange(int index, double lowValue, double highValue, DateTime date, bool actual)
        {
            Index = index;
            LowValue = lowValue;
            HighValue = highValue;
            Date = date;
            Actual = actual;
        }
    }
    public class DataPointMin
    {
        public int Index;
        public double Value;
        public DateTime Date;
        public bool Actual;
        /// <summary>
        /// The parameter is named Value like the field, so the assignment below needs this.Value to
        /// reach the field; DataPointMax does the same.
        /// </summary>
        public DataPointMin(int index, double Value, DateTime date, bool actual)
        {
            Index = index;
            this.Value = Value;
            Date = date;
            Actual = actual;
        }
    }
    public class DataPointMax
    {
        public int Index;
        public double Value;
        public DateTime Date;
        public bool Actual;
        public DataPointMax(int index, double Value, DateTime date, bool actual)
        {
            Index = index;
            this.Value = Value;
            Date = date;
            Actual = actual;
        }
    }
}
