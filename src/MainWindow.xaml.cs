/*
 * Drives an online installer window: it downloads the desktop client's installer into a temp file,
 * checks the file's embedded code signature and signer name, runs it hidden, and then launches the
 * installed client. When the WebView2 runtime is missing, a second download runs in parallel and
 * is extracted on a worker thread. Install waits on a shared reset event before reporting timings,
 * so it doesn't finish ahead of that deployment. Worker-thread code updates the UI only through
 * the Dispatcher. Silent or auto-update configuration starts the same flow without a click, and
 * silent mode closes the window at each terminal outcome.
 */
using Downloader;
using log4net;
using BelsaRen.Common;
using BelsaRen.Utils;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using Microsoft.Win32;
using Localization = BelsaRen.Common.Localization;

namespace BelsaRen
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shared logger for every instance; the version, OS and step messages below all go through
        /// it.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(MainWindow));
        /// <summary>
        /// The extracted runtime lives in a fixed folder under the roaming application data folder,
        /// so a later run finds an existing copy and skips the download.
        /// </summary>
        private static readonly string _webView2RuntimeDirPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RenleniaAiWriter", "WebView2Runtime");

        /// <summary>
        /// Temp path of the downloaded installer, made unique with a random file name; OnClosing
        /// deletes it when no download is in progress.
        /// </summary>
        private string _targetFile;
        /// <summary>
        /// Runs the signature check off the UI thread; it is created in MainWindow_Loaded, so its
        /// completion event comes back on the UI thread.
        /// </summary>
        private BackgroundWorker _bgSigVerifier;
        private string _downloadUrl;
        private bool _isDownloading;
        /// <summary>
        /// Time of the first progress event; default(DateTime) means "not yet set" and makes the
        /// next progress event record the start time.
        /// </summary>
        private DateTime _startedAt;
        private bool _isStarted;
        /// <summary>
        /// Install folder taken from the text box when Start is clicked; Install passes it to the
        /// installer, and LaunchDesktopClient uses it as the last place to look for the executable.
        /// </summary>
        private string _customLocation;
        /// <summary>
        /// Volatile because StartDownload sets it on the UI thread and Install reads it on a
        /// thread-pool thread.
        /// </summary>
        private volatile bool _shouldDeployWebView2;
        private string _webView2RuntimeZipFile;
        /// <summary>
        /// Guard flag that keeps a second runtime deployment from starting while one is still
        /// downloading or extracting.
        /// </summary>
        private volatile bool _isDeployingWebView2;

        private readonly InstallerWebClient _webClient = new InstallerWebClient();
        private DownloadService _downloader = new DownloadService();
        /// <summary>
        /// Once set, it stays signalled, so every later WaitOne in Install returns at once; it is
        /// set when the runtime already exists, when its download fails, and after extraction.
        /// </summary>
        private ManualResetEvent _webView2DeploymentFinished = new ManualResetEvent(false);
        /// <summary>
        /// Stopwatch.Start resumes rather than resets, so after a retry this total also counts the
        /// earlier attempts.
        /// </summary>
        private Stopwatch _downloadStopwatch = new Stopwatch();
        private Stopwatch _installStopwatch = new Stopwatch();
        private Stopwatch _webView2DownloadStopwatch = new Stopwatch();

        /// <summary>
        /// Switches between the setup grid and the progress grid; setting true hides gridInit and
        /// shows gridInstall, and false does the reverse.
        /// </summary>
        public bool IsStarted
        {
            get => _isStarted;

            set
            {
                _isStarted = value;
                gridInit.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
                gridInstall.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// In silent mode the window is hidden and setup runs at once instead of waiting for the
        /// window to load.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            if (Config.IsSilence)
            {
                Visibility = Visibility.Hidden;
                MainWindow_Loaded(this, null);
            }

            Loaded += MainWindow_Loaded;
        }

        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing makes this handler run at most once through the Loaded event.
            Loaded -= MainWindow_Loaded;

            WindowsEx.SetCaption(this, titleGrid);

            // Apply localization strings
            Title = Localization.DialogTitleText;
            txtMessage.Text = Localization.PreparingToDownload;

            // Default install location
            tbInstallLocation.Text = RegistryUtils.GetDefaultInstallationPath();
            // A target path from configuration replaces the registry default only in silent mode;
            // in interactive mode the user can edit the box before clicking Start.
            if (Config.IsSilence && !string.IsNullOrEmpty(Config.TargetPath))
            {
                tbInstallLocation.Text = Config.TargetPath;
            }

            _isDownloading = false;
            // The random part keeps parallel or repeated runs from colliding, e.g. a name like
            // "abcd1234.xyz_NsInstaller.exe" in the temp folder.
            _targetFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + "_NsInstaller.exe");
            _bgSigVerifier = new BackgroundWorker
            {
                WorkerReportsProgress = false,
                WorkerSupportsCancellation = false
            };
            _bgSigVerifier.DoWork += OnVerifySignature;
            _bgSigVerifier.RunWorkerCompleted += OnVerifySignatureCompleted;

            // Log Client Information Start installation
            Log.Info($"Current version is {Assembly.GetExecutingAssembly().GetName().Version}");
            Log.Info($"Environment OSVersion is {Environment.OSVersion.Version}");
            Log.Info("Online installer started");

            // Always the HTTPS link; StartDownload derives the HTTP variant from it when needed.
            _downloadUrl = Config.WpfClientDownloadLink;

            // Either mode simulates a Start click, so the install location is created and the
            // download begins without user input.
            if (Config.IsSilence || Config.IsAutoUpdate)
            {
                btnStart_Click(this, null);
            }
        }

        /// <summary>
        /// Starts or restarts the client download and, if needed, the runtime download; useHttps is
        /// false only on the fallback after a TLS trust failure.
        /// </summary>
        private void StartDownload(bool useHttps = true)
        {
            _downloadStopwatch.Start();
            btnAction.Visibility = Visibility.Collapsed;

            progressBar.IsIndeterminate = false;
            progressBar.Value = progressBar.Minimum;
            // Resetting the start time makes DownloadProgressChanged measure speed from this
            // attempt rather than an earlier one.
            _startedAt = default(DateTime);
            progressBar.Foreground = Application.Current.Resources["Brushes.ThemeAccent"] as System.Windows.Media.Brush;

            var downloadUrl = useHttps ? _downloadUrl : _downloadUrl.Replace("https", "http"); // Enable HTTP support #99
            Log.Info("Download url is : " + downloadUrl);

            DownloadDesktopClient(new Uri(downloadUrl), _targetFile);

            // Checked on every start, so a runtime installed between attempts is no longer
            // deployed.
            _shouldDeployWebView2 = !WebView2Utils.IsWebView2Available();
            if (_shouldDeployWebView2)
            {
                Log.Info("Start to download fixed WebView2 runtime.");
                DownloadWebView2Runtime();
            }
        }

        /// <summary>
        /// Downloads the runtime archive with a multi-connection downloader; extraction and
        /// signalling happen in DownloadWebView2FileCompleted and ExtractWebView2Zip.
        /// </summary>
        private void DownloadWebView2Runtime()
        {
            // A retry calls this again while an earlier deployment may still be running; returning
            // here keeps one download and one extraction at a time.
            if (_isDeployingWebView2)
            {
                return;
            }
            _isDeployingWebView2 = true;
            _webView2DownloadStopwatch.Start();

            if (!Directory.Exists(_webView2RuntimeDirPath))
            {
                Directory.CreateDirectory(_webView2RuntimeDirPath);
            }

            // The archive goes to the temp folder under a random name; OnClosing deletes it later.
            _webView2RuntimeZipFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + "_WebView2Runtime.7z");

            // An existing msedgewebview2.exe in the runtime folder counts as deployed: the flag is
            // cleared and the event is set so that Install does not block.
            if (File.Exists(Path.Combine(_webView2RuntimeDirPath, "msedgewebview2.exe")))
            {
                _webView2DownloadStopwatch.Stop();
                _isDeployingWebView2 = false;
                _webView2DeploymentFinished.Set();
                return;
            }

            string downloadUrl;

            //We need to check arm must before x64

            if (OSInfoUtils.IsArm64Platform())
            {
                // The Arm64 test comes first; both Arm64 and 64-bit x86 systems get the x64 link,
                // and only 32-bit systems get the x86 link.
                downloadUrl = Config.WebView2RuntimeDownloadLink_x64;
            }
            else if (OSInfoUtils.Is64BitOperatingSystem)
            {
                downloadUrl = Config.WebView2RuntimeDownloadLink_x64;
            }
            else
            {
                downloadUrl = Config.WebView2RuntimeDownloadLink_x86;
            }

            Log.Info("WebView2 Runtime download url is :" + downloadUrl);

            // The file is split into up to 6 chunks fetched by up to 6 parallel connections; each
            // chunk is retried up to 5 times. Files under 4096 bytes are not chunked, and disk
            // space is reserved before the first byte arrives.
            var downloadConfig = new DownloadConfiguration
            {
                BufferBlockSize = 10240,
                ChunkCount = 6,
                MaxTryAgainOnFailover = 5,
                ParallelDownload = true,
                ParallelCount = 6,
                Timeout = 3000,
                RangeDownload = false,
                MinimumSizeOfChunking = 4096,
                ReserveStorageSpaceBeforeStartingDownload = true,
            };

            // A new service is built for each deployment so that the handler below is attached to
            // this instance only; CancelDownload cancels whichever instance is current.
            _downloader = new DownloadService(downloadConfig);

            _downloader.DownloadFileCompleted += DownloadWebView2FileCompleted;

            // The returned task is not awaited; the result arrives through
            // DownloadWebView2FileCompleted.
            _downloader.DownloadFileTaskAsync(downloadUrl, _webView2RuntimeZipFile);
        }

        private void DownloadDesktopClient(Uri url, string targetFilePath)
        {
            using (_webClient)
            {
                // A retry or the HTTP fallback comes here again, so each handler is added only once.
                _webClient.DownloadProgressChanged -= DownloadProgressChanged;
                _webClient.DownloadFileCompleted -= DownloadInstallFileCompleted;
                _webClient.DownloadProgressChanged += DownloadProgressChanged;
                _webClient.DownloadFileCompleted += DownloadInstallFileCompleted;
                _webClient.DownloadFileAsync(url, targetFilePath);
                Log.Info("Download started");
                _isDownloading = true;
            }
        }

        /// <summary>
        /// Cancels both transfers; OnClosing calls it after the user confirms leaving during a
        /// download.
        /// </summary>
        private void CancelDownload()
        {
            if (_downloader != null)
            {
                _downloader.CancelAsync();
            }
            if (_webClient != null)
            {
                _webClient.CancelAsync();
            }
        }

        /// <summary>
        /// Ends the runtime download: a cancel only clears the guard, an error reports and signals,
        /// and a success hands the archive to a thread-pool thread for extraction.
        /// </summary>
        private void DownloadWebView2FileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            _webView2DownloadStopwatch.Stop();

            if (e.Cancelled)
            {
                _isDeployingWebView2 = false;
                Log.Info("User canceled the WebView2 Runtime download.");
                return;
            }
            // On failure the event is still set, because otherwise Install would wait for a
            // deployment that will never finish; the client install goes on without the runtime.
            if (e.Error != null)
            {
                _isDeployingWebView2 = false;
                FinderUtils.SendDownloadFailedEventAsync("Downloading WebView2 failed: " + e.Error.Message);
                Log.Error("Downloading WebView2 Runtime failed", e.Error);
                _webView2DeploymentFinished.Set();
                return;
            }

            Log.Info($"WebView2 Runtime download succeeded. Timespan is {_webView2DownloadStopwatch.ElapsedMilliseconds}ms");
            // Extraction can take a while, so it runs off the completion thread;
            // ExtractWebView2Zip sets the event when it ends.
            ThreadPool.QueueUserWorkItem(_ =>
           {
               ExtractWebView2Zip();
           });
        }

        /// <summary>
        /// Handles the end of the installer download; WebClient raises this on the UI thread, so
        /// the button is changed directly here.
        /// </summary>
        private void DownloadInstallFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Cleared first, so that OnClosing after a failure or cancel closes without the
            // confirmation prompt.
            _isDownloading = false;
            // Clicked on Cancel button
            if (e.Cancelled)
            {
                Log.Info("User canceled the download.");
                return;
            }

            // Some unexpected error(e.g. network problem) occured
            if (e.Error != null)
            {
                Log.Warn("Downloading installer package failed", e.Error);

                // Resolve SSL issue #99
                if ((e.Error as WebException)?.Status == WebExceptionStatus.TrustFailure)
                {
                    // The HTTP fallback restarts the whole flow, and the runtime download is
                    // skipped by its guard if it is still running.
                    Log.Warn("SSL error detected, switching the download url to HTTP...");
                    StartDownload(false);
                    return;
                }

                // Any other error offers a retry that starts over on HTTPS.
                DisplayErrorStatus(string.Format(Localization.DownloadFailed, Localization.NetWorkDisconnected));

                btnAction.Visibility = Visibility.Visible;
                btnAction.Content = Localization.RetryButtonText;
                btnAction.Tag = ActionType.RetryDownload;

                // For silence mode
                if (Config.IsSilence)
                {
                    // Silent runs have no one to press Retry, so the window closes instead.
                    this.Dispatcher.Invoke(Close);
                } 
                return;
            }

            // The file is complete; from here on, the signature check decides whether it is run.
            DisplayNormalStatus(Localization.VerifyingDownloadedFileText);

            // Verify installer package
            if (!_bgSigVerifier.IsBusy)
            {
                // The worker is started only if it is idle, so a second completion cannot start a
                // parallel check.
                _bgSigVerifier.RunWorkerAsync(_targetFile);
            }
        }

        /// <summary>
        /// Updates the bar and speed text; speed is bytes received divided by seconds since the
        /// first event, e.g. 5,000,000 bytes after 2 seconds gives 2,500,000 bytes per second.
        /// </summary>
        private void DownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            progressBar.Value = e.ProgressPercentage;

            double bytesPerSecond = 0;
            // The first event only records the start time, so its speed shows as 0.
            if (_startedAt == default(DateTime))
            {
                _startedAt = DateTime.Now;
            }
            else
            {
                TimeSpan span = DateTime.Now - _startedAt;
                if (span.TotalSeconds > 0)
                {
                    // BytesReceived is the total so far, so this is an average over the whole
                    // attempt, not the current rate.
                    bytesPerSecond = e.BytesReceived / span.TotalSeconds;
                }
            }

            string speed = bytesPerSecond.ToShortFormatSize();
            DisplayNormalStatus(
                string.Format(
                    Localization.ProgressDownloadingText,
                    e.ProgressPercentage,
                    speed
                )
            );
        }

        /// <summary>
        /// Runs on the UI thread with the worker's result; an exception in the worker lands in
        /// e.Error, and a false result means the file failed the check.
        /// </summary>
        private void OnVerifySignatureCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                DisplayErrorStatus(Localization.UnableVerifySignature);
                Log.Warn("Unable to verify signature", e.Error);

                _downloadStopwatch.Stop();
                FinderUtils.SendInstallFailEventAsync(_downloadStopwatch.Elapsed.TotalSeconds, 0, "Unable to verify signature.");

                // For silence mode
                if (Config.IsSilence)
                {
                    this.Dispatcher.Invoke(Close);
                }
                return;
            }

            // Only a true result from both checks reaches the installer.
            if ((bool)e.Result)
            {
                Log.Info("Signature check passed.");
                // Install package
                progressBar.IsIndeterminate = true;
                // Install blocks until the installer exits, so it is moved off the UI thread.
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    Install(_targetFile);
                });
            }
            else
            {
                // An invalid signature offers a retry, which downloads the file again into the
                // same temp path.
                DisplayErrorStatus(Localization.SignatureNotValid);
                Log.Warn("The downloaded file does not have a valid signature.");

                _downloadStopwatch.Stop();

                FinderUtils.SendInstallFailEventAsync(_downloadStopwatch.Elapsed.TotalSeconds, 0, "The downloaded file does not have a valid signature.");

                btnAction.Visibility = Visibility.Visible;
                btnAction.Content = Localization.RetryButtonText;
                btnAction.Tag = ActionType.RetryDownload;

                // For silence mode
                if (Config.IsSilence)
                {
                    this.Dispatcher.Invoke(Close);
                }
            }
        }

        /// <summary>
        /// Background worker body: the result is true only when the embedded signature passes
        /// WinVerifyTrust and the signer's common name is in the allowed list.
        /// </summary>
        private void OnVerifySignature(object sender, DoWorkEventArgs e)
        {
            CertUtils.CheckAndInstallCodeSigningCA();

            // The argument is the temp installer path passed by RunWorkerAsync.
            var filename = (string)e.Argument;

            // Step 1: Using WinVerifyTrust to check embedded signature
            bool trustVerified = WinTrust.VerifyEmbeddedSignature(filename);
            // Both checks always run, so the log shows each outcome even when the first one fails.
            Log.Info("WinVerifyTrust = " + trustVerified);

            // Step 2: Read the signing certificate
            X509Certificate2 x509 = new X509Certificate2(filename);

            // Step 3: Check common name
            bool commonNameMatches = VerifyCertCommonName(x509.Subject);
            // A file with no embedded signature makes the certificate constructor above throw,
            // which reaches OnVerifySignatureCompleted as e.Error instead of a false result.
            Log.Info("commonNameMatches = " + commonNameMatches);

            // If either check fails, the result is false, e.g. a valid signature from a signer not
            // on the list.
            e.Result = trustVerified && commonNameMatches;
        }

        /// <summary>
        /// Finds the first "CN=" part of a subject such as "CN=Example Signer, O=Example, C=US" and
        /// compares "Example Signer" to the configured signer names; returns false if no CN part
        /// exists.
        /// </summary>
        private bool VerifyCertCommonName(string subject)
        {
            Log.Info("Cert.Subject = " + subject);
            foreach (string item in subject.Split(new char[] { ',' }))
            {
                if (item.Trim().StartsWith("CN="))
                {
                    // Substring(3) drops the "CN=" prefix, and Trim removes spaces left by the
                    // comma split.
                    var commonName = item.Substring(3).Trim();
                    // String.Equals is exact and case-sensitive, so "example signer" would not
                    // match "Example Signer".
                    return Config.DigitalSignatureSigners.Any(p => commonName.Equals(p));
                }
            }
            return false;
        }

        /// <summary>
        /// Runs on a thread-pool thread: it starts the installer, waits for its exit code, records
        /// timings, and either finishes and launches the client or reports a failure. Every outcome
        /// closes the window in silent mode.
        /// </summary>
        private void Install(string targetPath)
        {
            Log.Info("Installing: " + targetPath);
            try
            {
                DisplayNormalStatus(Localization.InstallingText);

                // The download phase ends here; the install phase is timed separately for the
                // events sent below.
                _downloadStopwatch.Stop();
                _installStopwatch.Start();

                ProcessStartInfo startInfo = new ProcessStartInfo()
                {
                    CreateNoWindow = true,
                    FileName = targetPath,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    ErrorDialog = false,
                    UseShellExecute = false,
                };

                // The folder is passed only if it exists, e.g. "D:\Apps\Client" gives
                // APPDIR="D:\Apps\Client" followed by the quiet and log switches.
                if (Directory.Exists(_customLocation))
                {
                    startInfo.Arguments += $"APPDIR=\"{_customLocation}\" ";
                }
                // The error log path given here is the file UploadInstallErrorLog sends after a
                // failure.
                startInfo.Arguments += $"/qn /Le \"{Config.InstallErrorLogFile}\"";

                using (var proc = Process.Start(startInfo))
                {
                    // A null process means nothing started; the method returns, with only the
                    // silent-mode close in finally.
                    if (proc == null)
                    {
                        return;
                    }

                    // Blocks this worker thread until the installer process ends.
                    proc.WaitForExit();
                    int exitCode = proc.ExitCode;
                    Log.Info($"Install process exit with code: {exitCode}");

                    _installStopwatch.Stop();

                    // Only exit code 0 counts as success; any other code, including 3010, takes
                    // the failure path through the exception below.
                    if (exitCode == 0)
                    {
                        // Record Install Channel
                        if (!string.IsNullOrEmpty(Config.Channel) && string.IsNullOrEmpty(RegistryUtils.GetInstallChannel()))
                        {
                            // Only set the config if we have not set it before.
                            RegistryUtils.SetInstallChannel(Config.Channel);
                        }

                        // The reported time and the client launch wait for the runtime deployment
                        // to finish.
                        if (_shouldDeployWebView2)
                        {
                            _webView2DeploymentFinished.WaitOne();
                        }

                        // The download time sent is the longer of the two parallel downloads, e.g.
                        // 12.4 s for the installer and 30.1 s for the runtime gives 30.1 s.
                        FinderUtils.SendInstallSuccessEventAsync(Math.Max(_downloadStopwatch.Elapsed.TotalSeconds, _webView2DownloadStopwatch.Elapsed.TotalSeconds), _installStopwatch.Elapsed.TotalSeconds);

                        DisplayFinishStatus();
                        LaunchDesktopClient();
                    }
                    else
                    {
                        string message;
                        // The four listed codes get a localized message box; other codes get no
                        // message box, only the logged exception.
                        switch (exitCode)
                        {
                            case 1603:
                                message = Localization.ERROR_INSTALL_FAILURE;
                                break;
                            case 1618:
                                message = Localization.ERROR_INSTALL_ALREADY_RUNNING;
                                break;
                            case 1625:
                                message = Localization.ERROR_INSTALL_PACKAGE_REJECTED;
                                break;
                            case 3010:
                                message = Localization.ERROR_SUCCESS_REBOOT_REQUIRED;
                                break;
                            default:
                                message = string.Empty;
                                break;
                        }
                        if (!string.IsNullOrEmpty(message))
                        {
                            MessageBoxEx.Alert(this, message, Localization.DialogTitleText, MessageBoxImage.Error, native : true);
                        }
                        // Throwing routes the failure into the catch below, so all failures report
                        // and upload the log the same way.
                        throw new ArgumentException($"Install process terminated with non-success exit code: {exitCode} {message}");
                    }
                }
            }
            catch (Exception ex)
            {
                // Also catches errors from Process.Start itself, e.g. when the temp file has been
                // deleted.
                Log.Fatal("Unable to install renlenia client.", ex);

                _installStopwatch.Stop();

                // The failure event also waits for the runtime deployment, so its timings are
                // complete.
                if (_shouldDeployWebView2)
                {
                    _webView2DeploymentFinished.WaitOne();
                }

                FinderUtils.SendInstallFailEventAsync(Math.Max(_downloadStopwatch.Elapsed.TotalSeconds, _webView2DownloadStopwatch.Elapsed.TotalSeconds), _installStopwatch.Elapsed.TotalSeconds, ex.Message);

                DisplayErrorStatus(string.Format(Localization.InstallFailed, Localization.ContactService));
                // Sends the installer's own error log, if one exists, after the status has been
                // shown.
                UploadInstallErrorLog(Config.InstallErrorLogFile);
            }
            finally
            {
                // For silence mode
                if (Config.IsSilence)
                {
                    // Runs after success or failure, so a silent install always ends by closing
                    // the window.
                    this.Dispatcher.Invoke(Close);
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread; it unpacks the archive into the runtime folder, and the
        /// finally block clears the guard and sets the event on every path through here, including
        /// a missing file or an extraction error.
        /// </summary>
        private void ExtractWebView2Zip()
        {
            try
            {
                var sw = Stopwatch.StartNew();

                // A missing archive is only logged; the finally block still sets the event so that
                // Install does not wait.
                if (!File.Exists(_webView2RuntimeZipFile))
                {
                    Log.Info("WebView2 Runtime zip file not found.");
                    return;
                }
                SevenZipUtils.Unzip(_webView2RuntimeZipFile, _webView2RuntimeDirPath);
                sw.Stop();

                Log.Info($"WebView2 Runtime zip file extract succeeded. Time span {sw.ElapsedMilliseconds}ms.");
            }
            catch (Exception e)
            {
                Log.Fatal("Failed to extract WebView2 zip file.", e);
            }
            finally
            {
                // Clearing the guard lets a later StartDownload deploy again if this one failed.
                _isDeployingWebView2 = false;
                _webView2DeploymentFinished.Set();
            }
        }

        /// <summary>
        /// Sends the whole log text as one event through the SharpRaven client, only when the file
        /// exists and is no larger than the configured limit.
        /// </summary>
        void UploadInstallErrorLog(string filepath)
        {
            var fi = new FileInfo(filepath);
            if (fi.Exists && fi.Length <= Config.LogFileUploadSizeLimit)
            {
                SharpRaven.RavenClient ravenClient = new SharpRaven.RavenClient("https://SENTRY_PUBLIC_KEY@sentry.example/5");
                var content = File.ReadAllText(filepath, System.Text.Encoding.UTF8);
                ravenClient.Capture(new SharpRaven.Data.SentryEvent(content));
            }
        }

        /// <summary>
        /// Lets the user save the log folder as an archive, then shows it in Explorer; errors are
        /// only logged, since this is a help action on the error screen.
        /// </summary>
        private static void PackLogs()
        {
            try
            {
                // Without a log folder there is nothing to pack, so no dialog opens.
                if (!Directory.Exists(Config.LogsDir))
                {
                    return;
                }
                System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog()
                {
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    RestoreDirectory = true,
                    Filter = "zip files (*.zip)|*.*",
                    FilterIndex = 1,
                    Title = Localization.PackLogsDialogTitle,
                    FileName = string.Format(Localization.PackLogsFileName, DateTime.Now.ToString("yyyyMMdd_HHmmss"))
                };
                // Nothing is written if the dialog is closed without OK.
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    var filePath = dialog.FileName;
                    SevenZipUtils.Zip(Config.LogsDir, filePath, true);

                    OpenPathInExplorer(filePath);
                }
            }
            catch (Exception e)
            {
                Log.Error("An unexpected exception occurred when packing log files.", e);
            }
        }

        /// <summary>
        /// The "/select," argument makes Explorer open the containing folder with the file
        /// highlighted.
        /// </summary>
        public static void OpenPathInExplorer(string targetPath)
        {
            Process.Start(new ProcessStartInfo()
            {
                Arguments = "/select, \"" + targetPath + "\"",
                FileName = "explorer.exe",
                UseShellExecute = false,
                ErrorDialog = true,
                WindowStyle = ProcessWindowStyle.Normal
            });
        }

        /// <summary>
        /// Looks for the installed executable under Program Files, then Program Files (x86), then
        /// the chosen folder; it starts the first one found and closes the installer window. If
        /// none exists, it does nothing.
        /// </summary>
        private void LaunchDesktopClient()
        {
            try
            {
                string exePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "RenleniaAiWriter", "RenleniaAiWriter.exe");
                string exePathX86 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "RenleniaAiWriter", "RenleniaAiWriter.exe");
                var customExecutablePath = Path.Combine(_customLocation, "RenleniaAiWriter.exe");

                var target = string.Empty;
                if (File.Exists(exePath))
                {
                    target = exePath;
                }
                else if (File.Exists(exePathX86))
                {
                    target = exePathX86;
                }
                else if (File.Exists(customExecutablePath))
                {
                    target = customExecutablePath;
                }
                else
                {
                    return;
                }

                // Waits up to 3000 ms so that the client can start before the installer window
                // closes.
                using (Process p = Process.Start(target))
                {
                    p.WaitForExit(3000);
                }

                // May be called from the Install worker thread, so Close is queued to the UI
                // thread.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    Close();
                }));
            }
            catch(Exception e)
            {
                Log.Error("Failed to launch RenleniaAiWriter Client", e);
            }
        }

        /// <summary>
        /// Shows a failure state: red message aligned left, bar full and red, and the pack-logs
        /// button when logs exist. It is queued to the UI thread, so callers on any thread may use
        /// it.
        /// </summary>
        private void DisplayErrorStatus(string errorMsg)
        {
            this.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                txtMessage.Foreground = Application.Current.Resources["Brushes.Error"] as System.Windows.Media.Brush;
                txtMessage.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                txtMessage.Text = errorMsg;
                progressBar.IsIndeterminate = false;
                progressBar.Value = progressBar.Maximum;
                progressBar.Foreground = Application.Current.Resources["Brushes.Error"] as System.Windows.Media.Brush;

                // Show packlogs button
                if (Directory.Exists(Config.LogsDir))
                {
                    // This button change runs when the queued call executes, after any synchronous
                    // button change made by the caller.
                    btnAction.Visibility = Visibility.Visible;
                    btnAction.Content = Localization.PackLogsButtonText;
                    btnAction.Tag = ActionType.PackLogs;
                }
            }));
        }

        /// <summary>
        /// Sets the message text in the normal theme color, centred; it is queued so it works from
        /// worker threads.
        /// </summary>
        private void DisplayNormalStatus(string message)
        {
            this.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                txtMessage.Foreground = Application.Current.Resources["Brushes.ThemeForeground"] as System.Windows.Media.Brush;
                txtMessage.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                txtMessage.Text = message;
            }));
        }

        /// <summary>
        /// Success state: bar full and not indeterminate, success text, and the action button set
        /// to launch the client.
        /// </summary>
        private void DisplayFinishStatus()
        {
            this.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                // Ensure progressBar shows completed state, just like windows update.
                progressBar.IsIndeterminate = false;
                progressBar.Value = progressBar.Maximum;

                // Called from inside a Dispatcher callback, so the text update is queued again and
                // runs after this callback.
                DisplayNormalStatus(Localization.InstallSuccess);

                btnAction.Content = Localization.LaunchButtonText;
                btnAction.Tag = ActionType.Launch;
                btnAction.Visibility = Visibility.Visible;
            }));
        }

        /// <summary>
        /// Asks for confirmation only while the installer download is running in interactive mode.
        /// Otherwise it deletes the temp installer and the runtime archive.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // Silent mode never prompts, because no one would see the dialog.
            if (_isDownloading && !Config.IsSilence)
            {
                var action = MessageBoxEx.Confirm(
                    this,
                    Localization.UninstallClientTipContent,
                    Localization.UninstallClientTipTitle,
                    MessageBoxImage.Warning,
                    native: true
                );
                // Yes sends the cancel event and cancels both downloads, then lets the window
                // close; the completion handlers then see e.Cancelled.
                if (action == MessageBoxResult.Yes)
                {
                    _downloadStopwatch.Stop();
                    FinderUtils.SendInstallCancelEventAsync(_downloadStopwatch.Elapsed.TotalSeconds, 0);

                    CancelDownload();
                }
                else
                {
                    // Any answer other than Yes keeps the window open and the download running.
                    e.Cancel = true;
                    return;
                }
            }
            else
            {
                // Delete errors are ignored, e.g. a file still locked by a running process, so
                // closing is never blocked.
                try
                {
                    if (File.Exists(_targetFile))
                    {
                        File.Delete(_targetFile);
                    }

                    if (File.Exists(_webView2RuntimeZipFile))
                    {
                        File.Delete(_webView2RuntimeZipFile);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// One button serves three roles; the Tag set by the status methods picks which one, and a
        /// missing Tag does nothing.
        /// </summary>
        private void action_btn_Click(object sender, EventArgs e)
        {
            if (btnAction.Tag is ActionType type)
            {
                switch (type)
                {
                    case ActionType.Launch:
                        LaunchDesktopClient();
                        break;
                    case ActionType.RetryDownload:
                        StartDownload();
                        break;
                    case ActionType.PackLogs:
                        PackLogs();
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the install folder, creates it if needed, then switches to the progress grid and
        /// starts downloading; silent and auto-update modes call this directly.
        /// </summary>
        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            _customLocation = tbInstallLocation.Text;
            // Creating the folder up front shows a bad path before any download; on failure the
            // window stays on the setup grid.
            if (!Directory.Exists(_customLocation))
            {
                try
                {
                    Directory.CreateDirectory(_customLocation);
                }
                catch (Exception ex)
                {
                    Log.Warn("Create directory [" + _customLocation + "] failed.", ex);
                    MessageBoxEx.Alert(this, string.Format(Localization.CreateDirectoryFailed, _customLocation), Localization.DialogTitleText, MessageBoxImage.Error, native: true);
                    return;
                }
            }

            // Set before StartDownload so that the progress grid is visible when the first status
            // updates arrive.
            IsStarted = true;
            StartDownload();
        }

        /// <summary>
        /// Lets the user pick a parent folder; the fixed client folder name is appended to the
        /// chosen path.
        /// </summary>
        private void btnBroswer_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.RootFolder = Environment.SpecialFolder.MyComputer;
            dialog.SelectedPath = tbInstallLocation.Text;
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            // Appending means that picking "D:\Apps" installs into a subfolder of it, not into
            // D:\Apps itself.
            tbInstallLocation.Text = Path.Combine(dialog.SelectedPath, "RenleniaAiWriter");
        }
    }
}
