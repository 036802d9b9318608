/*
 * Holds the metadata of one track: file location, name, size and date, a length, a free-form
 * parameter, tag texts and whether the file was found. Every value is set through the constructor
 * and stays readable and writable through internal properties without checks, so callers get back
 * exactly what they stored, nulls included.
 */
using System;


namespace dorvoVel.Core
{
    class TrkInfo
    {
        private String _filedest;
        private String _filename;
        private long   _filesize;
        /// <summary>
        /// Stored as given; this class applies no time-zone conversion.
        /// </summary>
        private DateTime _filedate;

        /// <summary>
        /// This class fixes no unit for the length and keeps whatever value the creator passes.
        /// </summary>
        private double _length;
        private String _freeParam;

        /// <summary>
        /// Tag values are kept as strings, the year included, so an empty or non-numeric year needs
        /// no parsing here.
        /// </summary>
        private String _tagTitle;
        private String _tagArtist;
        private String _tagAlbumTitle;
        private String _tagAlbumArtist;
        private String _tagGenre;
        private String _tagYear;

        /// <summary>
        /// Set by the creator; this class never checks the file system itself.
        /// </summary>
        private bool _filefound;

        internal String FileDest
        {
            set { _filedest = value; }
            get { return _filedest; }
        }

        internal String FileName
        {
            set { _filename = value; }
            get { return _filename;  }
        }

        internal long FileSize
        {
            set { _filesize = value; }
            get { return _filesize; }
        }

        internal DateTime FileDate
        {
            set { _filedate = value; }
            get { return _filedate; }
        }

        internal double Length
        {
            set { _length = value; }
            get { return _length; }
        }

        internal String FreeParam
        {
            set { _freeParam = value; }
            get { return _freeParam; }
        }

        internal String TagTitle
        {
            set { _tagTitle = value; }
            get { return _tagTitle; }
        }


        internal String TagArtist
        {
            set { _tagArtist = value; }
            get { return _tagArtist; }
        }


        internal String TagAlbumTitle
        {
            set { _tagAlbumTitle = value; }
            get { return _tagAlbumTitle; }
        }


        internal String TagAlbumArtist
        {
            set { _tagAlbumArtist = value; }
            get { return _tagAlbumArtist; }
        }


        internal String TagGenre
        {
            set { _tagGenre = value; }
            get { return _tagGenre; }
        }


        internal String TagYear
        {
            set { _tagYear = value; }
            get { return _tagYear; }
        }


        internal bool FileFound
        {
            set { _filefound = value; }
            get { return _filefound; }
        }




        /// <summary>
        /// Assigns each argument through its matching property, in parameter order, without
        /// validation, so null strings or a negative size are stored as given.
        /// </summary>
        internal TrkInfo(String filedest,
                         String filename, 
                         long filesize, 
                         DateTime filedate, 
                         double length,
                         String freeParam,
                         String tagTitle,
                         String tagArtist,
                         String tagAlbumTitle,
                         String tagAlbumArtist,
                         String tagGenre,
                         String tagYear,
                         Boolean filefound)
        {
            this.FileDest  = filedest;
            this.FileName  = filename;
            this.FileSize  = filesize;
            this.FileDate  = filedate;
            this.Length    = length;
            this.FreeParam = freeParam;

            this.TagTitle      = tagTitle;
            this.TagArtist     = tagArtist;
            this.TagAlbumTitle = tagAlbumTitle;
            this.TagAlbumArtist = tagAlbumArtist;
            this.TagGenre      = tagGenre;
            this.TagYear       = tagYear;
            this.FileFound = filefound;
        }

    }

}
