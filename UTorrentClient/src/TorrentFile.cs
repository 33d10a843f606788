/*
 * Wraps one file row from the server's JSON as a read-only view. Positions 0 to 3 of the row give
 * name, size, downloaded bytes and priority. The f-prefixed properties format these through
 * DisplayFunctions for display.
 */
using System;
using Newtonsoft.Json;

namespace UTorrentClient
{
    public class TorrentFile
    {
        #region Members

        private Torrent _parent;

        /// <summary>
        /// The server row itself, indexed by position, so every getter reads whatever the array
        /// holds at call time.
        /// </summary>
        private JavaScriptArray _file;

        #endregion

        #region Public interface

        public String FileName
        {
            get { return  (string)_file[0]; }
        }

        public Int64 FileSize
        {
            get { return (Int64)_file[1]; }
        }

        public Int64 Downloaded
        {
            get { return (Int64)_file[2]; }
        }

        /// <summary>
        /// Truncated toward zero, so 999 of 1000 bytes gives 99; a zero-length file has nothing
        /// left to download and gives 100.
        /// </summary>
        public int Percent
        {
            get
            {
                if (FileSize == 0)
                    return 100;
                return (int)(((double)Downloaded /
                        (double)FileSize) * 100);
            }
        }

        public TorrentFilePriority Priority
        {
            // The cast to Int64 unboxes the JSON number before it is converted to the enum, the
            // same element type the size getters read.
            get { return (TorrentFilePriority)(Int64)_file[3]; }
        }

        #region Formatted Properties
        public String fFileSize
        {
            get
            {
                return DisplayFunctions.FormatSize(FileSize);
            }
        }

        public String fDownloaded
        {
            get
            {
                return DisplayFunctions.FormatSize(Downloaded);
            }
        }

        public String fPercent
        {
            get
            {
                // For example, 999 of 1000 bytes gives "99%".
                return Percent.ToString() + "%";
            }
        }

        public String fPriority
        {
            get
            {
                switch (Priority)
                {
                    case TorrentFilePriority.DO_NOT_DOWNLOAD:
                    return "Don't download";
                    case TorrentFilePriority.HIGH:
                    return "High";
                    case TorrentFilePriority.LOW:
                    return "Low";
                    case TorrentFilePriority.NORMAL:
                    return "Normal";
                    // Any priority value without a case here shows as an empty string.
                    default:
                    return "";
                }
            }
        }
        #endregion

        #endregion

        #region Constructor
        public TorrentFile(JavaScriptArray mFile, Torrent parent)
        {
            // The array reference is kept rather than its values, so later changes to it show
            // through the properties.
            _file = mFile;
            _parent = parent;
        }
        #endregion

        #region Command handlers
        public void StartDownload(object sender, EventArgs e)
        {

        }
        #endregion
    }
}
