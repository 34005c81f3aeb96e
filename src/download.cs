/*
 * Keeps a launcher's files in line with an update server. It fetches a list of relative paths and
 * MD5 hashes, then downloads and unpacks each file that is missing or changed, and it can replace
 * itself when the server reports a different launcher version. One shared instance holds bindable
 * state for the UI: status text, two progress bars, button enable flags, server status and the
 * animation frame, all announced through PropertyChanged. Each StartUpdate* method runs a
 * BackgroundWorker that first fills the shared _files map with StartDownloadFilesList and then
 * walks it with StartUpdateSystem. Both steps block on one WebClient and one ManualResetEvent.
 * Refresh starts long-running background threads for the server pings, the online count, the
 * animation and the self-update check, and the list download waits until that self-check has
 * finished.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;

namespace GameUpdater
{
    
    /// <summary>
    /// Reached only through Instance because the constructor is private. Every property setter
    /// below returns early when the value is unchanged, so PropertyChanged fires only on a real
    /// change.
    /// </summary>
    public sealed class Download : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached. The string must match
        /// the property name exactly, or bound UI will not refresh.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #region Properties

        /// <summary>
        /// True when the last TCP connect to the login server succeeded; pingLogin keeps it
        /// current.
        /// </summary>
        public bool Login
        {
            get{return _login;}
            set
            {
                if (value == _login) return;
                _login = value;
                NotifyPropertyChanged("Login");
            }
        }
        public bool Game
        {
            get{return _game;}
            set
            {
                if (value == _game) return;
                _game = value;
                NotifyPropertyChanged("Game");
            }
        }
        /// <summary>
        /// Player count as text; pingOnline shows "---" until its first successful read.
        /// </summary>
        public string Online
        {
            get{return _online;}
            set
            {
                if (value == _online) return;
                _online = value;
                NotifyPropertyChanged("Online");
            }
        }
        public string Label
        {
            get{return _label;}
            set 
            {
                if (value == _label) return;
                _label = value;
                NotifyPropertyChanged("Label");
            }
        }
        public string Percent1
        {
            get{return _percent1;}
            set
            {
                if (value == _percent1) return;
                _percent1 = value;
                NotifyPropertyChanged("Percent1");
            }
        }
        public string Percent2
        {
            get{return _percent2;}
            set
            {
                if (value == _percent2) return;
                _percent2 = value;
                NotifyPropertyChanged("Percent2");
            }
        }
        public int Value1
        {
            get{return _value1;}
            set
            {
                if (value == _value1) return;
                _value1 = value;
                // Integer division runs first. With the default Maximum1 of 100, 100/100*value
                // gives the value itself, so a WebClient progress of 42 shows as "42%".
                Percent1 = _maxValue1/100*_value1 + "%";
                NotifyPropertyChanged("Value1");
            }
        }
        public int Value2
        {
            get{return _value2;}
            set
            {
                if(value == _value2) return;
                _value2 = value;
                // Worked example: 3 files done out of 12 gives 3*100/12 = 25, shown as "25%".
                // StartUpdateSystem sets Maximum2 to the list size before Value2 starts counting.
                Percent2 = _value2*100/_maxValue2+"%";
                NotifyPropertyChanged("Value2");
            }
        }
        public int Maximum1
        {
            get {return _maxValue1;}
            set
            {
                if (value == _maxValue1) return;
                _maxValue1 = value;
                NotifyPropertyChanged("Maximum1");
            }

        }
        public int Maximum2
        {
            get {return _maxValue2;}
            set
            {
                if (value == _maxValue2) return;
                _maxValue2 = value;
                NotifyPropertyChanged("Maximum2");
            }

        }
        /// <summary>
        /// Enable flags for the Cancel, quick-check, full-check and Start controls. The update
        /// methods switch them as a group: Cancel is on only while files are being verified.
        /// </summary>
        public bool CancelActive
        {
            get {return _cancelActive;}
            set
            {
                if (value == _cancelActive) return;
                _cancelActive = value;
                NotifyPropertyChanged("CancelActive");
            }
        }
        public bool SimpleCheckActive
        {
            get {return _simpleCheckActive;}
            set
            {
                if (value == _simpleCheckActive) return;
                _simpleCheckActive = value;
                NotifyPropertyChanged("SimpleCheckActive");
            }
        }
        public bool FullCheckActive
        {
            get {return _fullCheckActive;}
            set
            {
                if (value == _fullCheckActive) return;
                _fullCheckActive = value;
                NotifyPropertyChanged("FullCheckActive");
            }
        }
        public bool StartActive
        {
            get {return _startActive;}
            set
            {
                if (value == _startActive) return;
                _startActive = value;
                NotifyPropertyChanged("StartActive");
            }
        }
        public string Animation
        {
            get {return _animation;}
            set 
            {
                if (value == _animation) return;
                _animation = value;
                NotifyPropertyChanged("Animation");
            }

        }
        #endregion

        /// <summary>
        /// Turns each asynchronous WebClient download into a blocking call. Callers Reset it, start
        /// the download, and WaitOne until FileCompleted, or a failed start, Sets it. Because this
        /// event and _download_error are shared, only one download can be waited on at a time.
        /// </summary>
        private readonly ManualResetEvent _downloadDone = new ManualResetEvent(false);

        /// <summary>
        /// Double-checked locking: the volatile _instance is tested once without the lock and again
        /// inside it. Two threads racing on first access therefore still create only one Download.
        /// </summary>
        public static Download Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (SyncRoot)
                        if (_instance == null)
                            _instance = new Download();
                }
                return _instance;
            }
        }
        
        /// <summary>
        /// Set from outside to stop work. It is checked before and after each download, in
        /// ProgressChanged and once per file in StartUpdateSystem, and it is reset to false by
        /// setCancel and by the self-check.
        /// </summary>
        public Boolean Cancel = false;

        /// <summary>
        /// Clearing this during the AutoStartGame countdown makes the countdown return without
        /// starting the game.
        /// </summary>
        public Boolean Autostart = true;

        private bool _game = false;
        private bool _login = false;
        private string _label = "", _online="", _percent1 = "0%", _percent2 = "0%";
        private string _animation = "";
        private int _value1 = 0, _value2 = 0, _maxValue1 = 100,_maxValue2 = 100;
        private bool _cancelActive = false, _simpleCheckActive = false, _fullCheckActive = false, _startActive = false;
        /// <summary>
        /// Maps a list path, which starts with a backslash, to its expected MD5 text. That text is
        /// compared ordinally with the lowercase hex from GetMd5HashFromFile. Each
        /// StartDownloadFilesList call replaces the whole map.
        /// </summary>
        private static Dictionary<string,string> _files = new Dictionary<String, String>();

        private bool _animStarted = false;
        /// <summary>
        /// One-shot flags so Refresh starts each monitoring thread at most once per instance.
        /// </summary>
        private bool _loginStarted = false, _gameStarted = false, _onlineStarted = false;
        private BackgroundWorker _worker = new BackgroundWorker();
        private string statusS = "";

        private readonly WebClient _myWebClient = new WebClient();

        /// <summary>
        /// True while the self-update thread runs. StartDownloadFilesList spins on it, so the file
        /// list is not fetched until the self-check has finished.
        /// </summary>
        private bool _selfCheck = false;
        /// <summary>
        /// Set by FileCompleted when a download ended with an error, and cleared before each
        /// attempt. downloadFile and CheckSelf read it after the wait returns.
        /// </summary>
        private bool _download_error = false;
        /// <summary>
        /// Base URL chosen by StartDownloadFilesList. StartUpdateSystem appends each file's path
        /// plus ".zip" to it.
        /// </summary>
        private string _download_url = "";
        /// <summary>
        /// Kept together with statusS so reloadStatus can rebuild Label from the last message id
        /// and argument.
        /// </summary>
        private int lastMsg = -1;

        private static readonly object SyncRoot = new Object();

        /// <summary>
        /// This is a relative path, so the log is appended in the process's current directory,
        /// which need not be the application base directory used elsewhere.
        /// </summary>
        private String writePath = ".\\DownloadLog.txt";
        private static volatile Download _instance;

        /// <summary>
        /// Starts with Cancel disabled and the check and Start controls enabled.
        /// </summary>
        private Download()
        {
            CancelActive = false;
            SimpleCheckActive = true;
            FullCheckActive = true;

            StartActive = true;
        }

        
        /// <summary>
        /// Each StartUpdate* method builds a fresh BackgroundWorker, so handlers from an earlier
        /// run are not carried over. The methods differ only in the DoWork handler they attach.
        /// </summary>
        public void StartUpdateSystemFull()
        {
            _worker = new BackgroundWorker { WorkerReportsProgress = true };
            _worker.DoWork += _worker_DoWorkFull;
            _worker.RunWorkerCompleted += _worker_RunWorkerCompleted;
            _worker.ProgressChanged += _worker_ProgressChanged;

            _worker.RunWorkerAsync();
        }
        
        public void StartUpdateSystem()
        {
            _worker = new BackgroundWorker {WorkerReportsProgress = true};
            _worker.DoWork += _worker_DoWork;
            _worker.RunWorkerCompleted += _worker_RunWorkerCompleted;
            _worker.ProgressChanged += _worker_ProgressChanged;

            _worker.RunWorkerAsync();
        }

        public void StartUpdateOther()
        {
            _worker = new BackgroundWorker {WorkerReportsProgress = true};
            _worker.DoWork += _worker_DoWorkOther;
            _worker.RunWorkerCompleted += _worker_RunWorkerCompleted;
            _worker.ProgressChanged += _worker_ProgressChanged;

            _worker.RunWorkerAsync();
        }
        
        public void StartUpdateSkill()
        {
            _worker = new BackgroundWorker {WorkerReportsProgress = true};
            _worker.DoWork += _worker_DoWorkSkill;
            _worker.RunWorkerCompleted += _worker_RunWorkerCompleted;
            _worker.ProgressChanged += _worker_ProgressChanged;

            _worker.RunWorkerAsync();
        }
        public void StartUpdateNoSleep()
        {
            _worker = new BackgroundWorker {WorkerReportsProgress = true};
            _worker.DoWork += _worker_DoWorkNoSleep;
            _worker.RunWorkerCompleted += _worker_RunWorkerCompleted;
            _worker.ProgressChanged += _worker_ProgressChanged;

            _worker.RunWorkerAsync();
        }


        private void _worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// Sets Value2 to the current list size. Once StartUpdateSystem has set Maximum2 to that
        /// size, the second bar reads full even after a cancel or failure.
        /// </summary>
        private void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Value2 = _files.Count;
        }

        /// <summary>
        /// Quick check: fetches and verifies the fast-update list, then runs the auto-start
        /// countdown. Any step that returns false ends the worker.
        /// </summary>
        private void _worker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (!StartDownloadFilesList(false)) return;
            
            if (!StartUpdateSystem(true)) return;
            AutoStartGame();
        }
        
        /// <summary>
        /// Runs in two passes. The full list is verified first with onlySystem false, so failing
        /// files fall back to the reserve full URL. Then the fast list replaces _files and is
        /// verified again, and only then does auto-start run.
        /// </summary>
        private void _worker_DoWorkFull(object sender, DoWorkEventArgs e)
        {
            if (!StartDownloadFilesList(true)) return;
            
            if (!StartUpdateSystem(false)) return;

            if (!StartDownloadFilesList(false)) return;
            
            if (!StartUpdateSystem(true)) return;

            AutoStartGame();
        }

        /// <summary>
        /// Same flow using the secondary ("other") list and, on download failure, its reserve URL.
        /// </summary>
        private void _worker_DoWorkOther(object sender, DoWorkEventArgs e)
        {
            if (!StartDownloadFilesList(false, true)) return;
           
            if (!StartUpdateSystem(true, true)) return;

            AutoStartGame();
        }
        
        /// <summary>
        /// Same flow using the skill patch list and its reserve URL.
        /// </summary>
        private void _worker_DoWorkSkill(object sender, DoWorkEventArgs e)
        {
            if (!StartDownloadFilesList(false, false, true)) return;
           
            if (!StartUpdateSystem(true, false, true)) return;
            AutoStartGame();
        }
        /// <summary>
        /// Same flow using the no_sleep patch list and its reserve URL.
        /// </summary>
        private void _worker_DoWorkNoSleep(object sender, DoWorkEventArgs e)
        {
            if (!StartDownloadFilesList(false, false, false, true)) return;
           
            if (!StartUpdateSystem(true, false, false, true)) return;
            AutoStartGame();
        }

        /// <summary>
        /// statusS becomes null, and String.Replace with a null replacement removes the match, so
        /// any %S in the message text disappears.
        /// </summary>
        public void statusLabel(int msg)
        {
            lastMsg = msg;
            statusS = null;
            reloadStatus();
        }

        public void statusLabel(int msg, string s)
        {
            lastMsg = msg;
            statusS = s;
            reloadStatus();
        }

        /// <summary>
        /// Label becomes the UILanguage text for lastMsg with every %S replaced by statusS. For
        /// example, the countdown passes "5" as statusS to show the seconds left.
        /// </summary>
        public void reloadStatus()
        {
            Label = UILanguage.GetVariable(lastMsg).Replace("%S",statusS);
        }


        /// <summary>
        /// Does nothing unless Globals.autoStart is set. It counts down one second per step and
        /// shows message 2 with the seconds left; a delay of 3 shows "3", "2", "1". It then shows
        /// message 3, starts the game through MainWindow.StartGame and kills this process, so
        /// nothing after this call runs on that path.
        /// </summary>
        public void AutoStartGame()
        {
            if (!Globals.autoStart) return;
            for (int i = 0; i < Globals.autoStartDelay; i++)
            {
                if (!Autostart) return;
                statusLabel(2, (Globals.autoStartDelay - i).ToString());
                Thread.Sleep(1000);
            }
            statusLabel(3);
            MainWindow.StartGame();
            Process.GetCurrentProcess().Kill();
        }
        
        /// <summary>
        /// Runs on a background thread and polls the login server by TCP connect every
        /// autorefresInterval seconds. The loop ends only when useAutorefresh becomes false, and if
        /// the flag is false at the start, Login is never set.
        /// </summary>
        public void pingLogin()
        {
            while (Globals.useAutorefresh)
            {
                Login = ping(Globals.loginServerAddr);

                Thread.Sleep(Globals.autorefresInterval*1000);
            }
        }
        /// <summary>
        /// Same polling loop for the game server, feeding Game.
        /// </summary>
        public void pingGame()
        {
            while (Globals.useAutorefresh)
            {
                Game = ping(Globals.gameServerAddr);

                Thread.Sleep(Globals.autorefresInterval*1000);
            }
        }

        /// <summary>
        /// Each round makes up to 10 attempts to fetch the online-count URL and parse it as an
        /// integer. A null response, non-numeric text or a network error counts as a failed
        /// attempt. If all 10 fail, Online keeps its previous value.
        /// </summary>
        public void pingOnline()
        {
                Online= "---";
                while (Globals.useAutorefresh)
                {
                    int players = -1;
                    int tries = 0;
                    while (players < 0 && tries < 10)
                    {
                        tries++;
                        try
                        {

                            // GetWebString returns null on any failure, and int.Parse(null)
                            // throws, so that case also lands in the catch.
                            var result = GetWebString(Globals.txtOnlineURL);
                            players = int.Parse(result);

                        }
                        catch
                        {
                            players = -1;
                        }
                    }
                    if (players >= 0 && players < int.MaxValue)
                    {
                        Online = players.ToString();


                    }
                    Thread.Sleep(Globals.autorefresInterval * 1000);
                }
        }

        /// <summary>
        /// Cycles Animation through images/anim/1.png up to images/anim/{animCount}.png, waiting
        /// animDelay milliseconds between frames, for as long as the process lives.
        /// </summary>
        public void animThread()
        {
            while (true)
            {
                for (int i = 1; i < Globals.animCount + 1; i++)
                {
                    Animation = "images/anim/" + i + ".png";
                    Thread.Sleep(Globals.animDelay);
                }
            }
        }

        /// <summary>
        /// Can be called repeatedly: each feature thread starts only while its flag is false, and
        /// all of them are background threads, so they end with the process. _selfCheck is set
        /// before its thread starts, so StartDownloadFilesList, which calls Refresh, sees it at
        /// once and waits. Unlike the other flags, selfThread clears _selfCheck when it finishes,
        /// so a later Refresh with selfUpdate set starts a new self-check.
        /// </summary>
        public void Refresh()
        {
            if (Globals.useLoginStatus && !_loginStarted)
            {
                _loginStarted = true;
                new Thread(pingLogin) { IsBackground = true }.Start();
            }
            if (Globals.useGameStatus && !_gameStarted)
            {
                _gameStarted = true;
                new Thread(pingGame) { IsBackground = true }.Start();
            }
            if (Globals.useOnline && !_onlineStarted)
            {
                _onlineStarted = true;
                new Thread(pingOnline) { IsBackground = true }.Start();
            }

            if (Globals.useAnimation && !_animStarted)
            {
                _animStarted = true;
                new Thread(animThread) { IsBackground = true }.Start();
            }
            if (Globals.selfUpdate && !_selfCheck)
            {
                _selfCheck = true;
                new Thread(selfThread) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Disables every control while CheckSelf runs. A false result exits the process with code
        /// 0. Otherwise the controls are re-enabled and _selfCheck is cleared, which releases the
        /// wait loop in StartDownloadFilesList.
        /// </summary>
        public void selfThread()
        {
            Cancel = false;
            CancelActive= false;
            SimpleCheckActive= false;
            FullCheckActive= false;
            StartActive= false;
            if (!CheckSelf()) Environment.Exit(0);
           
            Cancel = false;
            CancelActive = false;
            SimpleCheckActive = true;
            FullCheckActive = true;
            StartActive = true;
            _selfCheck = false;
        }

        /// <summary>
        /// Returns true only when the server version text equals Globals.currentVersion, after
        /// removing a "new.&lt;exe&gt;" left by a previous update. Otherwise it returns false,
        /// either after showing message 5 or after launching the downloaded launcher and killing
        /// this process. The version is read from the primary URL and then the reserve URL. The
        /// updater URL is probed by HEAD on the primary and then the reserve.
        /// </summary>
        public bool CheckSelf()
        {
            bool isUpdaterURL = true;
            string appExeName = Path.GetFileName(Assembly.GetExecutingAssembly().CodeBase);
            string exeName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "new." + appExeName);
            string serverVersion = GetWebString(Globals.txtVersionURL);
            if (serverVersion==null && Globals.useReservUpdate)
            {
                serverVersion = GetWebString(Globals.reserv_txtVersionURL);
            }

            if (serverVersion == null)
            {
                statusLabel(5, exeName);

                Cancel = false;
                CancelActive = false;
                SimpleCheckActive = false;
                FullCheckActive = false;
                StartActive = false;
                return false;
            }

            // Any difference triggers the update, not only a newer version. The comparison is
            // exact and case-sensitive, so a trailing newline in the response also counts as
            // different.
            if (Globals.currentVersion != serverVersion)
            {

                statusLabel(4);

                try
                {
                    // File.Delete does not throw for a missing file, so this catch only reacts to
                    // a file that exists but cannot be removed, for example while it is still
                    // running. The relative path resolves against the current directory.
                    File.Delete("new." + appExeName);
                }
                catch
                {
                    statusLabel(5, exeName);

                    Cancel = false;
                    CancelActive = false;
                    SimpleCheckActive = false;
                    FullCheckActive = false;
                    StartActive = false;
                    return false;
                }
                var _updaterUrl = Globals.updaterURL;
                // Each probe is a HEAD request with a 5 second timeout. The reserve URL is tried
                // only when useReservUpdate is set.
                isUpdaterURL = IsUrlExist(_updaterUrl);
                if (!isUpdaterURL && Globals.useReservUpdate)
                {
                    _updaterUrl = Globals.reserv_updaterURL;
                    if (IsUrlExist(_updaterUrl)) isUpdaterURL = true;
                }
                if (isUpdaterURL)
                {
                    _download_error = false;
                    _downloadDone.Reset();
                    // The download starts inside a task, so an exception while starting it, such
                    // as a malformed URL, can clear isUpdaterURL and set the event; without that
                    // Set, WaitOne would block forever. Removing each handler before adding it
                    // leaves exactly one subscription on the shared WebClient.
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            _myWebClient.DownloadProgressChanged -= ProgressChanged;
                            _myWebClient.DownloadFileCompleted -= FileCompleted;
                            _myWebClient.DownloadProgressChanged += ProgressChanged;
                            _myWebClient.DownloadFileCompleted += FileCompleted;
                            // With selfArchive the file is saved as "<exe>.zip" and unpacked
                            // below; otherwise it is saved directly as "new.<exe>". Both paths are
                            // relative to the current directory.
                            _myWebClient.DownloadFileAsync(new Uri(_updaterUrl),
                                Globals.selfArchive ? appExeName + ".zip" : "new." + appExeName);
                        }
                        catch (Exception)
                        {
                            isUpdaterURL = false;
                            _downloadDone.Set();
                        }
                    });
                    _downloadDone.WaitOne();
                }
                if (!isUpdaterURL || _download_error)
                {
                    statusLabel(5, exeName);

                    Cancel = false;
                    CancelActive = false;
                    SimpleCheckActive = false;
                    FullCheckActive = false;
                    StartActive = false;
                    return false;
                }
                else
                {
                    if (Globals.selfArchive)
                    {
                        // Unpacks into the base directory using selfPassword. The archive is
                        // expected to contain the "new.<exe>" file that the next step starts.
                        unzipFile(appExeName + ".zip",
                            AppDomain.CurrentDomain.BaseDirectory,Globals.selfPassword);
                    }
                    // The runas verb requires UseShellExecute. Whether the new copy starts or
                    // elevation is refused, this process is killed right afterwards.
                    var startInfo = new ProcessStartInfo {Verb = "runas", FileName = exeName, UseShellExecute = true, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory};
                    try
                    {
                        Process.Start(startInfo);
                    }
                    catch (Win32Exception ex) when (ex.NativeErrorCode == 1223) // the elevation prompt was declined
                    {
                    }
                    Process.GetCurrentProcess().Kill();
                    return false;
                }
            }
            else
            {
                // Versions match, so a "new.<exe>" left from a previous self-update is removed
                // before the update continues.
                if (File.Exists(exeName))
                {
                    File.Delete(exeName);
                }
                return true;
            }
        }

        /// <summary>
        /// Any exception returns false, including a timeout, a DNS failure, or an HTTP error
        /// status, which GetResponse throws as WebException. The response is closed at once because
        /// only reachability matters.
        /// </summary>
        public bool IsUrlExist(string url, int timeOutMs = 5000)
        {
            var request = WebRequest.Create(url);
            request.Method = "HEAD";
            request.Timeout = timeOutMs;
            try
            {
                var response = request.GetResponse();
                response.Close();
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fetches &lt;base&gt;files.xml into update.xml, parses it into _files and deletes the
        /// file. It returns true only when the list was parsed. On failure or cancel it shows a
        /// status, logs the error (except for cancel), deletes the file and resets the controls.
        /// When several flags are true, the URL is chosen in this order: full, then other, then
        /// skill, then no_sleep, else fast.
        /// </summary>
        public bool StartDownloadFilesList(bool full, bool other = false,bool skill = false, bool no_sleep = false)
        {
            // Removing before adding keeps one subscription of each handler no matter how many
            // times this runs. downloadFile depends on FileCompleted being attached, or its wait
            // never ends.
            _myWebClient.DownloadProgressChanged -= ProgressChanged;
            _myWebClient.DownloadFileCompleted -= FileCompleted;
            _myWebClient.DownloadProgressChanged += ProgressChanged;
            _myWebClient.DownloadFileCompleted += FileCompleted;

            string listFile = "update.xml";
            
            string appExeName = Path.GetFileName(Assembly.GetExecutingAssembly().CodeBase);
            string exeName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "new." + appExeName);

            XmlTextReader reader = new XmlTextReader(listFile);
            // A null resolver stops the reader from fetching external DTDs or entities referenced
            // by the downloaded list.
            reader.XmlResolver = null;

            // Refresh may start a new self-check, and this loop polls every 200 ms until it ends.
            // If that check replaces the launcher, the process is killed before the list is
            // fetched.
            Refresh();
            while (_selfCheck)
            {
                Thread.Sleep(200);
            }

                if (full) //Загрузка полного списка
                _download_url = Globals.fullUpdateURL;
            else if (other) //Загрузка secondary
                _download_url = Globals.otherUpdateURL;
            else if(skill) 
                _download_url = Globals.SkillpatchUpdateURL;
            else if(no_sleep) 
                _download_url = Globals.NoSleepPatchUpdateURL;
            else //загрузка полноценного патча
                _download_url = Globals.fastUpdateURL;

            try
            {

                // downloadFile already retries up to 10 times. After that, a cancel reports
                // message 1; otherwise the matching reserve URL is tried when enabled, and if
                // reserves are off, error code 2 is logged.
                if (!downloadFile(_download_url + "files.xml", listFile))
                {
                    if (Cancel)
                    {
                        statusLabel(1);
                        File.Delete(AppDomain.CurrentDomain.BaseDirectory + listFile);
                        return setCancel();
                    }
                    if (Globals.useReservUpdate)
                    {
                        if (full)
                            _download_url = Globals.reserv_fullUpdateURL;
                        else if (other) //Загрузка secondary
                            _download_url = Globals.reserv_otherUpdateURL;
                        else if (skill)
                            _download_url = Globals.reserv_SkillpatchUpdateURL;
                        else if (no_sleep)
                            _download_url = Globals.reserv_NoSleepPatchUpdateURL;
                        else //загрузка полноценного патча
                            _download_url = Globals.reserv_fastUpdateURL;
                        if (!downloadFile(_download_url + "files.xml", listFile))
                        {
                            if (Cancel)
                            {
                                statusLabel(1);
                                File.Delete(AppDomain.CurrentDomain.BaseDirectory + listFile);
                                return setCancel();
                            }
                            else
                            {
                                statusLabel(6, " 1:  " + exeName);

                                using (StreamWriter sw = new StreamWriter(writePath, true, System.Text.Encoding.Default))
                                {
                                    sw.WriteLine("Error code 1 => " + DateTime.Now + " => Can't use reserv update url => " +
                                                 exeName);
                                }

                                File.Delete(AppDomain.CurrentDomain.BaseDirectory + listFile);
                                return setCancel();
                            }
                        }
                    }
                    else
                    {
                        statusLabel(6, " 2:  " + exeName);

                        using (StreamWriter sw = new StreamWriter(writePath, true, System.Text.Encoding.Default))
                        {
                            sw.WriteLine("Error code 2 => " + DateTime.Now + " => can't download => " +
                                         exeName);
                        }

                        File.Delete(AppDomain.CurrentDomain.BaseDirectory + listFile);
                        return setCancel();
                    }
                }
                // Each <set> element adds its first attribute value as the key and its second as
                // the hash, whatever the attributes are named; for example <set a="\system\a.dat"
                // b="hash"/> adds "\system\a.dat". A set with fewer than two attributes, or a
                // repeated path (Dictionary.Add throws on duplicates), throws and ends in the
                // catch as error code 3.
                _files = new Dictionary<string, string>();
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (reader.Name.Equals("set"))
                            {
                                List<string> attributes = new List<string>();
                                while (reader.MoveToNextAttribute())
                                {
                                    attributes.Add(reader.Value);
                                }
                                _files.Add(attributes[0], attributes[1]);
                            }
                            break;
                        case XmlNodeType.Text:
                            break;
                    }
                }
                reader.Close();
                
                File.Delete(AppDomain.CurrentDomain.BaseDirectory + listFile);
                return true;
            }
            catch (Exception)
            {
                // After any parsing or file error the reader is closed, the list file removed and
                // error code 3 logged. Unlike setCancel, this path leaves Start disabled.
                reader.Close();

                File.Delete(AppDomain.CurrentDomain.BaseDirectory + listFile);

                statusLabel(6, " 3:  " + exeName);

                using (StreamWriter sw = new StreamWriter(writePath, true, System.Text.Encoding.Default))
                {
                    sw.WriteLine("Error code 3 => " + DateTime.Now + " => Exception => " +
                                 exeName);
                }

                Cancel = false;
                CancelActive = false;
                SimpleCheckActive = true;
                FullCheckActive = true;
                StartActive = false;

                return false;
            }
        }
        

        /// <summary>
        /// Only cancels the WebClient transfer in progress; it does not set Cancel.
        /// </summary>
        public void stopDownload()
        {
            _myWebClient.CancelAsync();
        }
        
        /// <summary>
        /// Always returns false so callers can write "return setCancel();". It re-enables both
        /// check controls and enables Start only when the update is not forced at startup.
        /// </summary>
        private bool setCancel()
        {
            Cancel = false;
            CancelActive = false;
            SimpleCheckActive = true;
            FullCheckActive = true;
            StartActive = !(Globals.useAutoUpdateOnStart);

            return false;
        }

        /// <summary>
        /// Tries up to 3000 times, sleeping 1 ms between tries, to open the file with File.Open.
        /// That call shares nothing, so it succeeds only once no other handle holds the file. It
        /// returns true on the first success and closes that handle before returning.
        /// </summary>
        public bool WaitFile(string FileName)
        {
            int i = 0;
            bool error = true;

            FileStream stream = null;

            while (error && i < 3000)
            {
                i++;
                try
                {
                    stream = File.Open(FileName, FileMode.Open);
                    if (stream != null) error = false;
                }
                catch (Exception)
                {
                    error = true;
                }
                Thread.Sleep(1);
            }
            if (stream != null) stream.Close();
            return !error;
        }

        /// <summary>
        /// Deletes every path in Globals.eraseList, then walks _files. For each entry it computes
        /// the local path, keeps soft-checked files that exist, and otherwise compares MD5. Each
        /// missing or mismatched file is fetched as "&lt;path&gt;.zip", waited for and unpacked. It
        /// returns true after the whole list passes; a cancel or a download or unzip failure
        /// returns false via setCancel. onlySystem false selects the reserve full URL, and the
        /// other flags pick reserve lists as in StartDownloadFilesList.
        /// </summary>
        public bool StartUpdateSystem(bool onlySystem, bool other = false,bool skill = false, bool no_sleep = false)
        {
            Value1 = 0;
            Value2 = 0;

            Maximum1 = 100;
            Maximum2 = _files.Count;

            CancelActive = true;
            SimpleCheckActive = false;
            FullCheckActive = false;
            StartActive = false;

            //system files eraser
            for (int i = 0; i < Globals.eraseList.Length; i++)
            {
                // File.Delete raises no error for missing files. These paths resolve against the
                // current directory.
                File.Delete(Globals.eraseList[i]);
            }

            foreach (var item in _files)
			{
                if (Cancel)
                {
                    statusLabel(1);
                    return setCancel();
                }
                Value2 += 1;
                // Worked example: key "\system\a.dat" gives value "/system/a.dat". LastIndexOf
                // finds the backslash at 7, so Substring(1, 7) yields loc "<base>system\", path
                // "<base>system\a.dat" and zip "<base>system\a.dat.zip". A key with only its
                // leading backslash, such as "\a.dat", gives loc equal to the base directory.
                string value = item.Key.Replace("\\", "/");
                String loc = AppDomain.CurrentDomain.BaseDirectory +
                             item.Key.Substring(1, item.Key.LastIndexOf("\\", StringComparison.Ordinal));
                String path = loc + value.Substring(value.LastIndexOf("/", StringComparison.Ordinal) + 1);
                String zip = path + ".zip";

                try
                {
                    // CreateDirectory succeeds when the folder already exists. Any other failure
                    // is ignored here and left to the download and unzip steps.
                    Directory.CreateDirectory(loc);
                }
                catch (Exception)
                {
                    // ignored
                }

                // Message 7 shows the file being checked; every check is also appended to the log.
                statusLabel(7, value);
                using (StreamWriter sw = new StreamWriter(writePath, true, System.Text.Encoding.Default))
                {
                        sw.WriteLine(DateTime.Now + " Check file: " + value);
                }

                bool keep = false;

                // The lowercased path is matched against each softCheck entry, so entries only
                // match if written in lowercase. The first matching entry decides: an existing
                // file is kept without a hash check, and a missing one goes on to the normal
                // check.
                for (int i = 0; i < Globals.softCheck.Length; i++)
                {
                    if (path.ToLower().Contains(Globals.softCheck[i]))
                    {
                        if (File.Exists(path))
                        {
                            keep = true;
                            break;
                        }
                        break;
                    }
                }
                if (!keep)
                {
                    // A missing file is downloaded without hashing. An existing file is hashed in
                    // full and compared ordinally with the list value.
                    if (!File.Exists(path) || GetMd5HashFromFile(path) != item.Value)
                    {
                        statusLabel(8, value);

                        using (StreamWriter sw = new StreamWriter(writePath, true, System.Text.Encoding.Default))
                        {
                            sw.WriteLine(DateTime.Now + " Download file: " + value);
                        }

                        // Derives the unzip folder relative to the base directory:
                        // "<base>system\a.dat.zip" gives "system", and a file at the root gives
                        // ".". unzipFile then resolves it against the current directory.
                        var _savePath = zip.Replace(AppDomain.CurrentDomain.BaseDirectory, "");
                        int _slash = _savePath.LastIndexOf("\\", StringComparison.Ordinal);
                        _savePath = _slash < 0 ? "." : _savePath.Substring(0, _slash);
                        // The primary URL has already had up to 10 attempts inside downloadFile.
                        // The reserve URL is tried only when useReservUpdate is set.
                        if (!downloadFile(_download_url + value + ".zip", zip))
                        {
                            if (Cancel)
                            {
                                statusLabel(1);
                                return setCancel();
                            }
                            if (Globals.useReservUpdate)
                            {
                                var reservUrl = "";
                                if (!onlySystem)
                                    reservUrl = Globals.reserv_fullUpdateURL;
                                else if (other) //Загрузка secondary
                                    reservUrl = Globals.reserv_otherUpdateURL;
                                else if (skill)
                                    reservUrl = Globals.reserv_SkillpatchUpdateURL;
                                else if (no_sleep)
                                    reservUrl = Globals.reserv_NoSleepPatchUpdateURL;
                                else //загрузка полноценного патча
                                    reservUrl = Globals.reserv_fastUpdateURL;
                                if (!downloadFile(reservUrl + value + ".zip", zip))
                                {
                                    if (Cancel)
                                    {
                                        statusLabel(1);
                                        return setCancel();
                                    }
                                    statusLabel(6, " 4:  " + value);

                                    using (StreamWriter sw = new StreamWriter(writePath, true, System.Text.Encoding.Default))
                                    {
                                        sw.WriteLine("Error code 4 => " + DateTime.Now + " => Can't use reserv update url => " +
                                                     value);
                                    }

                                    return setCancel();
                                }
                            }
                        }

                        // A cancel that arrives during a successful download still stops the run
                        // before unpacking.
                        if (Cancel)
                        {
                            statusLabel(1);
                            return setCancel();
                        }

                        // Waits until the downloaded zip can be opened, so the unpack does not
                        // collide with a handle still held on it; failure is error code 5.
                        if (!WaitFile(zip))
                        {
                          statusLabel(6, " 5:  " + value);

                            using (StreamWriter sw = new StreamWriter(writePath, true, System.Text.Encoding.Default))
                            {
                                sw.WriteLine("Error code 5 => " + DateTime.Now + " => downloading stream error => " +
                                             value);
                            }
                            return setCancel();
                        }

                        // unzipFile deletes the zip only on success. A failure leaves the zip in
                        // place and ends the run with error code 6.
                        if (!unzipFile(zip, _savePath))
                        {
                            statusLabel(6, " 6:  " + value);

                            using (StreamWriter sw = new StreamWriter(writePath, true, System.Text.Encoding.Default))
                            {
                                sw.WriteLine("Error code 6 => " + DateTime.Now + " => Can't unzip => " +
                                             value);
                            }
                            return setCancel();
                        }
                    }
                }
            }
            
            // A cancel after the last file still counts as a cancel. Otherwise the controls are
            // re-enabled and message 9 is shown.
            if (Cancel)
            {
                statusLabel(1);
                return setCancel();
            }
            CancelActive = false;
            SimpleCheckActive = true;
            FullCheckActive = true;
            StartActive = true;
            statusLabel(9);
            return true;
        }

        /// <summary>
        /// Starts the download on the shared WebClient and blocks until FileCompleted sets the
        /// event. It repeats up to 10 attempts while the completion reports an error and returns
        /// true only if the last attempt had none. It returns false at once if Cancel is set before
        /// or after an attempt.
        /// </summary>
        private bool downloadFile(string URL, string savePath)
        {
            int i = 0;
            do
            {
                _download_error = false;

                if(Cancel) return false;

                i++;
                _downloadDone.Reset();
                _myWebClient.DownloadFileAsync(new Uri(URL), savePath);
                _downloadDone.WaitOne();

                if(Cancel) return false;
                
            } while (_download_error && i < 10);

            return !_download_error;
        }

        /// <summary>
        /// Extracts every file entry into savePath, using a password only when pass is non-empty.
        /// Directory entries are skipped, and folders are created from each file's path. Entries
        /// whose full path falls outside savePath, such as "..\x.dat", are skipped. On success it
        /// deletes the zip and returns true; any exception closes the open streams and returns
        /// false, leaving the zip.
        /// </summary>
        private bool unzipFile(string zipPath, string savePath, string pass = null)
        {
            FileStream fsw = null, fs = null;
            
            try
            {
                fsw = File.Open(zipPath, FileMode.Open);
                if (fsw == null)
                return false;
                
                ZipInputStream s = new ZipInputStream(fsw);
                if (pass != null && pass != "")
                {
                    s.Password = pass;
                }
                ZipEntry theEntry;
                // GetFullPath with a trailing backslash turns "system" into "<current
                // dir>\system\". The prefix test below compares each entry's full path against it,
                // ignoring case.
                string baseDir = Path.GetFullPath(savePath + @"\");
                if (!baseDir.EndsWith(@"\", StringComparison.Ordinal)) baseDir += @"\";
                while ((theEntry = s.GetNextEntry()) != null)
                {
                    if (!theEntry.IsFile) continue;
                    string entryPath = Path.GetFullPath(string.Format(savePath + @"\{0}", theEntry.Name));
                    if (!entryPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase)) continue;
                    FileInfo fi = new FileInfo(entryPath);
                    if (fi.Directory != null && !fi.Directory.Exists) fi.Directory.Create();
                    fs = fi.Create();

                    var data = new byte[s.Length];

                        s.Read(data, 0, data.Length);
                    fs.Write(data, 0, data.Length);

                    fs.Close();
                }
                s.Close();
                File.Delete(zipPath);

            }
            catch (Exception)
            {
                if (fsw != null) fsw.Close();
                if (fs != null) fs.Close();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs when a WebClient download ends. Any error sets _download_error so the waiting
        /// caller retries or fails. It then releases the waiter and fills the first bar.
        /// </summary>
        private void FileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                _download_error = true;
            }
            _downloadDone.Set();
            Value1 = 100;
        }

        /// <summary>
        /// Mirrors WebClient progress into Value1 and turns a pending Cancel into CancelAsync on
        /// the current transfer.
        /// </summary>
        private void ProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            Value1 = e.ProgressPercentage;
            if (Cancel)
            {
                _myWebClient.CancelAsync();
            }
        }

        /// <summary>
        /// Returns the MD5 as 32 lowercase hex characters, "x2" for each of the 16 bytes.
        /// FileShare.ReadWrite lets it hash files that other processes hold open.
        /// </summary>
        private static string GetMd5HashFromFile(string fileName)
        {

            using (FileStream file = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if(file!= null)
                {
                    MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                    byte[] retVal = md5.ComputeHash(file);
                    file.Close();

                    StringBuilder sb = new StringBuilder();
                    foreach (var t in retVal)
                    {
                        sb.Append(t.ToString("x2"));
                    }
                    return sb.ToString();
}
            }

            return "";
        }
        
        /// <summary>
        /// Reports reachability by opening and closing a TCP connection to a "host:port" string.
        /// Any exception, including a missing or non-numeric port, yields false.
        /// </summary>
        private static bool ping(string server)
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)
            {
                LingerState = new LingerOption(true, 2), 
                NoDelay = true
            };

            bool connected;
            string[] hostAndPort = server.Split(':');
            try
            {
                socket.Connect(hostAndPort[0], Int32.Parse(hostAndPort[1]) );
            }
            catch (SocketException)
            {
            }
            catch (Exception)
            {
            }
            finally
            {
                if (socket.Connected)
                {
                    socket.Close();
                    connected = true;
                }
                else
                {
                    socket.Close();
                    connected = false;
                }
            }
            return connected;
        }

        /// <summary>
        /// Returns the whole response body as text, or null on any failure, including HTTP error
        /// statuses, which GetResponse throws. CheckSelf treats null as "try the reserve URL", and
        /// pingOnline counts it as a failed attempt.
        /// </summary>
        public string GetWebString(string url)
        {
            string resultString = null;

            try
            {
                var webRequest = (HttpWebRequest)WebRequest.Create(url);
                webRequest.UserAgent = @"Mozila/4.0 (compatible; MSIE 6.0; Windows NT 5.1; SV1; MyIE2;";
                webRequest.Accept =
                "image/gif, image/x-xbitmap, image/jpeg, image/pjpeg, application/x-shockwave-flash, application/vnd.ms-excel, application/vnd.ms-powerpoint, application/msword, */*";
                webRequest.Headers.Add("Accept-Language", "ru");
                var webResponse = webRequest.GetResponse();
                using (var stream = webResponse.GetResponseStream())
                {
                    if (stream != null)
                        using (var sr = new StreamReader(stream))
                        {
                            resultString = sr.ReadToEnd();
                        }
                }
                return resultString;
            }
            catch
            {
                return null;
            }
        }
    }
}
