/*
 * Appends timestamped entries to text files in the application's startup folder, with one static
 * lock serialising all writers. Each Log call resolves the path and deletes the file once it
 * passes 5 MiB, so the file starts again empty. It then opens a new or appending writer, writes a
 * header, the message and a trailer, and flushes and closes. The small internal wrappers each make
 * one framework call on untyped arguments, and Log uses them for its steps. Any exception inside
 * Log is swallowed, so logging never throws to the caller.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ScreenShot.Code
{
    public class LogHelper
    {
        /// <summary>
        /// Initialize runs first, then the lock, the list and lastWrite are assigned, so all three
        /// exist before any Log call can use them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static LogHelper()
        {
            Initialize();
            LockObj = new object();
            logList = new List<string>();
            lastWrite = GetNow();
        }


        private static object LockObj;
        private static List<string> logList;
        /// <summary>
        /// Time of the last hourly reset of logList, not of the last write; Log moves it only when
        /// more than an hour has passed.
        /// </summary>
        private static DateTime lastWrite;


        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static DateTime GetNow()
        {
            return DateTime.Now;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsBefore(DateTime e, DateTime g)
        {
            return e < g;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ClearPending(object e)
        {
            ((List<string>)e).Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetStartupPath()
        {
            return Application.StartupPath;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CombinePath(object e, object g)
        {
            return Path.Combine((string)e, (string)g);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool FileExists(object e)
        {
            return File.Exists((string)e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static long GetFileLength(object e)
        {
            // Throws InvalidCastException unless e is a FileInfo; Length is the file size in
            // bytes.
            return ((FileInfo)e).Length;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void DeleteFile(object e)
        {
            ((FileSystemInfo)e).Delete();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CreateWriter(object e)
        {
            return File.CreateText((string)e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object OpenAppendWriter(object e)
        {
            return File.AppendText((string)e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object LookupText(int e)
        {
            return Bbf9sqKF2tETICvGr7.l9LEeNtjuF0fBxVtnb.Y0rCKFOGoQ(e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void WriteText(object e, object g)
        {
            ((TextWriter)e).Write((string)g);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void WriteFormatted(object e, object g, object o, object s, object x)
        {
            ((TextWriter)e).WriteLine((string)g, o, s, x);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void WriteFormattedLine(object e, object g, object o)
        {
            ((TextWriter)e).WriteLine((string)g, o);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void WriteLine2(object e, object g)
        {
            ((TextWriter)e).WriteLine((string)g);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void FlushWriter(object e)
        {
            ((TextWriter)e).Flush();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CloseWriter(object e)
        {
            ((TextWriter)e).Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ReleaseLock(object e)
        {
            // The caller must already hold the monitor on e; Monitor.Exit throws
            // SynchronizationLockException otherwise.
            Monitor.Exit(e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool AlwaysTrue()
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool AlwaysFalse()
        {
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Log(string logMessage, string filename)
        {
            try
            {
                // Held across the whole size check, open, write and close sequence, so concurrent
                // callers cannot rotate or interleave writes to the same file.
                lock (LockObj)
                {
                    StreamWriter w;

                    // True once more than an hour has passed since lastWrite, e.g. lastWrite 10:00
                    // and now 11:00:01; the list is then cleared and the hour restarts.
                    if (IsBefore(lastWrite.AddHours(1), GetNow()))
                    {
                        ClearPending(logList);
                        lastWrite = GetNow();
                    }

                    var path = (string) CombinePath(GetStartupPath(), filename);

                    if (FileExists(path))
                    {
                        var fi = new FileInfo(path);
                        // 5242880 is 5 × 1024 × 1024 bytes, 5 MiB; a larger file is deleted, so
                        // the check below recreates it and earlier entries are lost.
                        if (GetFileLength(fi) > 5242880L)
                        {
                            DeleteFile(fi);
                        }
                    }

                    // Checked again because the file may have just been deleted; CreateText starts
                    // a new file, while AppendText keeps the existing content.
                    if (!FileExists(path))
                    {
                        w = (StreamWriter) CreateWriter(path);
                    }
                    else
                    {
                        w = (StreamWriter) OpenAppendWriter(path);
                    }

                    WriteText(w, LookupText(248));
                    // Header line: the long time and long date joined by a colon, then an empty
                    // third field before the dashes.
                    WriteFormatted(w, "{0}:{1},  :  {2},--------------------------------------",
                        GetNow().ToLongTimeString(), GetNow().ToLongDateString(),
                        string.Empty);

                    // logMessage is passed as a format argument, not as the format, so braces
                    // inside the message are written literally.
                    WriteFormattedLine(w, LookupText(306), logMessage);
                    WriteLine2(w, LookupText(316));
                    // Flush and Close run only when every write before them succeeded; an earlier
                    // exception goes straight to the empty catch.
                    FlushWriter(w);
                    CloseWriter(w);
                }
            }
            catch
            {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Log(string s)
        {
            // Default target is error.txt in the startup folder.
            Log(s, "error.txt");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LogHelper()
        {
            Initialize();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void LogToFile(object s, object filename)
        {
            Log((string) s, (string) filename);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Initialize()
        {
            // Called from both the static and the instance constructor, so it can run more than
            // once.
            WarmupSupport.TypeWarmer.Warmup();
        }
    }
}
