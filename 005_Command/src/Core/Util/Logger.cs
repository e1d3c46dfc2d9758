/*
 * Points the log4net file appenders at the toolbar's log directory and gives each run its own log
 * file name. Configure chooses between two naming schemes. During playback with a VUID other than
 * "1", the file name gets a _PLAYBACK_ marker followed by the VUID. Otherwise SetupLog runs: it
 * loads the optional log4net config file, moves the appenders to the log folder, prunes old log
 * files and appends the process ID. All steps work on the shared log4net repository, so each
 * renaming step starts from the file names left by the previous one.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using log4net;
using log4net.Config;
using log4net.Repository;
using log4net.Repository.Hierarchy;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Util
{
    public class Logger
    {
        private static bool _isInitialized = false;
        /// <summary>
        /// Logger for this class; after the process-ID renaming it records the browser version into
        /// the new file.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(typeof(Logger));
        /// <summary>
        /// File name of the optional XML configuration, looked up inside the log directory.
        /// </summary>
        private const string _configPath = "OpenScriptToolbar.log4net";
        /// <summary>
        /// Separates the base log name from the VUID in playback file names. ChangeLogFolder also
        /// uses it to cut a previous playback suffix off.
        /// </summary>
        private const string _playbackNotation = "_PLAYBACK_";
        /// <summary>
        /// Upper bound on how many matching log files CleanOldLogFiles keeps, counting the one
        /// about to be created.
        /// </summary>
        private const int _maxCountOfFiles = 20;

        /// <summary>
        /// IEManager must already know whether it is playbacking and what its VUID is, since both
        /// decide which naming scheme runs.
        /// </summary>
        public static void Configure()
        {
            // just align only when playbacking
            if (IEManager.IsPlaybacking && !IEManager.Instance.VUID.Equals("1"))
            {
                // No configuration file is read on this path, so the appenders keep their current
                // setup apart from the file name. Example: OpenScriptToolbar.log with VUID 3
                // becomes OpenScriptToolbar_PLAYBACK_3.log in the log directory.
                CreateLogByVUID();
            }
            else
            {
                SetupLog();
            }
        }

        /// <summary>
        /// Order matters. Configuration is loaded first so the appenders to rename exist, pruning
        /// runs before the new file is activated, and the process ID is appended last to the name
        /// ChangeLogFolder produced.
        /// </summary>
        public static void SetupLog()
        {
            SetupSingleLogConfiguration();
            CleanOldLogFiles();
            CreateLogByProcessID();
        }

        private static void SetupSingleLogConfiguration()
        {
            string logFileDirectory = FileUtil.GetLogFileDirectory();
            // The trailing separator is needed because the config file name is concatenated
            // directly onto this path below.
            if (!logFileDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                logFileDirectory += Path.DirectorySeparatorChar;
            }

            string configFileAbsPath = Path.GetFullPath(logFileDirectory);

            FileInfo fileInfo = new FileInfo(configFileAbsPath + _configPath);
            // If the file is missing, log4net keeps whatever configuration is already in place and
            // only the folder change below applies.
            if (fileInfo.Exists)
                XmlConfigurator.Configure(fileInfo);

            ChangeLogFolder(logFileDirectory);
        }

        /// <summary>
        /// Change Log Folder
        /// </summary>
        private static void ChangeLogFolder(string directory)
        {
            // Each file appender keeps its name and extension but moves to directory. A playback
            // suffix from an earlier run is cut at the marker, so "Toolbar_PLAYBACK_4.log" becomes
            // "Toolbar.log".
            Hierarchy h = LogManager.GetRepository() as Hierarchy;
            foreach (log4net.Appender.IAppender a in h.GetAppenders())
            {
                if (a is log4net.Appender.FileAppender)
                {
                    log4net.Appender.FileAppender fileAppender = a as log4net.Appender.FileAppender;
                    string directoryAppending = directory;
                    string fileNameAppending = Path.GetFileNameWithoutExtension(fileAppender.File);
                    if (fileNameAppending.Contains(_playbackNotation)) fileNameAppending = fileNameAppending.Substring(0, fileNameAppending.IndexOf(_playbackNotation));

                    string fileExtensionAppending = Path.GetExtension(fileAppender.File);

                    string newFileName = new StringBuilder().Append(directoryAppending)
                         .Append(Path.DirectorySeparatorChar)
                        .Append(fileNameAppending)
                        .Append(fileExtensionAppending)
                        .ToString();

                    fileAppender.File = newFileName;
                    // Assigning File alone does not reopen the file; log4net switches to the new
                    // path only in ActivateOptions.
                    fileAppender.ActivateOptions();

                }
            }
        }

        /// <summary>
        /// Renames every file appender in the log directory so that playback instances with
        /// different VUIDs write to separate files.
        /// </summary>
        private static void CreateLogByVUID()
        {
            string logFileDirectory = FileUtil.GetLogFileDirectory();
            Hierarchy h = LogManager.GetRepository() as Hierarchy;
            foreach (log4net.Appender.IAppender a in h.GetAppenders())
            {
                if (a is log4net.Appender.FileAppender)
                {
                    log4net.Appender.FileAppender fileAppender = a as log4net.Appender.FileAppender;
                    string directoryAppending = logFileDirectory;
                    string fileNameAppending = Path.GetFileNameWithoutExtension(fileAppender.File);
                    string fileExtensionAppending = Path.GetExtension(fileAppender.File);
                    string newFileName;

                    // The name already carries a playback suffix, so everything after the marker
                    // is replaced by the current VUID. For example, "Toolbar_PLAYBACK_2" with VUID
                    // 5 becomes "Toolbar_PLAYBACK_5", so repeated calls do not stack suffixes.
                    if (fileNameAppending.Contains(_playbackNotation))
                    {
                        newFileName = new StringBuilder().Append(directoryAppending)
                            .Append(Path.DirectorySeparatorChar)
                            .Append(fileNameAppending)
                            .ToString();

                        newFileName = new StringBuilder().Append(newFileName.Substring(0, newFileName.IndexOf(_playbackNotation) + _playbackNotation.Length))
                            .Append(IEManager.Instance.VUID)
                            .Append(fileExtensionAppending)
                            .ToString();
                    }
                    else
                    {
                        // First playback rename: the marker and the VUID are appended to the bare
                        // name.
                        newFileName = new StringBuilder().Append(directoryAppending)
                            .Append(Path.DirectorySeparatorChar)
                            .Append(fileNameAppending)
                            .Append(_playbackNotation)
                            .Append(IEManager.Instance.VUID)
                            .Append(fileExtensionAppending)
                            .ToString();
                    }

                    fileAppender.File = newFileName;
                    fileAppender.ActivateOptions();

                }
            }
        }

        /// <summary>
        /// Appends the current process ID to each file appender's name so that concurrent processes
        /// write to separate files.
        /// </summary>
        private static void CreateLogByProcessID()
        {
            string logFileDirectory = FileUtil.GetLogFileDirectory();
            Hierarchy h = LogManager.GetRepository() as Hierarchy;
            foreach (log4net.Appender.IAppender a in h.GetAppenders())
            {
                if (a is log4net.Appender.FileAppender)
                {
                    log4net.Appender.FileAppender fileAppender = a as log4net.Appender.FileAppender;
                    string directoryAppending = logFileDirectory;
                    string fileNameAppending = Path.GetFileNameWithoutExtension(fileAppender.File);
                    string fileExtensionAppending = Path.GetExtension(fileAppender.File);
                    int processID = System.Diagnostics.Process.GetCurrentProcess().Id;
                    string processIDStr = "";

                    // Contains is a substring test: if the PID digits already appear anywhere in
                    // the name, the file is only moved into the log directory. A second call
                    // therefore leaves "Toolbar4120.log" as it is instead of producing
                    // "Toolbar41204120.log".
                    if (fileNameAppending.Contains(processID.ToString()))
                    {
                        processIDStr = new StringBuilder().Append(directoryAppending)
                                 .Append(Path.DirectorySeparatorChar)
                                .Append(fileNameAppending)
                                .Append(fileExtensionAppending)
                                .ToString();
                    }
                    else
                    {
                        processIDStr = new StringBuilder().Append(directoryAppending)
                            .Append(Path.DirectorySeparatorChar)
                            .Append(fileNameAppending)
                            .Append(processID.ToString())
                            .Append(fileExtensionAppending)
                            .ToString();
                    }

                    fileAppender.File = processIDStr;
                    fileAppender.ActivateOptions();
                }
            }

            // version
            _logger.Info("BrowserVersion:" + BrowserUtil.GetBrowserVersion());
        }

        /// <summary>
        /// Deletes surplus files in the assembly directory whose names start with an appender's
        /// base name.
        /// </summary>
        private static void CleanOldLogFiles()
        {
            string rootDir = FileUtil.GetAssemblyDirectory();
            Hierarchy h = LogManager.GetRepository() as Hierarchy;
            foreach (log4net.Appender.IAppender a in h.GetAppenders())
            {
                if (a is log4net.Appender.FileAppender)
                {
                    log4net.Appender.FileAppender fileAppender = a as log4net.Appender.FileAppender;
                    string directory = rootDir;
                    string fileName = Path.GetFileNameWithoutExtension(fileAppender.File);

                    //Get all files in the log directory who matched the current logfilename(without extension)
                    string[] fileList = Directory.GetFiles(rootDir, fileName + "*");

                    // Deletion proceeds from the start of the array in the order
                    // FileUtil.SortFilesByCreationTime leaves it.
                    FileUtil.SortFilesByCreationTime(fileList);

                    ///Computer how many files must be deleted.
                    if (fileList.Length < _maxCountOfFiles)
                    {
                        // With fewer than 20 matches the whole method returns, including for any
                        // appenders not yet visited.
                        return;
                    }
                    else
                    {
                        // Example: 23 matching files gives 23 - 20 + 1 = 4 deletions, leaving 19
                        // so the next log file makes 20.
                        int deleteFilesCount = fileList.Length - _maxCountOfFiles + 1;
                        int index = 0;
                        // A failed delete raises deleteFilesCount, so the next file in the list is
                        // tried in its place. The index bound stops the loop at the end of the
                        // array even when many deletions fail.
                        while (index < deleteFilesCount && index < fileList.Length)
                        {
                            try
                            {
                                FileUtil.DeleteFile(fileList[index]);
                            }
                            catch (Exception)
                            {
                                //delete file failed, delete another oldest file
                                deleteFilesCount++;
                            }
                            index++;
                        }
                    }

                }
            }
        }
    }
}
