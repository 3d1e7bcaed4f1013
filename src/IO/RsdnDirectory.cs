/*
 * Lists directory entries through the Win32 FindFirstFile, FindNextFile and FindClose calls,
 * yielding entry names lazily. GetInternal runs one search over path\* and filters entries by the
 * directory attribute. GetFiles and GetDirectories choose the filter, and GetAllDirectories
 * recurses over GetDirectories to yield combined paths depth-first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace IO
{
    public class RsdnDirectory
    {
        /// <summary>
        /// Sequential layout with the auto charset matches the native find-data structure that the
        /// imported calls fill; cFileName holds up to 260 characters and cAlternate up to 14.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto), Serializable, BestFitMapping(false)]
        private struct WIN32_FIND_DATA
        {
            public FileAttributes dwFileAttributes;
            public FILETIME ftCreationTime;
            public FILETIME ftLastAccessTime;
            public FILETIME ftLastWriteTime;
            public Int32 nFileSizeHigh;
            public Int32 nFileSizeLow;
            public Int32 dwReserved0;
            public Int32 dwReserved1;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public String cFileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            public String cAlternate;
        }

        [Serializable]
        public struct FILETIME
        {
            public Int32 dwLowDateTime;
            public Int32 dwHighDateTime;
        }

        private const Int32 MAX_PATH = 260;

        // could use Int32 for INVALID_HANDLE_VALUE in 32 bit
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern IntPtr FindFirstFile(String lpFileName, out WIN32_FIND_DATA
lpFindFileData);

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool FindNextFile(IntPtr hFindFile, out WIN32_FIND_DATA lpFindFileData);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FindClose(IntPtr hFindFile);

        private static String MakePath(String path)
        {
            return Path.Combine(path, "*");
        }

        /// <summary>
        /// The search only starts on the first MoveNext, so a bad path throws during enumeration,
        /// not at the call. If FindFirstFile fails, it returns the invalid handle and a
        /// Win32Exception carrying the last error is thrown. The finally closes the handle when the
        /// loop ends or when the enumerator is disposed early, such as by leaving a foreach.
        /// </summary>
        private static IEnumerable<String> GetInternal(String path, Boolean isGetDirs, Boolean skipHidden)
        {
            WIN32_FIND_DATA findData;
            IntPtr findHandle = FindFirstFile(MakePath(path), out findData);
            if (findHandle == INVALID_HANDLE_VALUE)
                throw new Win32Exception(Marshal.GetLastWin32Error());
            try
            {
                
                do
                {
                    // A directory passes only when listing directories and, if skipHidden is set,
                    // only when it is not hidden. A non-directory passes only when listing files,
                    // and skipHidden is never applied to it.
                    if ((findData.dwFileAttributes & FileAttributes.Directory) != 0 ?
                        isGetDirs && (!skipHidden || (findData.dwFileAttributes & FileAttributes.Hidden) == 0)
                        : !isGetDirs)
                    {
                        yield return findData.cFileName;
                    }
                }
                while (FindNextFile(findHandle, out findData));
            }
            finally
            {
                FindClose(findHandle);
            }
        }

        public static IEnumerable<String> GetFiles(String path, Boolean skipHidden)
        {
            return GetInternal(path, false, skipHidden);
        }

        public static IEnumerable<String> GetDirectories(String path, Boolean skipHidden)
        {
            return GetInternal(path, true, skipHidden);
        }

        /// <summary>
        /// Skips the "." and ".." entries, then yields each subdirectory before its descendants.
        /// For example, from "a" with child "b" holding "c", it yields "a\b" and then "a\b\c".
        /// Paths come from Path.Combine, so they are relative when path is.
        /// </summary>
        public static IEnumerable<String> GetAllDirectories(String path, Boolean skipHidden)
        {
            foreach (String subDir in GetDirectories(path, skipHidden))
            {
                if (subDir == ".." || subDir == ".")
                    continue;
                
                String relativePath = Path.Combine(path, subDir);
                yield return relativePath;
                
                foreach (String subDir2 in GetAllDirectories(relativePath, skipHidden))
                {
                    yield return subDir2;
                }
            }
        }

    }
}
