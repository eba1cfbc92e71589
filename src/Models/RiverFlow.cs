/*
 * Holds river flow readings for display: six flow, time and date triples as separate string
 * properties, plus a two-dimensional string array. Only IsVisible raises PropertyChanged.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace Current.Models
{
    class RiverFlow : INotifyPropertyChanged, IComparable<RiverFlow>
    {
        bool isVisible;
        public string Title { get; set; }
        public FontAttributes Selected { get; set; }

        /// <summary>
        /// Nothing here links this array to Flow1 through Date6; each is set independently by the
        /// caller.
        /// </summary>
        public string[,] flows { get; set; }

        /// <summary>
        /// Each reading occupies its own fixed slot, so a view can bind to slots 1 to 6 directly,
        /// and there is no room for a seventh.
        /// </summary>
        public string Flow1 { get; set; }
        public string Time1 { get; set; }
        public string Date1 { get; set; }

        public string Flow2 { get; set; }
        public string Time2 { get; set; }
        public string Date2 { get; set; }

        public string Flow3 { get; set; }
        public string Time3 { get; set; }
        public string Date3 { get; set; }

        public string Flow4 { get; set; }
        public string Time4 { get; set; }
        public string Date4 { get; set; }

        public string Flow5 { get; set; }
        public string Time5 { get; set; }
        public string Date5 { get; set; }

        public string Flow6 { get; set; }
        public string Time6 { get; set; }
        public string Date6 { get; set; }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Leaves every property null and IsVisible false until the caller fills them.
        /// </summary>
        public RiverFlow()
        {

        }

        public bool IsVisible
        {
            get => isVisible;
            set
            {
                isVisible = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisible)));
            }
        }

        public int CompareTo(RiverFlow other)
        {
           throw new NotImplementedException();
        }
    }
}
