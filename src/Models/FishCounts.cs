/*
 * Carries fish-count figures for display: a day value and a year-to-date value for each species
 * and life stage, plus a count date. It shares the title, selection and visibility members of the
 * other models. Only IsVisible raises PropertyChanged.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace Current.Models
{
    class FishCounts : INotifyPropertyChanged, IComparable<FishCounts>
    {

        public string Title { get; set; }

        bool isVisible;
        public FontAttributes Selected { get; set; }

        /// <summary>
        /// All counts are kept as strings, so no parsing or range checking happens here; a missing
        /// value simply stays null.
        /// </summary>
        public string chinookAdultDayCount { get; set; }

        public string chinookAdultYTDCount { get; set; }

        public string chinookJackDayCount { get; set; }

        public string chinookJackYTDCount { get; set; }

        public string chinookMiniJackDayCount { get; set; }

        public string chinookMiniJackYTDCount { get; set; }
        public string cohoAdultDayCount { get; set; }
        public string cohoAdultYTDCount { get; set; }
        public string cohoJackDayCount { get; set; }

        public string cohoJackYTDCount { get; set; }
        public string lampreyAdultDayCount { get; set; }

        public string lampreyAdultYTDCount { get; set; }
        public string sockeyeAdultDayCount { get; set; }

        public string sockeyeAdultYTDCount { get; set; }
        public string steelheadAdultDayCount { get; set; }

        public string steelheadAdultYTDCount { get; set; }
        /// <summary>
        /// Also a plain string, so any date format is passed through to the view unchanged.
        /// </summary>
        public string countDate { get; set; }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged on every set, whether or not the value changed.
        /// </summary>
        public bool IsVisible
        {
            get => isVisible;
            set
            {
                isVisible = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisible)));
            }
        }

        public int CompareTo(FishCounts other)
        {
            throw new NotImplementedException();
        }

    }
}
