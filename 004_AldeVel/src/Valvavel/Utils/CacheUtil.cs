/*
 * Empties the WinINet temporary internet files cache through P/Invoke and clears browsing history
 * by launching rundll32. ClearCache starts InternalClearCache on a background thread and polls it
 * until a deadline, aborting it if it runs over. InternalClearCache first walks and deletes the
 * cache groups. It then walks the cache entries, deleting each by its source URL and growing one
 * unmanaged buffer when the native enumerator reports a larger record. ClearHistory works on its
 * own and waits on the process it starts for the given timeout.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using log4net;

namespace Valvavel.Utils
{
    public class CacheUtil
    {
        /// <summary>
        /// Shared logger; failures inside the cache and history routines are reported here rather
        /// than returned.
        /// </summary>
        protected static ILog log = LogManager.GetLogger(typeof(CacheUtil));

        #region Internal Caching API

        /// <summary>
        /// Managed image of the record filled by the cache entry enumerator; the explicit offsets
        /// give each pointer a four-byte slot, so the whole record spans 80 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 80)]
        public struct INTERNET_CACHE_ENTRY_INFOA
        {
            [FieldOffset(0)] public uint dwStructSize;
            [FieldOffset(4)] public IntPtr lpszSourceUrlName;
            [FieldOffset(8)] public IntPtr lpszLocalFileName;
            [FieldOffset(12)] public uint CacheEntryType;
            [FieldOffset(16)] public uint dwUseCount;
            [FieldOffset(20)] public uint dwHitRate;
            [FieldOffset(24)] public uint dwSizeLow;
            [FieldOffset(28)] public uint dwSizeHigh;
            [FieldOffset(32)] public FILETIME LastModifiedTime;
            [FieldOffset(40)] public FILETIME ExpireTime;
            [FieldOffset(48)] public FILETIME LastAccessTime;
            [FieldOffset(56)] public FILETIME LastSyncTime;
            [FieldOffset(64)] public IntPtr lpHeaderInfo;
            [FieldOffset(68)] public uint dwHeaderInfoSize;
            [FieldOffset(72)] public IntPtr lpszFileExtension;
            [FieldOffset(76)] public uint dwReserved;
            /// <summary>
            /// Shares offset 76 with dwReserved, overlaying the same four bytes as a union.
            /// </summary>
            [FieldOffset(76)] public uint dwExemptDelta;
        }

        /// <summary>
        /// Group enumeration returns a find handle and writes the first group id through lpGroupId;
        /// that handle is later closed with FindCloseUrlCache.
        /// </summary>
        [DllImport("wininet", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr FindFirstUrlCacheGroup(int dwFlags, int dwFilter, IntPtr lpSearchCondition,
            int dwSearchCondition, ref long lpGroupId, IntPtr lpReserved);

        [DllImport("wininet", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool FindNextUrlCacheGroup(IntPtr hFind, ref long lpGroupId, IntPtr lpReserved);

        [DllImport("wininet", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool DeleteUrlCacheGroup(long GroupId, int dwFlags, IntPtr lpReserved);

        /// <summary>
        /// Called twice: once with no buffer to learn the required size, then with an allocated
        /// buffer that receives the first entry record.
        /// </summary>
        [DllImport("wininet", EntryPoint = "FindFirstUrlCacheEntryA", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr FindFirstUrlCacheEntry([MarshalAs(UnmanagedType.LPTStr)] string lpszUrlSearchPattern,
            IntPtr lpFirstCacheEntryInfo, ref int lpdwFirstCacheEntryInfoBufferSize);

        [DllImport("wininet", EntryPoint = "FindNextUrlCacheEntryA", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool FindNextUrlCacheEntry(IntPtr hFind, IntPtr lpNextCacheEntryInfo,
            ref int lpdwNextCacheEntryInfoBufferSize);

        /// <summary>
        /// Takes the URL as a raw pointer, so the address read from the entry buffer can be passed
        /// straight back.
        /// </summary>
        [DllImport("wininet", EntryPoint = "DeleteUrlCacheEntryA", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool DeleteUrlCacheEntry(IntPtr lpszUrlName);

        [DllImport("wininet", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool FindCloseUrlCache(IntPtr hEnumHandle);

        #endregion


        /// <summary>
        /// Blocking call that runs InternalClearCache on a new thread and waits with a fixed timeout for the InternalClearCache to finish.
        /// </summary>
        public static void ClearCache(TimeSpan timeout)
        {
            // A zero timeout skips clearing entirely and returns at once.
            if (timeout != TimeSpan.Zero)
            {
                // InternalClearCache is an instance method, so a throwaway instance supplies the
                // delegate target.
                Thread trd = new Thread(new CacheUtil().InternalClearCache);
                trd.IsBackground = true; // ensure thread is ended when main application is closed
                trd.Start();

                // Deadline from the local clock; with a 5-second timeout the loop below checks
                // every 10 ms for about 5 seconds at most.
                DateTime maxRunTime = DateTime.Now.Add(timeout);
                log.Debug("Wait for clean cache to finish");
                while (trd.IsAlive && DateTime.Now < maxRunTime)
                {
                    Thread.Sleep(10);
                }
                if (trd.IsAlive)
                {
                    log.Info("Clean cache did reach max runtime and will be aborted");
                    try
                    {
                        // Any exception from aborting is ignored; the wait that follows decides
                        // whether the thread actually ended.
                        trd.Abort();
                    }
                    catch { }
                    // Gives the aborted thread two more seconds to unwind before a warning is
                    // logged.
                    maxRunTime = DateTime.Now.AddSeconds(2.0);
                    while (trd.IsAlive && DateTime.Now < maxRunTime)
                    {
                        Thread.Sleep(20);
                    }
                    if (trd.IsAlive)
                    {
                        log.Warn("Failed to end clean cache correctly");
                    }
                }
            }
        }

        /// <summary>
        /// Removes the files from the temporary internet files cache.
        /// </summary>
        private void InternalClearCache()
        {
            IntPtr cacheEntryInfoBuffer = IntPtr.Zero;
            IntPtr enumHandle = IntPtr.Zero;
            try
            {
                long cacheGroupId = 0;
                // cacheEntryInfoBufferSizeInitial is the in/out size passed to the native calls,
                // while cacheEntryInfoBufferSize tracks how much memory is actually allocated.
                int cacheEntryInfoBufferSizeInitial = 0;
                int cacheEntryInfoBufferSize = 0;
                bool success = false;

                //Delete the groups first.
                //Groups may not always exist on the system.
                //For more information, visit the following Microsoft Web site: 
                //http://msdn.microsoft.com/library/?url=/workshop/networking/wininet/overview/cache.asp   
                // Start by querying the groups
                enumHandle = FindFirstUrlCacheGroup(0, 0, IntPtr.Zero, 0, ref cacheGroupId, IntPtr.Zero);

                // Returns early when a handle came back but the last error reports no more items;
                // the finally block still closes that handle.
                if (enumHandle != IntPtr.Zero && Marshal.GetLastWin32Error() == 259) // ERROR_NO_MORE_ITEMS
                {
                    return;
                }
                // Loops while a group handle exists; the enumerator only advances after a delete
                // fails with code 2.
                while (enumHandle != IntPtr.Zero)
                {
                    // Delete a particular Cache Group.
                    success = DeleteUrlCacheGroup(cacheGroupId, 2, // CACHEGROUP_FLAG_FLUSHURL_ONDELETE                            
                        IntPtr.Zero);
                    // Code 2 from the delete means the group was not found, so the loop moves to
                    // the next group id.
                    if (!success && Marshal.GetLastWin32Error() == 2) // ERROR_FILE_NOT_FOUND 
                    {
                        // Move to the next group
                        success = FindNextUrlCacheGroup(enumHandle, ref cacheGroupId, IntPtr.Zero);
                    }
                    // Stops when the enumerator is exhausted (259) or the group still cannot be
                    // found (2); any other failure keeps the loop running.
                    if (!success && (Marshal.GetLastWin32Error() == 259 // ERROR_NO_MORE_ITEMS 
                                     || Marshal.GetLastWin32Error() == 2)) // ERROR_FILE_NOT_FOUND
                    {
                        break;
                    }
                    // A short pause on each pass lets the loop yield the CPU.
                    Thread.Sleep(1);
                }

                //Start to delete URLs                
                if (enumHandle != IntPtr.Zero)
                {
                    // The group handle is closed and cleared before entry enumeration reuses the
                    // same variable.
                    FindCloseUrlCache(enumHandle);
                    enumHandle = IntPtr.Zero;
                }
                // Sizing call: with no buffer, the native function writes the number of bytes
                // needed for the first record into cacheEntryInfoBufferSizeInitial.
                enumHandle = FindFirstUrlCacheEntry(null, IntPtr.Zero, ref cacheEntryInfoBufferSizeInitial);
                // An empty cache ends here; no buffer has been allocated yet, so the finally block
                // has nothing to free.
                if (enumHandle == IntPtr.Zero && Marshal.GetLastWin32Error() == 259) // ERROR_NO_MORE_ITEMS
                {
                    return;
                }

                cacheEntryInfoBufferSize = cacheEntryInfoBufferSizeInitial;
                // Allocates exactly the reported size; for example, a reported 612 bytes gives a
                // 612-byte buffer that later records may outgrow.
                cacheEntryInfoBuffer = Marshal.AllocHGlobal(cacheEntryInfoBufferSize);
                // The handle from the sizing call is closed, so the enumeration restarts with a
                // real buffer.
                if (enumHandle != IntPtr.Zero)
                {
                    FindCloseUrlCache(enumHandle);
                    enumHandle = IntPtr.Zero;
                }
                enumHandle = FindFirstUrlCacheEntry(null, cacheEntryInfoBuffer, ref cacheEntryInfoBufferSizeInitial);

                while (true)
                {
                    // Copies the fixed 80-byte header; lpszSourceUrlName still points into the
                    // unmanaged buffer, so the buffer must stay allocated until the delete below.
                    var internetCacheEntry = (INTERNET_CACHE_ENTRY_INFOA)
                        Marshal.PtrToStructure(cacheEntryInfoBuffer, typeof(INTERNET_CACHE_ENTRY_INFOA));

                    // Resets the in/out size to the allocated capacity, because each native call
                    // overwrites it with a record size.
                    cacheEntryInfoBufferSizeInitial = cacheEntryInfoBufferSize;

                    success = DeleteUrlCacheEntry(internetCacheEntry.lpszSourceUrlName);
                    // The cursor advances only when the delete fails; after a successful delete,
                    // the next pass re-reads the same buffer and tries that URL again.
                    if (!success)
                    {
                        // Move to the next item
                        success = FindNextUrlCacheEntry(enumHandle, cacheEntryInfoBuffer, ref cacheEntryInfoBufferSizeInitial);
                    }
                    // An exhausted enumeration ends the loop; other failures fall through to the
                    // buffer-growth check.
                    if (!success && Marshal.GetLastWin32Error() == 259) // ERROR_NO_MORE_ITEMS
                    {
                        break;
                    }

                    // When the next record needs more room, the native call reports the size
                    // needed; with a capacity of 612 and 900 required, the buffer grows to 900 and
                    // FindNext is repeated into it.
                    if (!success && cacheEntryInfoBufferSizeInitial > cacheEntryInfoBufferSize)
                    {
                        cacheEntryInfoBufferSize = cacheEntryInfoBufferSizeInitial;
                        cacheEntryInfoBuffer = Marshal.ReAllocHGlobal(cacheEntryInfoBuffer,
                            (IntPtr)cacheEntryInfoBufferSize);
                        success = FindNextUrlCacheEntry(enumHandle, cacheEntryInfoBuffer,
                            ref cacheEntryInfoBufferSizeInitial);
                    }
                    Thread.Sleep(1);
                }
                // Freed and zeroed here, so the finally block does not free it a second time.
                Marshal.FreeHGlobal(cacheEntryInfoBuffer);
                cacheEntryInfoBuffer = IntPtr.Zero;
            }
            catch (Exception ex)
            {
                // Exceptions are only logged at debug level; the caller's wait loop sees the
                // thread end either way.
                log.Debug("Failed to delete the web cache with exception: " + ex);
            }
            finally
            {
                // Runs on every exit, including the early returns, closing any open find handle
                // and freeing the buffer.
                if (enumHandle != IntPtr.Zero)
                {
                    FindCloseUrlCache(enumHandle);
                }
                if (cacheEntryInfoBuffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(cacheEntryInfoBuffer);
                }
            }
        }


        /// <summary>
        /// Clears the history of opened URL's
        /// </summary>
        public static void ClearHistory(TimeSpan timeout, string command)
        {
            // Runs rundll32 with the arguments the caller supplies; a zero timeout skips the run.
            Process proc = null;
            if (timeout != TimeSpan.Zero)
            {
                try
                {
                    proc = new Process();
                    proc.StartInfo.FileName = "rundll32.exe";
                    proc.StartInfo.Arguments = command;
                    // No console window is created for the child process.
                    proc.StartInfo.CreateNoWindow = true;
                    proc.Start();
                    // The timeout is converted to whole milliseconds; if it expires, an error is
                    // logged and the process is killed below.
                    if (!proc.WaitForExit((int)timeout.TotalMilliseconds))
                    {
                        log.Error("Failed to run " + proc.StartInfo.FileName + " with arguments: " + proc.StartInfo.Arguments);
                    }
                    // Kills a process that is still running, so it does not outlive the call.
                    if (!proc.HasExited)
                    {
                        log.Warn("Process " + proc.StartInfo.FileName + " has not exited within set timeout. Kill process");
                        proc.Kill();
                    }
                }
                catch (Exception ex)
                {
                    // Failures to start, wait on or kill the process are logged, not rethrown.
                    log.Error("Failed to delete the web history with exception: " + ex);
                }
            }
        }
    }
}
