/*
 * Holds display data for one boat launch as strings and flags, and raises PropertyChanged only for
 * IsVisible so a bound view can show or hide the item's details. The constructor builds
 * OpenMapCommand, which logs an analytics event and opens the platform's map app at Location,
 * labelled with Title. Instances sort by GeneralLocation.
 */
using System;
using System.ComponentModel;
using System.IO.Compression;
using System.Windows.Input;
using Microsoft.AppCenter.Analytics;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Current.Models
{
    public class BoatLaunch : INotifyPropertyChanged, IComparable<BoatLaunch>
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string Title { get; set; }

        bool isVisible;
        public FontAttributes Selected { get; set; }

        public string LaunchType { get; set; }

        public string EndOfRampElevation { get; set; }

        public string DepthOfWater { get; set; }

        public string OpenOrClosed { get; set; }

        public bool FeeRequired { get; set; }

        public string GeneralLocation { get; set; }

        public string TitleFeeRequired { get; set; }

        /// <summary>
        /// Only this property notifies, and it does so on every set, even with an unchanged value;
        /// changes to the other properties after binding do not refresh the view.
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

        public string Location { get; set; }

        public ICommand OpenMapCommand
        {
            get;
            private set;
        }

        public BoatLaunch()
        {
            // The command's string argument is ignored; Location and Title are read each time the
            // command runs, so later edits to them take effect.
            OpenMapCommand = new Command<string>((arg) =>
            {
                Analytics.TrackEvent("BoatLaunch Open Map");
                // iOS gets an Apple Maps http link with ll and q parameters, while other platforms
                // get a geo: URI with the label in parentheses; in both, Title is escaped but
                // Location is inserted as is.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    Launcher.OpenAsync("http://maps.apple.com/?ll=" + Location + "&q=" + Uri.EscapeUriString(Title));
                }
                else
                {
                    Launcher.OpenAsync("geo:0,0?q=" + Location + "(" + Uri.EscapeUriString(Title) + ")");
                }
            });
        }

        public int CompareTo(BoatLaunch other)
        {
            // Uses the culture-sensitive string comparison, and a null GeneralLocation on this
            // instance throws a NullReferenceException.
            return GeneralLocation.CompareTo(other.GeneralLocation);
        }


    }
}
