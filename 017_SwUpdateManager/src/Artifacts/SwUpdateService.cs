/*
 * Checks the update server for a newer build, downloads and unpacks its zip, and launches the
 * unpacked file as an installer, reporting progress through OnArtifactEvent. SetupUpdateAsync
 * drives the sequence. CheckAndDownloadInstallerAsync compares the configured version with the
 * server's active version and returns an extracted file path, or an empty string when nothing was
 * extracted. RunInstaller starts that path and waits for it to exit. Events are raised in the
 * order Check, then Download or NoUpdateAvailbale, then Install and Completed; Error is raised
 * instead when any step throws.
 */
using DALVIRA.Abstraction;
using DALVIRA.SoftwareManager.Abstractions;
using NLog;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using SwUpdateManager.SwUpdateArtifacts;
using SwUpdateManager.SwUpdateArtifacts.Events;
using SwUpdateManager.SwUpdateArtifacts.Options;

namespace SwUpdateManager.Artifacts
{
    /// <summary>
    /// Artifact the manager hands out under type "sw_update" and id "sw_update_service"; it holds
    /// the API client and options it was built with.
    /// </summary>
    public class SwUpdateService : IArtifact
    {
        private SwUpdateManager m_Manager;
        
        private UpdateAPIClient _apiClient;
        private UpdateServiceOptions _updServiceOptions;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        public string Type => "sw_update";
        public string ID => "sw_update_service";

        public string Parameter
        {
            get
            {
                return "";
            }
        }

        public event EventHandler OnArtifactEvent;

        public SwUpdateService(UpdateAPIClient apiClient, UpdateServiceOptions updServiceOptions, SwUpdateManager manager = null)
        {
            _apiClient = apiClient;
            _updServiceOptions = updServiceOptions;
            this.m_Manager = manager;
        }

        /// <summary>
        /// Marked so the manager framework exposes it as an artifact method. It runs check,
        /// download and install in order and lets no exception escape, returning Error instead.
        /// </summary>
        [SWManagerMethod]
        public async Task<UpdateResult> SetupUpdateAsync()
        {
            _logger.Info("SetupUpdateAsync(): start");
            // Stays NoUpdateAvailbale when the check returns an empty path, which happens when the
            // versions are equal or the archive had no entries to extract.
            var updRes = UpdateResult.NoUpdateAvailbale;
            try
            {
                var installerPath = await CheckAndDownloadInstallerAsync();
                if (!string.IsNullOrEmpty(installerPath))
                {
                    RunInstaller(installerPath);
                    updRes = UpdateResult.Completed;
                }
            }
            catch (System.Exception ex)
            {
                // Any exception from the API client, from extraction or from starting the process
                // lands here. Subscribers get a generic Error event, while the details go only to
                // the log.
                updRes = UpdateResult.Error;
                OnArtifactEvent?.Invoke(this, new UpdateEvent {  Status = UpdateStatus.Error, Message= "Update Failed. Please, try later again."});
                _logger.Error($"SetupUpdateAsync(): {ex.Message}, StackTrace: {ex.StackTrace}");
            }
            _logger.Info($"SetupUpdateAsync(): UpdateResult={updRes}");
            return updRes;
        }

        public async Task<string> CheckAndDownloadInstallerAsync()
        {
            _logger.Info("CheckAndDownloadInstallerAsync()");
            OnArtifactEvent?.Invoke(this, new UpdateEvent {  Status = UpdateStatus.Check, Message="Check For Update..."});

            string installerPath = "";
            string currentVersion = _updServiceOptions.Version;
            // The software id "phase" is fixed here and is reused for the download request below.
            string lastVersion = await _apiClient.GetActiveVersionAsync("phase");
            _logger.Info($"CheckAndDownloadInstallerAsync(): currentVersion={currentVersion}, lastVersion={lastVersion}");
            // This is a plain ordinal string comparison, not a version ordering: any difference
            // triggers a download, such as configured "1.0" against server "1.0.0", or a server
            // version older than the local one.
            if (currentVersion != lastVersion)
            {
                _logger.Info($"CheckAndDownloadInstallerAsync(): download lastVersion={lastVersion}");
                OnArtifactEvent?.Invoke(this, new UpdateEvent {  Status = UpdateStatus.Download, Message="Downloading Update..."});
                var zipPath = await _apiClient.DownloadSwAsync("phase", lastVersion);

                _logger.Info($"CheckAndDownloadInstallerAsync(): unzip zipPath={zipPath}");
                var unzipFolderName = Path.GetFileNameWithoutExtension(zipPath);
                // For zipPath <download folder>/phase/2.0/phase_2.0.zip the archive is unpacked
                // into the folder <download folder>/phase/2.0/phase_2.0, next to the zip.
                string pathToNewFolder = Path.Combine(Path.GetDirectoryName(zipPath), unzipFolderName);
                Directory.CreateDirectory(pathToNewFolder);
                string destinationRoot = Path.GetFullPath(pathToNewFolder);
                // The trailing separator makes the prefix check below match whole folder names, so
                // a neighbouring folder such as phase_2.0x does not count as inside phase_2.0.
                if (!destinationRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    destinationRoot += Path.DirectorySeparatorChar;
                }
            
                using (ZipArchive zipArchive = System.IO.Compression.ZipFile.OpenRead(zipPath))
                {
                    foreach (ZipArchiveEntry entry in zipArchive.Entries)
                    {
                        // GetFullPath collapses any .. segments in the entry name before the
                        // containment check. An entry resolving outside the folder aborts the
                        // whole extraction with IOException, which SetupUpdateAsync turns into
                        // Error.
                        string destinationPath = Path.GetFullPath(Path.Combine(pathToNewFolder, entry.FullName));
                        if (!destinationPath.StartsWith(destinationRoot, StringComparison.OrdinalIgnoreCase))
                        {
                            throw new IOException($"Zip entry is outside the target folder: {entry.FullName}");
                        }
                        // The true flag overwrites files left from an earlier run of the same
                        // version.
                        entry.ExtractToFile(destinationPath, true);
                        // Each entry replaces the previous value, so the returned installer is the
                        // last entry in archive order; for entries readme.txt then setup.exe it is
                        // the setup.exe path.
                        installerPath = destinationPath;
                    }
                }
                _logger.Info($"CheckAndDownloadInstallerAsync(): unzip is done");

            }
            else
            {
                OnArtifactEvent?.Invoke(this, new UpdateEvent {  Status = UpdateStatus.NoUpdateAvailbale, Message="Currently No Updates Available."});
            }
                
            _logger.Info($"CheckAndDownloadInstallerAsync(): installerPath={installerPath}");

            return installerPath;
        }

        public void RunInstaller(string installerPath)
        {
            _logger.Info($"RunInstaller(): installerPath={installerPath}");
            OnArtifactEvent?.Invoke(this, new UpdateEvent { Status = UpdateStatus.Install, Message = "Installing Update..." });
            ProcessStartInfo processStartInfo = new ProcessStartInfo(installerPath);
            // With shell execute the operating system opens the path through its file association,
            // so the launched file need not be an executable itself.
            processStartInfo.UseShellExecute = true;
            using (Process process = Process.Start(processStartInfo))
            {
                // Blocks the calling thread until the installer exits; Completed is raised
                // afterwards whatever the exit code.
                process.WaitForExit();
                _logger.Info($"RunInstaller(): exit");
                OnArtifactEvent?.Invoke(this, new UpdateEvent { Status = UpdateStatus.Completed, Message = "Update Is Completed."});
            }
        }
    }
}
