/*
 * Gives small file helpers: UTF-8 string and key=value property writers, a property reader,
 * pattern-based deletion, lookup of the assembly and log folders, and in-place sorting of file
 * paths by name, time or size. BrowserUtil.SaveObjectTree calls SaveStringToFile. The property
 * writer and reader use the same "key=value" line format, so a file written by one can be read by
 * the other. The sort helpers delegate to the nested FileComparer, which re-reads file metadata on
 * every comparison.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.Settings;
using System.Text;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Util
{
    class FileUtil
    {
        private static ILog _logger = LogManager.GetLogger(typeof(FileUtil));

        /// <summary>
        /// Save to file.
        /// </summary>
        /// <param name="content"></param>
        /// <param name="filePath"></param>
        public static void SaveStringToFile(string content, string filePath, bool isAppend)
        {
            // FileMode.Create truncates an existing file when not appending; otherwise
            // FileMode.Append writes at the end and creates the file if it is missing.
            FileStream file = null;
            // if existed, just create, overide the content in this file
            if (System.IO.File.Exists(filePath)
                &&
                !isAppend)
            {
                file = new FileStream(filePath, FileMode.Create);
            }
            else
            {
                file = new FileStream(filePath, FileMode.Append);
            }

            // Encoding.UTF8.GetBytes emits no byte-order mark, so the file holds only the content
            // bytes.
            byte[] bytes = Encoding.UTF8.GetBytes(content);
            file.Write(bytes, 0, bytes.Length);
            file.Close();
            file = null;
        }

        /// <summary>
        /// Saves the properities.
        /// </summary>
        /// <param name="properties">The key-value list</param>
        /// <param name="propertiesFile">The properties file</param>
        public static void SaveProperities(Dictionary<string, string> properties, FileStream propertiesFile)
        {
            // Writes one "key=value" line per entry at the stream's current position. It does not
            // flush or close the stream, which stays with the caller. Null or empty input writes
            // nothing.
            if (null == properties || properties.Count == 0 || null == propertiesFile) return;

            //store properities
            Byte[] info = null;
            Dictionary<string, string>.KeyCollection keys = properties.Keys;
            StringBuilder strBuilder;
            foreach (string key in keys)
            {
                strBuilder = new StringBuilder();
                strBuilder.Append(key);
                strBuilder.Append("=");
                strBuilder.Append(properties[key]);
                strBuilder.Append(Environment.NewLine);
                info = System.Text.Encoding.UTF8.GetBytes(strBuilder.ToString());
                propertiesFile.Write(info, 0, info.Length);
            }
        }
        /// <summary>
        /// Loads the properties.
        /// </summary>
        /// <param name="filePath">The file path</param>
        /// <returns>The key-value list in properities file</returns>
        public static Dictionary<string, string> LoadProperties(string filePath)
        {
            // A missing file gives an empty dictionary.
            Dictionary<string, string> propertiesDictionary = new Dictionary<string, string>();
            if (System.IO.File.Exists(filePath))
            {
                foreach (string line in System.IO.File.ReadAllLines(filePath))
                {
                    if (null == line)
                        continue;

                    // split the file, file format: key data=value data  
                    string[] pair = line.Split(new char[] { '=' }, 2);
                    // Splitting at the first '=' only keeps later '=' in the value: "url=a=b"
                    // gives key "url" and value "a=b". Lines with no '=' are skipped, and keys and
                    // values are not trimmed.
                    if (pair.Length == 2)
                    {
                        string key = pair[0];
                        string value = pair[1];
                        // Dictionary.Add throws ArgumentException if a key appears on more than
                        // one line.
                        propertiesDictionary.Add(key, value);
                    }
                }
            }
            return propertiesDictionary;
        }
        /// <summary>
        /// Deletes the file.
        /// </summary>
        /// <param name="propFilePath">The prop file path.</param>
        public static void DeleteFile(String propFilePath)
        {
            // A null or nonexistent path is a no-op.
            if (propFilePath != null && System.IO.File.Exists(propFilePath))
            {
                System.IO.File.Delete(propFilePath);
            }
        }
        /// <summary>
        /// Deletes the files.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="pattern">The pattern.</param>
        public static void DeleteFiles(String folder, String pattern)
        {
            if (folder != null)
            {
                // Directory.GetFiles matches pattern in folder only, without subfolders.
                String[] allFiles = System.IO.Directory.GetFiles(folder, pattern);
                if (allFiles != null)
                {
                    foreach (String file in allFiles)
                        DeleteFile(file);
                }
            }
        }
        /// <summary>
        /// Get the directory of the assembly, i.e. the path where the assembly is. 
        /// </summary>
        /// <returns></returns>
        public static string GetAssemblyDirectory()
        {
            // Location is the path of the file this assembly was loaded from.
            string assemblyFullName = Assembly.GetAssembly(new FileUtil().GetType()).Location;
            string assemblyDirectory = Path.GetDirectoryName(assemblyFullName);
            return assemblyDirectory;
        }

        /// <summary>
        /// Get the log path of the assembly.
        /// </summary>
        /// <returns></returns>
        public static string GetLogFileDirectory()
        {
            // The assembly folder is replaced by LogInfoSettings.LogPath only when logging is
            // enabled, a path is set and the BHO is in PLAYBACK status.
            string assemblyDirectory = GetAssemblyDirectory();
            //Set log path to session result folder.
            if (LogInfoSettings.LogLevel != LogInfoSettings.LogLevels.NONE &&
                !LogInfoSettings.LogPath.Equals("") &&
                IEManager.Status == IEManager.BHOStatus.PLAYBACK)
            {
                assemblyDirectory = LogInfoSettings.LogPath;
                _logger.Debug("Log path changed into session result folder.");
            }

            return assemblyDirectory;
        }

        public static void SortFilesByCreationTime(string[] files)
        {
            IComparer compare = new FileComparer(FileComparer.CompareBy.CreationTime);
            // Sorts the array in place in ascending creation time.
            Array.Sort(files, compare);
        }

        public static void SortFilesBy(string[] files, FileComparer.CompareBy compareBy)
        {
            IComparer compare = new FileComparer(compareBy);
            Array.Sort(files, compare);
        }

        public class FileComparer : IComparer
        {
            /// <summary>
            /// Defaults to comparing by name when built with the parameterless constructor.
            /// </summary>
            private int _CompareBy = (int)CompareBy.Name;
            public FileComparer()
            {
            }

            public FileComparer(CompareBy compareBy)
            {
                _CompareBy = (int)compareBy;
            }

            /// <summary>
            /// Builds FileInfo from each argument's ToString, so elements are expected to be paths.
            /// Time fields compare ascending, size compares by the length difference cast to int,
            /// and any other mode uses case-insensitive name order.
            /// </summary>
            int IComparer.Compare(object x, object y)
            {
                int compareResult = 0;

                FileInfo fileInfo1 = new FileInfo(x.ToString());
                FileInfo fileInfo2 = new FileInfo(y.ToString());

                switch (_CompareBy)
                {
                    case (int)CompareBy.LastWriteTime:
                        compareResult = DateTime.Compare(fileInfo1.LastWriteTime, fileInfo2.LastWriteTime);
                        break;
                    case (int)CompareBy.CreationTime:
                        compareResult = DateTime.Compare(fileInfo1.CreationTime, fileInfo2.CreationTime);
                        break;
                    case (int)CompareBy.LastAccessTime:
                        compareResult = DateTime.Compare(fileInfo1.LastAccessTime, fileInfo2.LastAccessTime);
                        break;
                    case (int)CompareBy.FileSize:
                        compareResult = Convert.ToInt32(fileInfo1.Length - fileInfo2.Length);
                        break;
                    case (int)CompareBy.Name:
                    default:
                        compareResult = new CaseInsensitiveComparer().Compare(fileInfo1.Name, fileInfo2.Name);
                        break;
                }
                return compareResult;
            }

            /// <summary>
            /// Numbered 0 to 4 in declaration order; the comparer stores the value as an int.
            /// </summary>
            public enum CompareBy : int
            {
                Name = 0,
                LastWriteTime,
                CreationTime,
                LastAccessTime,
                FileSize
            }
        }
    }
}
