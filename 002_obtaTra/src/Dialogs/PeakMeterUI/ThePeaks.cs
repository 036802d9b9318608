/*
 * Holds peak-meter entries: APeak keeps an info text and a peak value as dependency properties, so
 * both can be bound and raise change notifications, plus a plain string Number without
 * notification. ThePeaks is an observable list whose AddPeak builds an entry from a number and
 * info text and appends it, which raises the collection-changed notification.
 */
using System.Windows;
using System.Collections.ObjectModel;

namespace obtaTra.Dialogs.PeakMeterUI
{
    public class APeak : DependencyObject
    {
        public static readonly DependencyProperty sInfoProperty =
            DependencyProperty.Register("sInfo", typeof(string), typeof(APeak), new UIPropertyMetadata(""));

        public static readonly DependencyProperty dPeakProperty =
            DependencyProperty.Register("dPeak", typeof(double), typeof(APeak), new UIPropertyMetadata(0.0d));

        private string _sNo;

        public APeak(int iNo, string _sInfo)
        {
            this.sInfo = _sInfo;
            // The number is kept as its decimal text, e.g. 3 becomes "3".
            this.Number = iNo.ToString();
        }

        public string sInfo
        {
            get { return (string)GetValue(APeak.sInfoProperty); }
            set { SetValue(APeak.sInfoProperty, value); }
        }

        public double dPeak
        {
            get { return (double)GetValue(APeak.dPeakProperty); }
            set { SetValue(APeak.dPeakProperty, value); }
        }

        public string Number
        {
            get { return this._sNo; }
            set { this._sNo = value; }
        }

    }

    public class ThePeaks : ObservableCollection<APeak>
    {
        public ThePeaks()
            : base()
        {
        }

        public void AddPeak(int iNo, string sInfo)
        {
            APeak aPeak = new APeak(iNo, sInfo);
            this.Add(aPeak);
        }

    }
}
