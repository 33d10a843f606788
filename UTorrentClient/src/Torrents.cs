/*
 * Observable collections used by the session. TorrentList adds a name and a flag that marks the
 * per-label lists, which TorrentSession creates and removes.
 */
using System;
using System.Collections.ObjectModel;

namespace UTorrentClient
{
    public class TorrentList : ObservableCollection<Torrent>
    {
        public TorrentList(String Name, Boolean IsLabelFilter)
        {
            this.Name = Name;
            this.IsLabelFilter = IsLabelFilter;
        }
        public String Name { get; set; }
        public Boolean IsLabelFilter { get; set; }
    }

    public class TorrentFileList : ObservableCollection<TorrentFile>
    {

    }
}
