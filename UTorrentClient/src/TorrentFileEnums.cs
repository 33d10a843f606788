/*
 * Defines units for showing sizes and the priority levels a torrent file can take.
 */
using System.Windows;
using Newtonsoft.Json;



namespace UTorrentClient
{
    public enum SizeUnit { b, Kb, Mb, Gb, Tb };

    public enum TorrentFilePriority
    {
        DO_NOT_DOWNLOAD,
        LOW,
        NORMAL,
        HIGH
    }
}
