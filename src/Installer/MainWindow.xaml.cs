/*
 * Runs an installer window in two modes for a launcher application. In normal mode the user picks
 * a language. That choice sets _langCode and starts RunSetupProcessAsync on a background task,
 * which reads a settings JSON for the archive URL, downloads the archive, extracts it into
 * _targetDir, creates a desktop shortcut, writes settings.json and then fetches asset archives for
 * each server. In update mode, chosen in FluentWindow_Loaded from App flags, the window skips the
 * language choice. It waits for the running launcher process, extracts a local archive over the
 * install folder and restarts the launcher. All background work reaches the UI through
 * UpdateStatus or Dispatcher.Invoke, and GetStr picks each message's language from _langCode.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Wpf.Ui.Controls;

namespace ZalroNex.Installer
{
    public partial class MainWindow : FluentWindow
    {
        /// <summary>
        /// Install folder shared by setup, update, shortcut creation and the Play button; set once
        /// in the constructor.
        /// </summary>
        private string _targetDir;
        private string _shortcutPath;
        /// <summary>
        /// Bound to DetailList as its item source, so entries added by UpdateStatus appear in the
        /// list; it is only modified inside Dispatcher.Invoke.
        /// </summary>
        private ObservableCollection<string> _logItems = new();

        public MainWindow()
        {
            InitializeComponent();
            // An empty or null App.TargetDir falls back to a folder under the roaming application
            // data directory.
            _targetDir = !string.IsNullOrEmpty(App.TargetDir) ? App.TargetDir : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZalroNex");
            _shortcutPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "ZalroNex.lnk");
            DetailList.ItemsSource = _logItems;
        }

        /// <summary>
        /// Stays "en-US" unless a language button or the update-mode language hint changes it;
        /// GetStr treats any other value as English.
        /// </summary>
        private string _langCode = "en-US";

        /// <summary>
        /// Each language button only records its code and then starts the same setup flow, so the
        /// chosen code is in place before any background message is built.
        /// </summary>
        private void EnglishButton_Click(object sender, RoutedEventArgs e)
        {
            _langCode = "en-US";
            StartInstallation();
        }

        private void RussianButton_Click(object sender, RoutedEventArgs e)
        {
            _langCode = "ru-RU";
            StartInstallation();
        }

        private void UkrainianButton_Click(object sender, RoutedEventArgs e)
        {
            _langCode = "uk-UA";
            StartInstallation();
        }

        /// <summary>
        /// Takes the three translations in Ukrainian, Russian, English order; for example _langCode
        /// "ru-RU" returns the second argument, and an unrecognised code returns the third.
        /// </summary>
        private string GetStr(string uk, string ru, string en)
        {
            if (_langCode == "uk-UA") return uk;
            if (_langCode == "ru-RU") return ru;
            return en;
        }

        /// <summary>
        /// Called from the UI thread by the language buttons; the status text and Play button
        /// caption are translated here, before the background task starts.
        /// </summary>
        private void StartInstallation()
        {
            StatusText.Text = GetStr("Підготовка до встановлення...", "Подготовка к установке...", "Preparing installation...");

            // Translate UI elements
            PlayButton.Content = GetStr("ГРАТИ", "ИГРАТЬ", "PLAY NOW");

            // Switch to setup view
            ((Storyboard)Resources["FadeOutLang"]).Begin();
            ((Storyboard)Resources["FadeInSetup"]).Begin();

            // Fire-and-forget: the returned task is not awaited, so RunSetupProcessAsync must
            // catch its own exceptions, which it does and shows them in StatusText.
            Task.Run(async () => await RunSetupProcessAsync());
        }

        /// <summary>
        /// Does nothing outside update mode, where the language card stays up and waits for a
        /// button click.
        /// </summary>
        private async void FluentWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (App.IsUpdateMode)
            {
                // Initialize language
                if (!string.IsNullOrEmpty(App.LangCode))
                {
                    // Matching is by prefix and ignores case, so "RU" or "ru-KZ" both become
                    // "ru-RU"; any other value leaves English.
                    if (App.LangCode.StartsWith("ru", StringComparison.OrdinalIgnoreCase)) _langCode = "ru-RU";
                    else if (App.LangCode.StartsWith("uk", StringComparison.OrdinalIgnoreCase)) _langCode = "uk-UA";
                }

                // Shows the setup card directly with full opacity instead of running the fade
                // storyboards, and hides Play because the flow restarts the launcher itself.
                LangCard.Visibility = System.Windows.Visibility.Collapsed;
                SetupCard.Visibility = System.Windows.Visibility.Visible;
                SetupCard.Opacity = 1;
                PlayButton.Visibility = System.Windows.Visibility.Collapsed;
                StatusText.Text = GetStr("Оновлення ZalroNex...", "Обновление ZalroNex...", "Updating ZalroNex...");
                await Task.Run(async () => await RunUpdateProcessAsync());
            }
        }

        /// <summary>
        /// Update flow: optional wait for the old launcher, optional extraction of
        /// App.UpdateSourcePath, then launch the new executable and shut down; an exception skips
        /// the shutdown and leaves the error on screen.
        /// </summary>
        private async Task RunUpdateProcessAsync()
        {
            try
            {
                // Wait for launcher process to close
                if (App.UpdatePid > 0)
                {
                    UpdateStatus(GetStr("Очікування закриття лаунчера...", "Ожидание закрытия лаунчера...", "Waiting for launcher to close..."), 10);
                    // Waits at most 10 seconds; if the process has already exited, GetProcessById
                    // throws and the empty catch lets the update continue.
                    try { Process.GetProcessById(App.UpdatePid).WaitForExit(10000); } catch { }
                }

                // Unpack update archive
                if (!string.IsNullOrEmpty(App.UpdateSourcePath) && File.Exists(App.UpdateSourcePath))
                {
                    UpdateStatus(GetStr("Розпакування оновлення...", "Распаковка обновления...", "Extracting update..."), 50);
                    // ExtractZipAsync uses its default range of 80 to 95 here, so the bar jumps
                    // from 50 to 80 once entries start reporting; an existing settings.json or
                    // files under Data are not overwritten.
                    await ExtractZipAsync(App.UpdateSourcePath, _targetDir);
                    // Deleting the consumed archive is best effort; a failure does not stop the
                    // restart.
                    try { File.Delete(App.UpdateSourcePath); } catch { }
                }

                UpdateStatus(GetStr("Оновлення завершено! Перезапуск...", "Обновление завершено! Перезапуск...", "Update complete! Restarting..."), 100);
                await Task.Delay(1000);

                // Launch updated launcher
                Dispatcher.Invoke(() =>
                {
                    // The shutdown below runs even when the executable is missing after
                    // extraction, so the window closes without starting anything.
                    string launcherPath = Path.Combine(_targetDir, "ZalroNex.exe");
                    if (File.Exists(launcherPath))
                    {
                        Process.Start(new ProcessStartInfo { FileName = launcherPath, WorkingDirectory = _targetDir, UseShellExecute = true });
                    }
                    Application.Current.Shutdown();
                });
            }
            catch (Exception ex)
            {
                Dispatcher.Invoke(() =>
                {
                    StatusText.Text = "Update Error: " + ex.Message;
                    StatusText.Foreground = System.Windows.Media.Brushes.Red;
                });
            }
        }

        /// <summary>
        /// Progress runs 5, then 10 to 80 during the download, 80 to 95 during extraction, 95 for
        /// the shortcut, 96 to 98 for server assets, and finally 100.
        /// </summary>
        private async Task RunSetupProcessAsync()
        {
            try
            {
                UpdateStatus(GetStr("Отримання даних із сервера...", "Получение данных с сервера...", "Fetching data from server..."), 5);
                // A new GUID in the query makes every request URL unique, so a response cached for
                // an earlier URL cannot be returned.
                string settingsUrl = $"https://game-portal.example/wp-json/portal/v1/launcher/settings?nocache={Guid.NewGuid()}";

                using (var client = new HttpClient())
                {
                    var json = await client.GetStringAsync(settingsUrl);
                    var settings = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(json);

                    // A missing, null or empty launcher_zip_url ends setup through the exception
                    // below; its localized message is shown with the "Error:" prefix by the catch
                    // block.
                    string zipUrl = settings?.launcher_zip_url;
                    if (string.IsNullOrEmpty(zipUrl))
                    {
                        throw new Exception(GetStr("URL для завантаження не знайдено на сервері.", "URL для скачивания не найден на сервере.", "Download URL not found on server."));
                    }

                    UpdateStatus(GetStr("Завантаження файлів лаунчера...", "Скачивание файлов лаунчера...", "Downloading launcher files..."), 10);
                    // Fixed file name in the temp folder; DownloadFileAsync opens it with
                    // FileMode.Create, so a leftover file from an earlier run is overwritten.
                    string tempZip = Path.Combine(Path.GetTempPath(), "zalronex_launcher.zip");

                    await DownloadFileAsync(zipUrl, tempZip);

                    UpdateStatus(GetStr("Розпакування файлів...", "Распаковка файлов...", "Extracting files..."), 80);

                    if (!Directory.Exists(_targetDir))
                    {
                        Directory.CreateDirectory(_targetDir);
                    }

                    await ExtractZipAsync(tempZip, _targetDir);
                    File.Delete(tempZip);

                    UpdateStatus(GetStr("Створення ярлика...", "Создание ярлыка...", "Creating shortcut..."), 95);
                    CreateShortcut();

                    // Save language settings
                    try
                    {
                        // The doubled braces produce literal braces, giving {"Language":"uk-UA"}
                        // for Ukrainian; _langCode is always one of three fixed codes, so no
                        // escaping is needed. Writing after extraction matters because extraction
                        // keeps an existing settings.json.
                        File.WriteAllText(Path.Combine(_targetDir, "settings.json"), $"{{\"Language\":\"{_langCode}\"}}");
                    }
                    catch { }

                    // Fetch and download server assets (mods, configs, resourcepacks)
                    UpdateStatus(GetStr("Завантаження файлів сервера...", "Скачивание файлов сервера...", "Fetching server assets..."), 96);
                    // FetchServerAssetsAsync catches its own errors, so a failed asset fetch still
                    // leads to the completion state below.
                    await FetchServerAssetsAsync();

                    Dispatcher.Invoke(() =>
                    {
                        SetupProgress.Value = 100;
                        ProgressText.Text = "100%";
                        StatusText.Text = GetStr("Встановлення завершено!", "Установка завершена!", "Installation Complete!");
                        StatusText.Foreground = new SolidColorBrush(Color.FromRgb(16, 185, 129)); // Success green
                        PlayButton.Visibility = System.Windows.Visibility.Visible;
                    });
                }
            }
            catch (Exception ex)
            {
                Dispatcher.Invoke(() =>
                {
                    StatusText.Text = GetStr("Помилка: ", "Ошибка: ", "Error: ") + ex.Message;
                    StatusText.Foreground = System.Windows.Media.Brushes.Red;
                });
            }
        }

        /// <summary>
        /// Streams url into destPath. When the response has a Content-Length, progress is mapped
        /// onto progressStart to progressStart + progressSpan; a span of 0 keeps the bar fixed
        /// while the detail log still updates.
        /// </summary>
        private async Task DownloadFileAsync(string url, string destPath, string? statusMessage = null, int progressStart = 10, int progressSpan = 70)
        {
            using (var client = new HttpClient())
            using (var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
            {
                // Throws HttpRequestException for non-success status codes before any file is
                // created.
                response.EnsureSuccessStatusCode();
                long? totalBytes = response.Content.Headers.ContentLength;
                // Without a length there is no percentage or ETA, so the file is copied silently.
                bool canReportProgress = totalBytes != null;

                using (var contentStream = await response.Content.ReadAsStreamAsync())
                using (var fileStream = new FileStream(destPath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
                {
                    var totalRead = 0L;
                    var buffer = new byte[8192];
                    var isMoreToRead = true;
                    var stopwatch = Stopwatch.StartNew();
                    long lastReportTime = stopwatch.ElapsedMilliseconds;
                    long lastReportBytes = 0;

                    while (isMoreToRead)
                    {
                        var read = await contentStream.ReadAsync(buffer, 0, buffer.Length);
                        if (read == 0)
                        {
                            isMoreToRead = false;
                        }
                        else
                        {
                            await fileStream.WriteAsync(buffer, 0, read);
                            totalRead += read;

                            if (canReportProgress)
                            {
                                long currentTime = stopwatch.ElapsedMilliseconds;
                                // Reports at most once per 100 ms; the final chunks after the last
                                // report are written but may produce no closing progress line.
                                if (currentTime - lastReportTime >= 100)
                                {
                                    long bytesDiff = totalRead - lastReportBytes;
                                    double seconds = (currentTime - lastReportTime) / 1000.0;
                                    // Speed covers only the interval since the previous report.
                                    // For example, 2 MB read in 0.2 s gives 10 MB/s, and 50 MB
                                    // remaining then gives an ETA of 5 s.
                                    double speed = seconds > 0 ? bytesDiff / seconds : 0;

                                    long remainingBytes = totalBytes.Value - totalRead;
                                    TimeSpan eta = speed > 0 ? TimeSpan.FromSeconds(remainingBytes / speed) : TimeSpan.Zero;

                                    // For 50 MB of 100 MB at 10 MB/s this reads "50.0 MB / 100.0
                                    // MB  @  10.0 MB/s  -  5s remaining"; the remaining part is
                                    // left out when the ETA is zero.
                                    string detail = $"{totalRead / (1024.0 * 1024.0):F1} MB / {totalBytes.Value / (1024.0 * 1024.0):F1} MB  @  {(speed / (1024.0 * 1024.0)):F1} MB/s";
                                    if (eta.TotalSeconds > 0)
                                    {
                                        detail += $"  -  {(int)eta.TotalSeconds}s remaining";
                                    }

                                    // With the defaults, 50 MB of 100 MB gives 10 + (int)(0.5 *
                                    // 70) = 45.
                                    int progress = progressStart + (int)((double)totalRead / totalBytes.Value * progressSpan);
                                    UpdateStatus(statusMessage ?? GetStr("Завантаження файлів лаунчера...", "Скачивание файлов лаунчера...", "Downloading launcher files..."), progress, detail);

                                    lastReportTime = currentTime;
                                    lastReportBytes = totalRead;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Extraction runs on a thread-pool task. UpdateStatus marshals each report to the UI
        /// thread, and GetStr only reads _langCode.
        /// </summary>
        private async Task ExtractZipAsync(string zipPath, string destDir, int progressStart = 80, int progressSpan = 15)
        {
            await Task.Run(() =>
            {
                using (FileStream fs = File.OpenRead(zipPath))
                using (ICSharpCode.SharpZipLib.Zip.ZipFile zf = new ICSharpCode.SharpZipLib.Zip.ZipFile(fs))
                {
                    // The count includes directory entries, so progress is measured over all
                    // entries, not just files.
                    int totalEntries = (int)zf.Count;
                    int currentEntry = 0;
                    string destRoot = Path.GetFullPath(destDir);
                    // The trailing separator makes the containment check below reject a sibling
                    // folder whose name merely starts with the same characters, such as
                    // C:\x\GameOld for root C:\x\Game.
                    if (!destRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                        destRoot += Path.DirectorySeparatorChar;
                    }
                    string extractingMsg = GetStr("Розпакування файлів...", "Распаковка файлов...", "Extracting files...");

                    foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry zipEntry in zf)
                    {
                        // The counter advances before the directory check, so directory entries
                        // move progress but never trigger a report themselves.
                        currentEntry++;
                        if (!zipEntry.IsFile) continue;

                        string zipFileName = zipEntry.Name;

                        // Update UI status for each file
                        if (currentEntry % 10 == 0 || currentEntry == totalEntries)
                        {
                            // For 40 entries with the defaults, entry 20 gives 80 + (int)(0.5 *
                            // 15) = 87.
                            int fileProgress = progressStart + (int)(((double)currentEntry / totalEntries) * progressSpan);
                            UpdateStatus(extractingMsg, fileProgress, zipFileName);
                        }

                        byte[] buffer = new byte[8192];
                        using (Stream zipStream = zf.GetInputStream(zipEntry))
                        {
                            // GetFullPath resolves ".." segments, so an entry such as "../x.dll"
                            // lands outside destRoot and is skipped by the prefix check.
                            string destFilePath = Path.GetFullPath(Path.Combine(destRoot, zipFileName));
                            if (!destFilePath.StartsWith(destRoot, StringComparison.OrdinalIgnoreCase))
                            {
                                continue; // Entry resolves outside the destination folder
                            }

                            if (File.Exists(destFilePath))
                            {
                                // Keeps only existing files: a root-level settings.json and
                                // anything under Data; on a fresh install these entries are still
                                // written. The settings.json test matches the whole entry name, so
                                // nested settings.json files are overwritten.
                                if (zipFileName.Equals("settings.json", StringComparison.OrdinalIgnoreCase) ||
                                    zipFileName.StartsWith("Data/", StringComparison.OrdinalIgnoreCase) ||
                                    zipFileName.StartsWith("Data\\", StringComparison.OrdinalIgnoreCase))
                                {
                                    continue; // Skip overwriting user configs or saves
                                }
                            }

                            string? directoryName = Path.GetDirectoryName(destFilePath);
                            if (directoryName?.Length > 0)
                            {
                                Directory.CreateDirectory(directoryName);
                            }

                            // File.Create truncates an existing file, so every other entry
                            // replaces what was there.
                            using (FileStream streamWriter = File.Create(destFilePath))
                            {
                                ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(zipStream, streamWriter, buffer);
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Runs only when the executable exists after extraction. The shortcut is built by a hidden
        /// PowerShell process through the WScript.Shell COM object, and any failure is swallowed,
        /// leaving no shortcut.
        /// </summary>
        private void CreateShortcut()
        {
            try
            {
                var exePath = Path.Combine(_targetDir, "ZalroNex.exe");
                if (!File.Exists(exePath)) return;

                // Doubling single quotes keeps a path inside a PowerShell single-quoted string, so
                // a folder named it's becomes 'it''s'.
                string QuotePs(string value) => value.Replace("'", "''");

                // Create shortcut using powershell silently
                var psCmd = $"$s=(New-Object -COM WScript.Shell).CreateShortcut('{QuotePs(_shortcutPath)}');$s.TargetPath='{QuotePs(exePath)}';$s.WorkingDirectory='{QuotePs(_targetDir)}';$s.Save()";
                var psi = new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = $"-NoProfile -ExecutionPolicy Bypass -Command \"{psCmd}\"",
                    CreateNoWindow = true,
                    UseShellExecute = false
                };
                // Waits for PowerShell to finish so the shortcut exists before setup moves on;
                // Process.Start can return null, hence the null-conditional.
                Process.Start(psi)?.WaitForExit();
            }
            catch { }
        }

        /// <summary>
        /// Invoke is synchronous, so the background caller blocks until the UI has applied the
        /// status. An empty detail updates text and progress without adding a log line.
        /// </summary>
        private void UpdateStatus(string message, int progress, string detail = "")
        {
            Dispatcher.Invoke(() =>
            {
                StatusText.Text = message;
                SetupProgress.Value = progress;
                ProgressText.Text = $"{progress}%";

                if (!string.IsNullOrEmpty(detail))
                {
                    _logItems.Add(detail);
                    // Once the list reaches 1001 items the oldest is removed, so it holds at most
                    // 1000 lines.
                    if (_logItems.Count > 1000) // Limit to avoid memory growth
                    {
                        _logItems.RemoveAt(0);
                    }
                    DetailScroll.ScrollToBottom();
                }
            });
        }

        /// <summary>
        /// Starts the installed launcher from its own folder as working directory if it exists,
        /// then closes the installer in either case.
        /// </summary>
        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            var exePath = Path.Combine(_targetDir, "ZalroNex.exe");
            if (File.Exists(exePath))
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = exePath,
                    WorkingDirectory = _targetDir,
                    UseShellExecute = true
                });
            }
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Reads the server list and, for each server, downloads up to three archives into
        /// Instances/&lt;id&gt;/&lt;type&gt; one after another. An exception outside the per-asset
        /// handling, such as a failed list request, stops the remaining servers and is logged at
        /// 96%.
        /// </summary>
        private async Task FetchServerAssetsAsync()
        {
            try
            {
                string serversUrl = $"https://game-portal.example/wp-json/portal/v1/servers?nocache={Guid.NewGuid()}";
                using (var client = new HttpClient())
                {
                    var response = await client.GetStringAsync(serversUrl);
                    var payload = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(response);

                    // Only the value property of the payload is used; a missing value means no
                    // server assets and no error.
                    if (payload?.value != null)
                    {
                        string instanceDir = Path.Combine(_targetDir, "Instances");
                        if (!Directory.Exists(instanceDir)) Directory.CreateDirectory(instanceDir);

                        foreach (var server in payload.value)
                        {
                            string id = server.id;
                            string modsUrl = server.modsUrl;
                            string configUrl = server.configUrl;
                            string resourcepacksUrl = server.resourcepacksUrl;

                            // Null version fields default to "1.0.0", which is what gets recorded
                            // for that asset after a successful extraction.
                            string modsVersion = server.modsVersion ?? "1.0.0";
                            string configVersion = server.configVersion ?? "1.0.0";
                            string resourcepacksVersion = server.resourcepacksVersion ?? "1.0.0";

                            string serverRoot = Path.Combine(instanceDir, id);

                            // An empty or missing URL skips that asset type for this server.
                            if (!string.IsNullOrEmpty(modsUrl))
                            {
                                await DownloadAndExtractAssetAsync(id, "mods", modsUrl, modsVersion, serverRoot);
                            }

                            if (!string.IsNullOrEmpty(configUrl))
                            {
                                await DownloadAndExtractAssetAsync(id, "config", configUrl, configVersion, serverRoot);
                            }

                            if (!string.IsNullOrEmpty(resourcepacksUrl))
                            {
                                await DownloadAndExtractAssetAsync(id, "resourcepacks", resourcepacksUrl, resourcepacksVersion, serverRoot);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                UpdateStatus(GetStr("Помилка завантаження асетів: " + ex.Message, "Ошибка скачивания ассетов: " + ex.Message, "Error fetching assets: " + ex.Message), 96, ex.Message);
            }
        }

        /// <summary>
        /// Download and extraction both use progress 97 with a span of 0, so the bar stays still
        /// while the detail list logs sizes and file names. Failures are logged here and do not
        /// stop the caller's loop.
        /// </summary>
        private async Task DownloadAndExtractAssetAsync(string serverId, string fileType, string url, string version, string serverRoot)
        {
            string downloadMsg = GetStr($"Завантаження {fileType} для {serverId}...", $"Скачивание {fileType} для {serverId}...", $"Downloading {fileType} for {serverId}...");
            UpdateStatus(downloadMsg, 97, $"Downloading {url}");
            // The temp name combines server id and type, so each asset of each server gets its own
            // file.
            string tempZip = Path.Combine(Path.GetTempPath(), $"{serverId}_{fileType}.zip");
            try
            {
                await DownloadFileAsync(url, tempZip, downloadMsg, 97, 0);

                string destDir = Path.Combine(serverRoot, fileType);
                if (!Directory.Exists(destDir)) Directory.CreateDirectory(destDir);

                await ExtractZipAsync(tempZip, destDir, 97, 0);

                // Reached only after extraction finishes, so a failed download or extraction never
                // records the version.
                Managers.VersionManager.Instance.SetVersion(serverId, fileType, version);
            }
            catch (Exception ex)
            {
                UpdateStatus($"Failed {serverId} {fileType}: {ex.Message}", 98, ex.Message);
            }
            finally
            {
                // Runs on success and failure alike, so the temp archive is removed either way.
                if (File.Exists(tempZip)) File.Delete(tempZip);
            }
        }
    }
}
