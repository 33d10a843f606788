/*
 * Wraps one torrent's row of values, held as a JSON array, in an object that UI bindings can read,
 * and sends per-torrent commands through its session. Each property from Hash to Remaining reads a
 * fixed index of that array, so the row's column order is the contract with the data source.
 * Assigning TorrentData, including in the constructor, recomputes the formatted Display values,
 * derives a DisplayTorrentStatus from the status bits and progress, and then resets This so
 * bindings on it refresh. The command methods build query strings and pass them to the session's
 * CallUTorrent. LoadFiles also fills _files from the response inside a callback.
 */
using System;
using System.Windows;
using System.ComponentModel;
using Newtonsoft.Json;


namespace UTorrentClient
{
    /// <summary>
    /// Bit values of the raw status number at TorrentData index 1. Several can be set at once, so
    /// ParseStatus tests them with bitwise AND rather than equality. For example, 201 is Started,
    /// Checked, Queued and Loaded together.
    /// </summary>
    [Flags]
    public enum TorrentStatus 
    { 
        Started = 1, 
        Checking = 2, 
        StartAfterCheck = 4, 
        Checked = 8, 
        Error = 16, 
        Paused = 32, 
        Queued = 64, 
        Loaded = 128 
    } 
    
    /// <summary>
    /// The single state shown to the user, which ParseStatus chooses from the TorrentStatus bits,
    /// the Queued bit and whether Progress has reached 1000.
    /// </summary>
    public enum DisplayTorrentStatus 
    { 
        Stopped, 
        Downloading, 
        DownloadingForced, 
        QueuedDownload, 
        Seeding, 
        SeedingForced, 
        QueuedSeed, 
        Paused, 
        Checking, 
        Error, 
        Finished 
    } 
    

    /// <summary>
    /// Derives from DependencyObject so the Display values can be dependency properties, and those
    /// may only be read and set on the thread that owns the object.
    /// </summary>
    public class Torrent : DependencyObject, INotifyPropertyChanged
    {

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged directly when already on the UI dispatcher thread, and otherwise
        /// queues it there with BeginInvoke so handlers that touch UI elements run on the right
        /// thread. With no subscribers it does nothing.
        /// </summary>
        private void OnPropertyChanged(object sender, string propertyName)
        {
            if (PropertyChanged != null)
            {
                if (Deployment.Current.Dispatcher.CheckAccess())
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
                else
                {
                    Deployment.Current.Dispatcher.BeginInvoke(PropertyChanged, this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }
        #endregion

        private TorrentSession _torrentSession;
        /// <summary>
        /// Raw row for this torrent. The index-based getters read it on every access, so they throw
        /// if it is null or has fewer than 19 entries.
        /// </summary>
        private JavaScriptArray _torrentData;

        #region Public Properties

        public JavaScriptArray TorrentData
        {
            get { return _torrentData; }
            // Setting a new row is the only path that refreshes the Display properties. Because
            // that calls SetValue, the setter has to run on the thread that owns this object, and
            // it does not dispatch the way OnPropertyChanged does.
            set { _torrentData = value; UpdateDependencyProperties(); }
        }

        public TorrentSession Session
        {
            get { return _torrentSession; }
        }

        public string Hash
        {
            get { return (string)_torrentData[0]; }
        }

        public TorrentStatus Status
        {
            // Json.NET yields integers as boxed long, so the value is unboxed to long first and
            // then converted. Unboxing straight to TorrentStatus would throw an
            // InvalidCastException.
            get { return (TorrentStatus)(long)_torrentData[1]; }
        }

        public string Name
        {
            get { return (string)_torrentData[2]; }
        }

        public long Size
        {
            get { return (long)_torrentData[3]; }
        }

        public long Progress
        {
            // Treated as thousandths: 1000 or more counts as complete in ParseStatus, and 500
            // becomes a DisplayProgress of 50.0.
            get { return (long)_torrentData[4]; }
        }

        public long Downloaded
        {
            get { return (long)_torrentData[5]; }
        }

        public long Uploaded
        {
            get { return (long)_torrentData[6]; }
        }

        public long Ratio
        {
            // Scaled by 1000. UpdateDependencyProperties divides it back, so 1500 shows as 1.5.
            get { return (long)_torrentData[7]; }
        }

        public long UploadSpeed
        {
            get { return (long)_torrentData[8]; }
        }

        public long DownloadSpeed
        {
            get { return (long)_torrentData[9]; }
        }

        public long ETA
        {
            // A value of -1 is treated as no estimate and shown as an empty DisplayETA. Any other
            // value is taken as seconds.
            get { return (long)_torrentData[10]; }
        }

        public string Label
        {
            get { return (string)_torrentData[11]; }
        }

        public long PeersConnected
        {
            get { return (long)_torrentData[12]; }
        }

        public long PeersInSwarm
        {
            get { return (long)_torrentData[13]; }
        }

        public long SeedsConnected
        {
            get { return (long)_torrentData[14]; }
        }

        public long SeedsInSwarm
        {
            get { return (long)_torrentData[15]; }
        }

        public long Availability
        {
            get { return (long)_torrentData[16]; }
        }

        public long QueueOrder
        {
            get { return (long)_torrentData[17]; }
        }

        public long Remaining
        {
            get { return (long)_torrentData[18]; }
        }

        #endregion

        #region "Display DependencyProperties"

        /// <summary>
        /// Lets a binding target the whole Torrent and be re-evaluated on demand.
        /// UpdateDependencyProperties resets it after each refresh.
        /// </summary>
        public static readonly DependencyProperty ThisProperty = 
            DependencyProperty.Register("This", typeof(Torrent), typeof(Torrent), null);

        public static readonly DependencyProperty DisplayStatusProperty = 
        DependencyProperty.Register(
            "DisplayStatus",
            typeof(DisplayTorrentStatus),
            typeof(Torrent),
            new PropertyMetadata(DisplayTorrentStatus.Stopped)
        );

        public static readonly DependencyProperty DisplayProgressProperty = 
        DependencyProperty.Register(
            "DisplayProgress",
            typeof(double),
            typeof(Torrent),
            new PropertyMetadata(0.00) 
        );

        public static readonly DependencyProperty DisplayDownloadedProperty = 
        DependencyProperty.Register(
            "DisplayDownloaded",
            typeof(string),
            typeof(Torrent),
            new PropertyMetadata("") 
        );

        public static readonly DependencyProperty DisplayUploadedProperty = 
        DependencyProperty.Register(
            "DisplayUploaded",
            typeof(string),
            typeof(Torrent),
            new PropertyMetadata("") 
        );

        public static readonly DependencyProperty DisplaySizeProperty =
        DependencyProperty.Register(
            "DisplaySize",
            typeof(string),
            typeof(Torrent),
            new PropertyMetadata("")
        );

        public static readonly DependencyProperty DisplayDownloadSpeedProperty = 
        DependencyProperty.Register(
            "DisplayDownloadSpeed",
            typeof(string),
            typeof(Torrent),
            new PropertyMetadata("") 
        );

        public static readonly DependencyProperty DisplayUploadSpeedProperty = 
        DependencyProperty.Register(
            "DisplayUploadSpeed",
            typeof(string),
            typeof(Torrent),
            new PropertyMetadata("") 
        );

        public static readonly DependencyProperty DisplaySeedsProperty = 
        DependencyProperty.Register(
            "DisplaySeeds",
            typeof(string),
            typeof(Torrent),
            new PropertyMetadata("") 
        );

        public static readonly DependencyProperty DisplayPeersProperty = 
        DependencyProperty.Register(
            "DisplayPeers",
            typeof(string),
            typeof(Torrent),
            new PropertyMetadata("") 
        );

        public static readonly DependencyProperty DisplayETAProperty = 
        DependencyProperty.Register(
            "DisplayETA",
            typeof(string),
            typeof(Torrent),
            new PropertyMetadata("") 
        );

        public static readonly DependencyProperty DisplayRatioProperty = 
        DependencyProperty.Register(
            "DisplayRatio",
            typeof(decimal),
            typeof(Torrent),
            new PropertyMetadata(0.0M) 
        );

        public static readonly DependencyProperty DisplayRemainingProperty = 
        DependencyProperty.Register(
            "DisplayRemaining",
            typeof(string),
            typeof(Torrent),
            new PropertyMetadata("") 
        );

        public static readonly DependencyProperty DisplayAvailabilityProperty = 
        DependencyProperty.Register(
            "DisplayAvailability",
            typeof(decimal),
            typeof(Torrent),
            new PropertyMetadata(0.0M) 
        );

        /// <summary>
        /// The -1 default applies only until the constructor's first update replaces it with
        /// QueueOrder.
        /// </summary>
        public static readonly DependencyProperty DisplayQueueOrderProperty = 
        DependencyProperty.Register(
            "DisplayQueueOrder",
            typeof(int),
            typeof(Torrent),
            new PropertyMetadata(-1) 
        );

        public static readonly DependencyProperty DisplayLabelProperty = 
        DependencyProperty.Register(
            "DisplayLabel",
            typeof(string),
            typeof(Torrent),
            new PropertyMetadata(String.Empty) 
        );

        public Torrent This
        {
            get { return (Torrent)GetValue(ThisProperty); }
            set { SetValue(ThisProperty, value); }
        }

        public DisplayTorrentStatus DisplayStatus
        {
            get { return (DisplayTorrentStatus)GetValue(DisplayStatusProperty); }
            set { SetValue(DisplayStatusProperty, value); }
        }

        public double DisplayProgress
        {
            get { return (double)GetValue(DisplayProgressProperty); }
            set { SetValue(DisplayProgressProperty, value); }
        }

        public string DisplayDownloaded
        {
            get { return (string)GetValue(DisplayDownloadedProperty); }
            set { SetValue(DisplayDownloadedProperty, value); }
        }

        public string DisplayUploaded
        {
            get { return (string)GetValue(DisplayUploadedProperty); }
            set { SetValue(DisplayUploadedProperty, value); }
        }

        public string DisplaySize
        {
            get { return (string)GetValue(DisplaySizeProperty); }
            set { SetValue(DisplaySizeProperty, value); }
        }

        public string DisplayDownloadSpeed
        {
            get { return (string)GetValue(DisplayDownloadSpeedProperty); }
            set { SetValue(DisplayDownloadSpeedProperty, value); }
        }

        public string DisplayUploadSpeed
        {
            get { return (string)GetValue(DisplayUploadSpeedProperty); }
            set { SetValue(DisplayUploadSpeedProperty, value); }
        }

        public string DisplaySeeds
        {
            get { return (string)GetValue(DisplaySeedsProperty); }
            set { SetValue(DisplaySeedsProperty, value); }
        }

        public string DisplayPeers
        {
            get { return (string)GetValue(DisplayPeersProperty); }
            set { SetValue(DisplayPeersProperty, value); }
        }

        public string DisplayETA
        {
            get { return (string)GetValue(DisplayETAProperty); }
            set { SetValue(DisplayETAProperty, value); }
        }

        public decimal DisplayRatio
        {
            get { return (decimal)GetValue(DisplayRatioProperty); }
            set { SetValue(DisplayRatioProperty, value); }
        }

        public string DisplayRemaining
        {
            get { return (string)GetValue(DisplayRemainingProperty); }
            set { SetValue(DisplayRemainingProperty, value); }
        }

        public decimal DisplayAvailability
        {
            get { return (decimal)GetValue(DisplayAvailabilityProperty); }
            set { SetValue(DisplayAvailabilityProperty, value); }
        }

        public int DisplayQueueOrder
        {
            get { return (int)GetValue(DisplayQueueOrderProperty); }
            set { SetValue(DisplayQueueOrderProperty, value); }
        }

        public string DisplayLabel
        {
            get { return (string)GetValue(DisplayLabelProperty); }
            set { SetValue(DisplayLabelProperty, value); }
        }

        #endregion

        /// <summary>
        /// Assigning through the TorrentData property rather than the field makes the first update
        /// of the Display values happen during construction. The row must therefore already be
        /// non-null and complete here.
        /// </summary>
        public Torrent(JavaScriptArray TorrentData, TorrentSession TorrentSession)
        {
            _torrentSession = TorrentSession;
            this.TorrentData = TorrentData;
        }

        /// <summary>
        /// Converts the raw row into display values. Sizes and speeds are formatted by
        /// DisplayFunctions, and counts are shown as connected(total), so 3 connected seeds out of
        /// 40 gives 3(40).
        /// </summary>
        private void UpdateDependencyProperties()
        {
            // Update display values
            DisplayStatus = ParseStatus();
            // Turns thousandths into a percentage: a Progress of 1000 becomes 100.0.
            DisplayProgress = Progress / 10.0;
            DisplayDownloaded = DisplayFunctions.FormatSize(Downloaded);
            DisplayUploaded = DisplayFunctions.FormatSize(Uploaded);
            DisplaySize = DisplayFunctions.FormatSize(Size);
            DisplayDownloadSpeed = DisplayFunctions.FormatSize(DownloadSpeed) + "/s";
            DisplayUploadSpeed = DisplayFunctions.FormatSize(UploadSpeed) + "/s";
            DisplaySeeds = SeedsConnected.ToString() + "(" + SeedsInSwarm.ToString() + ")";
            DisplayPeers = PeersConnected.ToString() + "(" + PeersInSwarm.ToString() + ")";
            DisplayRemaining = DisplayFunctions.FormatSize(Remaining);
            // Decimal division keeps the fraction: a Ratio of 1500 gives 1.5, where integer
            // division would give 1.
            DisplayRatio = ((decimal)(Ratio) / 1000);
            DisplayQueueOrder = (int)QueueOrder;
            DisplayLabel = Label;
            // The -1 sentinel leaves the ETA blank. Otherwise the seconds become a TimeSpan before
            // formatting, so 3725 becomes 1 hour, 2 minutes and 5 seconds.
            if (ETA != -1)
            {
                DisplayETA = DisplayFunctions.FormatTimeSpan(TimeSpan.FromSeconds((double)ETA));
            }
            else
            {
                DisplayETA = string.Empty;
            }

            // Set This
            This = null; // Shoule be null first so that it fires a changed event and updates all binded properties
            This = this;
        }

        /// <summary>
        /// Maps the status bits plus completion to one DisplayTorrentStatus. The checks run in
        /// priority order: Paused wins over Started, Started over Checking, and Checking over
        /// Error.
        /// </summary>
        private DisplayTorrentStatus ParseStatus()
        {
            TorrentStatus tempStatus = Status;
            DisplayTorrentStatus displayStatus;

            // Completion comes from Progress rather than a status bit. It decides Seeding versus
            // Downloading and Finished versus Stopped.
            bool completed = (Progress >= 1000);
            // In the Started branch, Queued set yields the plain Seeding or Downloading and Queued
            // clear yields the Forced variants.
            bool queued = ((tempStatus & TorrentStatus.Queued) > 0);

            // For example, status 33 (Started and Paused) yields Paused because this test comes
            // first.
            if ((tempStatus & TorrentStatus.Paused) > 0) { displayStatus = DisplayTorrentStatus.Paused; }
            else if ((tempStatus & TorrentStatus.Started) > 0)
            {
                if (completed)
                {
                    // For example, status 201 with Progress 1000 has Started and Queued set, which
                    // gives Seeding.
                    if (queued) { displayStatus = DisplayTorrentStatus.Seeding; }
                    else { displayStatus = DisplayTorrentStatus.SeedingForced; }
                }
                else
                {
                    if (queued) { displayStatus = DisplayTorrentStatus.Downloading; }
                    else { displayStatus = DisplayTorrentStatus.DownloadingForced; }
                }
            }
            else if ((tempStatus & TorrentStatus.Checking) > 0) { displayStatus = DisplayTorrentStatus.Checking; }
            else if ((tempStatus & TorrentStatus.Error) > 0) { displayStatus = DisplayTorrentStatus.Error; }
            else
            {
                // Reached only when Paused, Started, Checking and Error are all clear. For
                // example, status 136 (Checked and Loaded) with Progress 1000 gives Finished, and
                // adding Queued (status 200) gives QueuedSeed.
                if (queued)
                {
                    if (completed) { displayStatus = DisplayTorrentStatus.QueuedSeed; }
                    else { displayStatus = DisplayTorrentStatus.QueuedDownload; }
                }
                else
                {
                    if (completed) { displayStatus = DisplayTorrentStatus.Finished; }
                    else { displayStatus = DisplayTorrentStatus.Stopped; }
                }
            }

            return displayStatus;
        }

        /// <summary>
        /// Filled only by LoadFiles. It starts empty and stays empty until a getfiles response has
        /// been handled.
        /// </summary>
        public TorrentFileList _files = new TorrentFileList();

        #region "Methods"
        /// <summary>
        /// Each command sends an action plus this torrent's hash to the session, and the reply is
        /// not read here. The display changes only when a new row is assigned to TorrentData.
        /// </summary>
        public void Start()
        {
            _torrentSession.CallUTorrent("action=start&hash=" + Hash);
        }

        public void ForceStart()
        {
            _torrentSession.CallUTorrent("action=forcestart&hash=" + Hash);
        }

        public void Stop()
        {
            _torrentSession.CallUTorrent("action=stop&hash=" + Hash);
        }

        public void Pause()
        {
            _torrentSession.CallUTorrent("action=pause&hash=" + Hash);
        }

        public void Remove(bool RemoveFiles)
        {
            string actionString = "action=remove";
            // With RemoveFiles true the action becomes removedata instead of remove.
            if(RemoveFiles)
            {
                actionString += "data";
            }

            _torrentSession.CallUTorrent(actionString + "&hash=" + Hash);
        }

        public void QueueUp()
        {
            _torrentSession.CallUTorrent("action=queueup&hash=" + Hash);
        }

        public void QueueDown()
        {
            _torrentSession.CallUTorrent("action=queuedown&hash=" + Hash);
        }

        public void LoadFiles()
        {
            // The list is cleared at once, before the request is sent, so it stays empty until the
            // callback runs.
            _files.Clear();

            _torrentSession.CallUTorrent("action=getfiles&hash=" + Hash, delegate(JavaScriptObject r)
            {
                // The response's files entry is an array whose element 1 holds the file rows. Each
                // row is wrapped in a TorrentFile that keeps a reference to this torrent.
                JavaScriptArray torrentFiles = (JavaScriptArray)((JavaScriptArray)r["files"])[1];
                for (int i = 0; i < torrentFiles.Count; i++)
                {
                    _files.Add(new TorrentFile((JavaScriptArray)torrentFiles[i], this));
                }
            });
        }

        public void SetLabel(string Label)
        {
            // A null label is sent as empty. EscapeDataString encodes characters such as spaces
            // and & so the label cannot break the query string.
            _torrentSession.CallUTorrent("action=setprops&s=label&hash=" + Hash + "&v=" + Uri.EscapeDataString(Label ?? string.Empty));
        }

        #endregion
    }
}
