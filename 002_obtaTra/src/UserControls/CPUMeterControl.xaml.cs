/*
 * Shows a percentage three ways: as text, as a cover rectangle over R_Glass that narrows as the
 * value rises, and as a background colour picked from three bands set by isGreen and isRed. The
 * Percent setter does all of this in one pass and clamps the value to 0–100 first. _State
 * remembers the current band, so a new brush is only made when the value crosses into another
 * band. On Loaded the value is reset to 0, which runs the setter once the glass has a measured
 * width.
 */
namespace obtaTra.UserControls
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Interaktionslogik für CPUMeterControl.xaml
    /// </summary>
    public partial class CPUMeterControl : UserControl
    {
        #region constructor/destructor

        public CPUMeterControl()
        {
            InitializeComponent();
        }

        #endregion //constructor/destructor

        #region Methods

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Going through the property rather than the field draws the text, cover width and
            // colour once layout has given R_Glass an ActualWidth.
            Percent = 0;
        }

        #endregion //methods

        #region Properties

        /// <summary>
        /// 0 means no band drawn yet, 1 below isGreen, 2 above isRed, 3 between them.
        /// </summary>
        int _State = 0;

        [System.ComponentModel.CategoryAttribute("iSProperties"), System.ComponentModel.DescriptionAttribute("Get/Set the percentage")]
        public int Percent
        {
            get { return _Percent; }

            set
            {
                _Percent = value;
                if (_Percent < 0) _Percent = 0;
                if (_Percent > 100) _Percent = 100;
                TB_CPU.Text = _Percent.ToString();

                // ActualWidth is a double, so the division is not integer division. With a width
                // of 200 and 30 percent: 200 - 2 * 30 = 140 is left covered.
                R_Cover.Width = R_Glass.ActualWidth - (R_Glass.ActualWidth / 100 * _Percent);

                // With the defaults 51 and 75: 50 is green, 51 to 75 is the middle colour, and 76
                // is red. Both comparisons are strict.
                if (_Percent < isGreen)
                {
                    if (_State != 1)
                    {
                        G_CPUColor.Background = new SolidColorBrush(Color.FromRgb(39, 128, 0));
                        _State = 1;
                    }
                }
                else if (_Percent > isRed)
                {
                    if (_State != 2)
                    {
                        G_CPUColor.Background = new SolidColorBrush(Color.FromRgb(128, 0, 0));
                        _State = 2;
                    }
                }
                else if (_State != 3)
                {
                    G_CPUColor.Background = new SolidColorBrush(Color.FromRgb(128, 123, 0));
                    _State = 3;
                }
            }
        }

        [System.ComponentModel.CategoryAttribute("iSProperties"), System.ComponentModel.DescriptionAttribute("Unter wieviel Prozent ist Grün")]
        public int isGreen
        {
            get { return _isGreen; }
            set { _isGreen = value; }
        }

        [System.ComponentModel.CategoryAttribute("iSProperties"), System.ComponentModel.DescriptionAttribute("Über wieviel Prozent ist Rot")]
        public int isRed
        {
            get { return _isRed; }
            set { _isRed = value; }
        }

        #endregion //properites

        #region privates

        int _isGreen = 51;
        int _isRed = 75;
        int _Percent;

        #endregion //privates
    }// public partial class cpumetercontrol : UserControl
}
