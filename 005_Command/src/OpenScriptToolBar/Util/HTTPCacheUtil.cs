/*
 * SCRIPT: HTTPCacheUtil
 *
 * NOTES: This file contains a useful utilities for HTTP cache operations. 
 */
using System;
using System.Runtime.InteropServices;
using log4net;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Util
{
    /// <summary>
    /// Deletes entries from the current user's WinINet URL cache through P/Invoke. It works on
    /// either temporary-file entries, walked cache group by cache group, or cookie entries, and can
    /// be limited to source URLs that contain a given text.
    /// </summary>
    class HTTPCacheUtil
    {
        /// <summary>
        /// Starts enumerating cache groups and writes the first group ID into lpGroupId. On failure
        /// it returns IntPtr.Zero, and because SetLastError is true the reason can be read with
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport(@"wininet",
            SetLastError = true,
            CharSet = CharSet.Auto,
             CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr FindFirstUrlCacheGroup(
            int dwFlags,
            int dwFilter,
            IntPtr lpSearchCondition,
            int dwSearchCondition,
            ref long lpGroupId,
            IntPtr lpReserved);

        /// <summary>
        /// Advances the group enumeration opened by FindFirstUrlCacheGroup and writes the next
        /// group ID, returning false once the call fails, including when no group is left.
        /// </summary>
        [DllImport(@"wininet",
            SetLastError = true,
            CharSet = CharSet.Auto, 
            CallingConvention = CallingConvention.StdCall)]
        private static extern bool FindNextUrlCacheGroup(
            IntPtr hFind,
            ref long lpGroupId,
            IntPtr lpReserved);

        [DllImport(@"wininet",
            SetLastError = true,
            CharSet = CharSet.Auto,
            CallingConvention = CallingConvention.StdCall)]
        private static extern bool DeleteUrlCacheGroup(
            long GroupId,
            int dwFlags,
            IntPtr lpReserved);

        /// <summary>
        /// The explicit ANSI entry point fills the buffer with ANSI strings, which is why entry
        /// names are read with Marshal.PtrToStringAnsi. Passing IntPtr.Zero as the buffer with a
        /// size of 0 makes the call report the byte count it needs through the ref size.
        /// </summary>
        [DllImport(@"wininet",
            EntryPoint = "FindFirstUrlCacheEntryA",
            SetLastError = true,
            CharSet = CharSet.Auto,
             CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr FindFirstUrlCacheEntry(
            [MarshalAs(UnmanagedType.LPTStr)] String lpszUrlSearchPattern,
            IntPtr lpFirstCacheEntryInfo,
            ref int lpdwFirstCacheEntryInfoBufferSize);

        /// <summary>
        /// Fills the caller's buffer with the next entry. When the buffer is too small it returns
        /// false and writes the required size into the ref argument, which callers use to grow the
        /// buffer and try again.
        /// </summary>
        [DllImport(@"wininet",
            EntryPoint = "FindNextUrlCacheEntryA",
            SetLastError = true,
            CharSet = CharSet.Auto,
             CallingConvention = CallingConvention.StdCall)]
        private static extern bool FindNextUrlCacheEntry(
            IntPtr hFind,
            IntPtr lpNextCacheEntryInfo,
            ref int lpdwNextCacheEntryInfoBufferSize);        

        /// <summary>
        /// Takes the URL as a raw pointer, so the ANSI name already inside an enumeration buffer
        /// can be handed back unchanged without marshaling a managed string.
        /// </summary>
        [DllImport(@"wininet",
             EntryPoint = "DeleteUrlCacheEntryA",
            SetLastError = true,
            CharSet = CharSet.Auto,
            CallingConvention = CallingConvention.StdCall)]
        private static extern bool DeleteUrlCacheEntry(IntPtr lpszUrlName);        

        /// <summary>
        /// Extended enumeration that can restrict results to one cache group and an entry-type
        /// filter. With GroupId 0 it enumerates the entries that belong to no group.
        /// </summary>
        [DllImport("wininet", EntryPoint = "FindFirstUrlCacheEntryExA", SetLastError = true, CharSet = CharSet.Auto,
            CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr FindFirstUrlCacheEntryEx(
            string lpszUrlSearchPattern,
            uint dwFlags,
            uint dwFilter,
            long GroupId,
            IntPtr lpFirstCacheEntryInfo,
            ref int lpdwFirstCacheEntryInfoBufferSize, IntPtr lpGroupAttributes,
            IntPtr pcbGroupAttributes, IntPtr lpReserved);

        /// <summary>
        /// Counterpart of FindNextUrlCacheEntry for a handle from FindFirstUrlCacheEntryEx, with
        /// the same too-small-buffer behavior.
        /// </summary>
        [DllImport("wininet", EntryPoint = "FindNextUrlCacheEntryExA", SetLastError = true, CharSet = CharSet.Auto,
            CallingConvention = CallingConvention.StdCall)]
        public static extern bool FindNextUrlCacheEntryEx(
            IntPtr hEnumHandle, IntPtr lpNextCacheEntryInfo,
            ref int lpdwFirstCacheEntryInfoBufferSize, IntPtr lpGroupAttributes,
            IntPtr pcbGroupAttributes, IntPtr lpReserved);

        /// <summary>
        /// Closes handles from both entry-enumeration families; each Delete method calls it once
        /// after its loop.
        /// </summary>
        [DllImport("wininet", EntryPoint = "FindCloseUrlCache", SetLastError = true, CharSet = CharSet.Auto,
            CallingConvention = CallingConvention.StdCall)]
        public static extern bool FindCloseUrlCache(IntPtr hEnumHandle);

        /// <summary>
        /// Bit flags compared with INTERNET_CACHE_ENTRY_INFOA.CacheEntryType. Several combine two
        /// bits; for example, NORMAL_CACHE_ENTRY is 0x00000001 | 0x00200000 = 0x00200001, and it is
        /// the dwFilter passed by DeleteFiles.
        /// </summary>
        private const uint NORMAL_CACHE_ENTRY = 0x00000001 | 0x00200000;
        private const uint EDITED_CACHE_ENTRY = 0x00000008;
        private const uint TRACK_OFFLINE_CACHE_ENTRY = 0x00000010;
        private const uint TRACK_ONLINE_CACHE_ENTRY = 0x00000020;
        private const uint STICKY_CACHE_ENTRY = 0x00000040;
        private const uint SPARSE_CACHE_ENTRY = 0x00010000;
        /// <summary>
        /// DeleteCookieFile compares CacheEntryType to this value with ==. Only entries whose type
        /// is exactly 0x00100001 are deleted, so an entry that carries any extra flag bit is passed
        /// over.
        /// </summary>
        private const uint COOKIE_CACHE_ENTRY = 0x00100000 | 0x00000001;
        private const uint URLHISTORY_CACHE_ENTRY = 0x00200000;
        private const uint URLCACHE_FIND_DEFAULT_FILTER = NORMAL_CACHE_ENTRY | COOKIE_CACHE_ENTRY | URLHISTORY_CACHE_ENTRY | TRACK_OFFLINE_CACHE_ENTRY | TRACK_ONLINE_CACHE_ENTRY | STICKY_CACHE_ENTRY;

        /// <summary>
        /// Passed as the flags argument of FindFirstUrlCacheGroup so that groups are searched
        /// without restriction.
        /// </summary>
        private const int CACHEGROUP_SEARCH_ALL = 0x0;
        private const int CACHEGROUP_FLAG_FLUSHURL_ONDELETE = 0x2;

        private const int ERROR_FILE_NOT_FOUND = 0x2;
        /// <summary>
        /// Win32 code that marks the end of an enumeration. It is checked after a failed find call
        /// to tell "nothing left" apart from other failures.
        /// </summary>
        private const int ERROR_NO_MORE_ITEMS = 259;

        private static readonly ILog _logger = LogManager.GetLogger(typeof(HTTPCacheUtil));        

        /// <summary>
        /// Specifies information about an entry in the Internet cache. 
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 80)]
        private struct INTERNET_CACHE_ENTRY_INFOA
        {
            /// <summary>
            /// Size of the structure.
            /// </summary>
            [FieldOffset(0)]
            public uint dwStructSize;

            /// <summary>
            /// Address of the string that contains the source name of the cache entry.
            /// </summary>
            [FieldOffset(4)]
            public IntPtr lpszSourceUrlName;

            /// <summary>
            /// Address of the string that contains the local file name of the cache entry.
            /// </summary>
            [FieldOffset(8)]
            public IntPtr lpszLocalFileName;

            /// <summary>
            /// Type of the cache entry.
            /// </summary>
            [FieldOffset(12)]
            public uint CacheEntryType;

            /// <summary>
            /// Count of the number of times the file has been used.
            /// </summary>
            [FieldOffset(16)]
            public uint dwUseCount;

            /// <summary>
            /// Count of the number of hits on the file (not used)
            /// </summary>
            [FieldOffset(20)]
            public uint dwHitRate;

            /// <summary>
            /// Low-order DWORD of the file size, 
            /// </summary>
            [FieldOffset(24)]
            public uint dwSizeLow;

            /// <summary>
            /// High-order DWORD of the file size
            /// </summary>
            [FieldOffset(28)]
            public uint dwSizeHigh;

            /// <summary>
            /// Last modified time.
            /// </summary>
            [FieldOffset(32)]
            public FILETIME LastModifiedTime;

            [FieldOffset(40)]
            public FILETIME ExpireTime;

            [FieldOffset(48)]
            public FILETIME LastAccessTime;

            [FieldOffset(56)]
            public FILETIME LastSyncTime;

            /// <summary>
            /// These offsets and the ones above give every IntPtr four bytes (lpszSourceUrlName at
            /// 4, lpszLocalFileName at 8). The 80-byte layout therefore lines up with the native
            /// structure only in a 32-bit process.
            /// </summary>
            [FieldOffset(64)]
            public IntPtr lpHeaderInfo;

            [FieldOffset(68)]
            public uint dwHeaderInfoSize;

            [FieldOffset(72)]
            public IntPtr lpszFileExtension;

            /// <summary>
            /// dwReserved and dwExemptDelta share offset 76, mirroring the union at the end of the
            /// native structure, so both read the same four bytes.
            /// </summary>
            [FieldOffset(76)]
            public uint dwReserved;

            [FieldOffset(76)]
            public uint dwExemptDelta;
        }

        /// <summary>
        /// Selects the branch CleanCache takes: TEMPFILE walks cache groups with DeleteFiles, and
        /// COOKIE calls DeleteCookieFile.
        /// </summary>
        public enum CacheType
        {
            COOKIE,
            TEMPFILE
        }

        /// <summary>
        /// Delete the current user's specified cache.
        /// </summary>
        /// <param name="type">Cache type to be deleted.</param>
        /// <param name="domainName">If this is present.Only cache items which contain this will be deleted.</param>
        public static void CleanCache(CacheType type, string domainName)
        {
            Int64 groupID = 0;
            IntPtr ptrGroupEntry = IntPtr.Zero;
            bool del = false;

            if (type == CacheType.TEMPFILE)
            {
                ptrGroupEntry = FindFirstUrlCacheGroup(CACHEGROUP_SEARCH_ALL, 0, IntPtr.Zero, 0, ref groupID, IntPtr.Zero);

                // An empty group list returns at once, which also skips the pass over ungrouped
                // entries at the end.
                if (ptrGroupEntry == IntPtr.Zero && ERROR_NO_MORE_ITEMS == Marshal.GetLastWin32Error())
                    return;
                DeleteFiles(groupID, domainName);
                // Each further group gets the same per-entry deletion. Any false from
                // FindNextUrlCacheGroup ends the loop, whatever the error.
                while (true)
                {
                    if (!FindNextUrlCacheGroup(ptrGroupEntry, ref groupID, IntPtr.Zero))
                    {
                        break;
                    }
                    DeleteFiles(groupID, domainName);
                }
                // Group ID 0 covers entries that belong to no group, so ungrouped temporary files
                // are cleaned after all the groups.
                DeleteFiles(0, domainName);
            }
            else if (type == CacheType.COOKIE)
            {
                // Cookies are not walked by group; DeleteCookieFile scans the whole cache and
                // filters by entry type.
                DeleteCookieFile(domainName);
            }
        }

        /// <summary>
        /// Deletes the NORMAL_CACHE_ENTRY entries of one group whose source URL contains
        /// domainName, or all of them when domainName is null or empty. The two size variables hold
        /// different things: entryBufferLengthToBeRetrieved is the buffer's allocated size, while
        /// entryBufferLengthToBeInitialized is the in/out size handed to each API call, which the
        /// API may overwrite.
        /// </summary>
        private static void DeleteFiles(Int64 groupId, string domainName)
        {
            int entryBufferLengthToBeInitialized = 0;
            int entryBufferLengthToBeRetrieved = 0;

            IntPtr enumHandle = IntPtr.Zero;
            IntPtr entryBufferPtr = IntPtr.Zero;
            INTERNET_CACHE_ENTRY_INFOA internetCacheEntry;

            bool returnValue = false;
            // The first call passes no buffer and a size of 0, only to learn how many bytes the
            // first entry needs.
            enumHandle = FindFirstUrlCacheEntryEx(
                null,
                0,
                NORMAL_CACHE_ENTRY,
                groupId,
                IntPtr.Zero,
                ref entryBufferLengthToBeInitialized,
                IntPtr.Zero,
                IntPtr.Zero,
                IntPtr.Zero);
            // An empty group returns here, before any memory is allocated.
            if (enumHandle == IntPtr.Zero && ERROR_NO_MORE_ITEMS == Marshal.GetLastWin32Error())
                return;
            entryBufferLengthToBeRetrieved = entryBufferLengthToBeInitialized;
            // The buffer is sized to exactly what the first call reported, and the same query then
            // runs again to fill it.
            entryBufferPtr = Marshal.AllocHGlobal(entryBufferLengthToBeRetrieved);
            enumHandle = FindFirstUrlCacheEntryEx(
                          null,
                          0,
                          NORMAL_CACHE_ENTRY,
                          groupId,
                          entryBufferPtr,
                          ref entryBufferLengthToBeRetrieved,
                          IntPtr.Zero,
                          IntPtr.Zero,
                          IntPtr.Zero
                      );

            int count = 0;
            while (true)
            {
                returnValue = false;
                // PtrToStructure copies only the fixed 80-byte header. The string fields still
                // point into entryBufferPtr, so they are read before the next fetch overwrites or
                // reallocates the buffer.
                internetCacheEntry = (INTERNET_CACHE_ENTRY_INFOA)Marshal.PtrToStructure(entryBufferPtr, typeof(INTERNET_CACHE_ENTRY_INFOA));
                // Resets the in/out size to the buffer's real capacity, since the previous API
                // call may have changed it.
                entryBufferLengthToBeInitialized = entryBufferLengthToBeRetrieved;

                string localFileName = Marshal.PtrToStringAnsi(internetCacheEntry.lpszLocalFileName);
                string sourceUrlName = Marshal.PtrToStringAnsi(internetCacheEntry.lpszSourceUrlName);
                if (string.IsNullOrEmpty(domainName) || sourceUrlName.IndexOf(domainName) > 0)
                {
                    // The result feeds FindNextCacheEntry: a successful delete makes it return
                    // true without fetching a new entry.
                    returnValue = DeleteUrlCacheEntry(internetCacheEntry.lpszSourceUrlName);
                }
                // The buffer pointer goes by ref because FindNextCacheEntry may reallocate it. The
                // loop ends when that method returns false.
                if (!FindNextCacheEntry(ref entryBufferLengthToBeInitialized, ref entryBufferLengthToBeRetrieved, ref entryBufferPtr, ref internetCacheEntry, enumHandle, ref returnValue))
                {

                    break;
                }
            }

            // The handle is closed and the buffer freed once, after the loop, using the latest
            // pointer left by any reallocation.
            FindCloseUrlCache(enumHandle);
            Marshal.FreeHGlobal((IntPtr)entryBufferPtr);
        }
        /// <summary>
        /// Fetches the next entry into the shared buffer, unless returnValue is already true; in
        /// that case it returns true and leaves the buffer as it is. On a too-small buffer the API
        /// writes the needed size into cacheEntryInfoBufferSizeInitial. If that exceeds the
        /// capacity held in cacheEntryInfoBufferSize, the buffer is grown to that size and the
        /// fetch is retried once; for example, capacity 600 and reported 900 means a 900-byte
        /// reallocation and a second fetch. Returns false at the end of the enumeration or on a
        /// failure the single retry does not clear.
        /// </summary>
        private static bool FindNextCacheEntry(ref int cacheEntryInfoBufferSizeInitial, ref int cacheEntryInfoBufferSize, ref IntPtr cacheEntryInfoBuffer, ref INTERNET_CACHE_ENTRY_INFOA internetCacheEntry, IntPtr enumHandle, ref bool returnValue)
        {
            if (!returnValue)
            {
                returnValue = FindNextUrlCacheEntryEx(enumHandle, cacheEntryInfoBuffer, ref cacheEntryInfoBufferSizeInitial, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);

                if (!returnValue)
                {
                    if (ERROR_NO_MORE_ITEMS == Marshal.GetLastWin32Error())
                    {
                        return false;
                    }
                    if (cacheEntryInfoBufferSizeInitial > cacheEntryInfoBufferSize)
                    {
                        cacheEntryInfoBufferSize = cacheEntryInfoBufferSizeInitial;
                        // ReAllocHGlobal may move the block, so the new pointer is written back
                        // through the ref parameter and the caller frees that one.
                        cacheEntryInfoBuffer = Marshal.ReAllocHGlobal(cacheEntryInfoBuffer, (IntPtr)cacheEntryInfoBufferSize);
                        returnValue = FindNextUrlCacheEntryEx(enumHandle, cacheEntryInfoBuffer, ref cacheEntryInfoBufferSize, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                    }
                    if (!returnValue)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Cookie counterpart of DeleteFiles. It enumerates every cache entry with the non-Ex API
        /// (null search pattern) and deletes those whose type equals COOKIE_CACHE_ENTRY and whose
        /// source URL contains domainName after its first character, or every cookie entry when
        /// domainName is empty. The fetch, resize and retry-once steps are written inline here and
        /// follow the same rules as FindNextCacheEntry.
        /// </summary>
        private static void DeleteCookieFile(string domainName)
        {
            int entryBufferLengthToBeInitialized = 0;
            int entryBufferLengthToBeRetrieved = 0;

            IntPtr enumHandle = IntPtr.Zero;
            IntPtr entryBufferPtr = IntPtr.Zero;
            INTERNET_CACHE_ENTRY_INFOA internetCacheEntry;

            bool returnValue = false;
            // Size-probing call with no buffer, as in DeleteFiles.
            enumHandle = FindFirstUrlCacheEntry(null, IntPtr.Zero, ref entryBufferLengthToBeInitialized);
            if (enumHandle == IntPtr.Zero && ERROR_NO_MORE_ITEMS == Marshal.GetLastWin32Error())
                return ;
            entryBufferLengthToBeRetrieved = entryBufferLengthToBeInitialized;
            entryBufferPtr = Marshal.AllocHGlobal(entryBufferLengthToBeRetrieved);
            enumHandle = FindFirstUrlCacheEntry(null, entryBufferPtr, ref entryBufferLengthToBeInitialized);

            while (true)
            {
                returnValue = false;
                internetCacheEntry = (INTERNET_CACHE_ENTRY_INFOA)Marshal.PtrToStructure(entryBufferPtr, typeof(INTERNET_CACHE_ENTRY_INFOA));
                string localFileName = Marshal.PtrToStringAnsi(internetCacheEntry.lpszLocalFileName);
                string sourceUrlName = Marshal.PtrToStringAnsi(internetCacheEntry.lpszSourceUrlName);
                // As in DeleteFiles, restores the in/out size to the buffer's capacity before the
                // next fetch.
                entryBufferLengthToBeInitialized = entryBufferLengthToBeRetrieved;
                if (internetCacheEntry.CacheEntryType == COOKIE_CACHE_ENTRY && (string.IsNullOrEmpty(domainName) || sourceUrlName.IndexOf(domainName) > 0))
                {
                    returnValue = DeleteUrlCacheEntry(internetCacheEntry.lpszSourceUrlName);
                }

                // After a successful delete the loop goes round again with the same buffer
                // contents instead of fetching.
                if (!returnValue)
                {
                    returnValue = FindNextUrlCacheEntry(enumHandle, entryBufferPtr, ref entryBufferLengthToBeInitialized);

                    if (!returnValue && ERROR_NO_MORE_ITEMS == Marshal.GetLastWin32Error())
                    {

                        break;
                    }

                    // Grows the buffer to the size the API reported and retries once; a 600-byte
                    // buffer with 900 reported becomes 900 bytes.
                    if (!returnValue && entryBufferLengthToBeInitialized > entryBufferLengthToBeRetrieved)
                    {
                        entryBufferLengthToBeRetrieved = entryBufferLengthToBeInitialized;
                        entryBufferPtr = Marshal.ReAllocHGlobal(entryBufferPtr, (IntPtr)entryBufferLengthToBeRetrieved);
                        returnValue = FindNextUrlCacheEntry(enumHandle, entryBufferPtr, ref entryBufferLengthToBeInitialized);
                    }
                    if (!returnValue)
                    {
                        break;
                    }
                }
            }

            FindCloseUrlCache(enumHandle);
            Marshal.FreeHGlobal((IntPtr)entryBufferPtr);
        }

    }
}
