/*
 * Holds a titled water temperature in two string forms with selection and visibility members;
 * IsVisible raises PropertyChanged on every set.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace Current.Models
{
    class WaterTemp : INotifyPropertyChanged, IComparable<WaterTemp>
    {

        public string Title { get; set; }

        public FontAttributes Selected { get; set; }


        /// <summary>
        /// Neither value is derived from the other here; the caller sets both.
        /// </summary>
        public string Temp { get; set; }
        public string TempF { get; set; }


        bool isVisible;

        public event PropertyChangedEventHandler PropertyChanged;

        public int CompareTo(WaterTemp other)
        {
            throw new NotImplementedException();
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
    }
}
