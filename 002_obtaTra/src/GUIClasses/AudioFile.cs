/*
 * Holds one playlist track's metadata and UI state as WPF dependency properties, so bound views
 * update when a value changes. The constructors fill different subsets. The full constructor sets
 * every text field and the existence flag. The recording constructor fixes Artist and leaves Path,
 * Album, Genre and Year at their empty defaults. The path constructor sets only the file name and
 * path. AddTitle later overwrites the metadata of an existing instance. No constructor sets
 * TheIndex or Time; AudioFiles numbers TheIndex and sums Time.
 */
using System.Windows;


namespace obtaTra.GUIClasses
{
    /// <summary>
    /// As a DependencyObject, an instance may only be read or written on the thread that created
    /// it; GetValue and SetValue from another thread throw InvalidOperationException.
    /// </summary>
    public class AudioFile : DependencyObject
    {
        /// <summary>
        /// isExisting defaults to true, so the two-argument constructor yields an entry marked as
        /// existing unless a caller sets it otherwise.
        /// </summary>
        public static readonly DependencyProperty isExistingProperty = DependencyProperty.Register("isExisting", typeof(bool), typeof(AudioFile), new UIPropertyMetadata(true));
        /// <summary>
        /// The view flags isPlaying, isSelected and isBigView start false, and neither the
        /// constructors nor AddTitle change them.
        /// </summary>
        public static readonly DependencyProperty isPlayingProperty = DependencyProperty.Register("isPlaying", typeof(bool), typeof(AudioFile), new UIPropertyMetadata(false));
        public static readonly DependencyProperty isSelectedProperty = DependencyProperty.Register("isSelected", typeof(bool), typeof(AudioFile), new UIPropertyMetadata(false));
        public static readonly DependencyProperty isBigViewProperty = DependencyProperty.Register("isBigView", typeof(bool), typeof(AudioFile), new UIPropertyMetadata(false));

        /// <summary>
        /// String metadata defaults to the empty string, which is what a getter returns for any
        /// field a constructor skipped; assigning null is accepted and overrides that default.
        /// </summary>
        public static readonly DependencyProperty FileNameProperty = DependencyProperty.Register("FileName", typeof(string), typeof(AudioFile), new UIPropertyMetadata(""));
        public static readonly DependencyProperty PathProperty = DependencyProperty.Register("Path", typeof(string), typeof(AudioFile), new UIPropertyMetadata(""));
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(AudioFile), new UIPropertyMetadata(""));
        public static readonly DependencyProperty ArtistProperty = DependencyProperty.Register("Artist", typeof(string), typeof(AudioFile), new UIPropertyMetadata(""));
        /// <summary>
        /// TheIndex is the 1-based playlist position written by AudioFiles.UpdateIndex and stays 0
        /// until that runs.
        /// </summary>
        public static readonly DependencyProperty TheIndexProperty = DependencyProperty.Register("TheIndex", typeof(int), typeof(AudioFile), new UIPropertyMetadata(0));
        /// <summary>
        /// TimeStr and Time are independent: the constructors take only the display string and
        /// nothing here derives Time from it, so Time stays 0 and adds nothing to the AudioFiles
        /// total until set.
        /// </summary>
        public static readonly DependencyProperty TimeStrProperty = DependencyProperty.Register("TimeStr", typeof(string), typeof(AudioFile), new UIPropertyMetadata(""));
        /// <summary>
        /// The default is cast to double because a metadata default must match the registered type
        /// exactly; an int 0 would make Register throw.
        /// </summary>
        public static readonly DependencyProperty TimeProperty = DependencyProperty.Register("Time", typeof(double), typeof(AudioFile), new UIPropertyMetadata((double)0));
        public static readonly DependencyProperty AlbumProperty = DependencyProperty.Register("Album", typeof(string), typeof(AudioFile), new UIPropertyMetadata(""));
        public static readonly DependencyProperty GenreProperty = DependencyProperty.Register("Genre", typeof(string), typeof(AudioFile), new UIPropertyMetadata(""));
        public static readonly DependencyProperty YearProperty = DependencyProperty.Register("Year", typeof(string), typeof(AudioFile), new UIPropertyMetadata(""));

        public bool isPlaying
        {
            get { return (bool)GetValue(isPlayingProperty); }
            set { SetValue(isPlayingProperty, value); }
        }
        public bool isSelected
        {
            get { return (bool)GetValue(isSelectedProperty); }
            set { SetValue(isSelectedProperty, value); }
        }
        public bool isBigView
        {
            get { return (bool)GetValue(isBigViewProperty); }
            set { SetValue(isBigViewProperty, value); }
        }
        public bool isExisting
        {
            get { return (bool)GetValue(isExistingProperty); }
            set { SetValue(isExistingProperty, value); }
        }

        public AudioFile(string fileName, string title, string artist, string timeStr, string album, string path, string genre, string year, bool bExist)
        {
            FileName = fileName;
            Title = title;
            Artist = artist;
            TimeStr = timeStr;
            Album = album;
            Path = path;
            Genre = genre;
            Year = year;
            isExisting = bExist;
        }

        /// <summary>
        /// Own recording: Artist is fixed to a literal label, while Album, Path, Genre and Year
        /// keep their empty defaults.
        /// </summary>
        public AudioFile(string fileName, string title, string timeStr, bool bExist)
        {
            FileName = fileName;
            Title = title;
            Artist = "Own Recording";
            TimeStr = timeStr;
            isExisting = bExist;
        }
        /// <summary>
        /// Sets only FileName and Path; Title, Artist and TimeStr stay empty and isExisting stays
        /// true until AddTitle or a setter fills them.
        /// </summary>
        public AudioFile(string fileName, string path)
        {
            FileName = fileName;
            Path = path;
        }

        /// <summary>
        /// Replaces all eight text fields at once, including FileName and Path, but leaves
        /// isExisting, the view flags, Time and TheIndex untouched.
        /// </summary>
        public void AddTitle(string fileName, string title, string artist, string timeStr, string album, string path, string genre, string year)
        {
            FileName = fileName;
            Title = title;
            Artist = artist;
            TimeStr = timeStr;
            Album = album;
            Path = path;
            Genre = genre;
            Year = year;
        }

        public string FileName
        {
            get { return (string)GetValue(FileNameProperty); }
            set { SetValue(FileNameProperty, value); }
        }
        public string Path
        {
            get { return (string)GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
        }
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        public string Artist
        {
            get { return (string)GetValue(ArtistProperty); }
            set { SetValue(ArtistProperty, value); }
        }
        public int TheIndex
        {
            get { return (int)GetValue(TheIndexProperty); }
            set { SetValue(TheIndexProperty, value); }
        }
        public string TimeStr
        {
            get { return (string)GetValue(TimeStrProperty); }
            set { SetValue(TimeStrProperty, value); }
        }
        public double Time
        {
            get { return (double)GetValue(TimeProperty); }
            set { SetValue(TimeProperty, value); }
        }
        public string Album
        {
            get { return (string)GetValue(AlbumProperty); }
            set { SetValue(AlbumProperty, value); }
        }
        public string Genre
        {
            get { return (string)GetValue(GenreProperty); }
            set { SetValue(GenreProperty, value); }
        }
        public string Year
        {
            get { return (string)GetValue(YearProperty); }
            set { SetValue(YearProperty, value); }
        }



    }
}
