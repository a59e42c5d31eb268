/*
 * Static file utilities: array sorting, renaming, preallocation, MD5 hashing, sizes, and
 * block-wise reading and writing. The block methods share one offset rule, bufferSize * index, so
 * a block read by index lands at the same position when it is written with the same size and index
 * into a file preallocated by CreateFixedSizeFile. GetBlockCount gives the number of blocks a
 * reader would loop over. The rename, create, hash, read and write methods swallow exceptions and
 * report failure as false, null or an empty string. Every member is static and no state is shared.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace WCClient.Code.Common
{
    public partial class FileHelper
    {

        // 按照名称排序
        public static void SortAsFileName(ref FileInfo[] arrFi, bool reverse = false)
        {
            // Reverse order comes from swapping the comparison arguments; string.CompareTo is
            // culture-sensitive, so name order follows the current culture, not ordinal code
            // points.
            if (reverse)
                Array.Sort(arrFi, delegate (FileInfo x, FileInfo y) { return y.Name.CompareTo(x.Name); });
            else
                Array.Sort(arrFi, delegate (FileInfo x, FileInfo y) { return x.Name.CompareTo(y.Name); });
        }

        // 按照创建时间排序
        public static void SortAsFileCreationTime(ref FileInfo[] arrFi, bool reverse = false)
        {
            // CreationTime is local time; with reverse set, the newest entries come first.
            if (reverse)
                Array.Sort(arrFi, delegate (FileInfo x, FileInfo y) { return y.CreationTime.CompareTo(x.CreationTime); });
            else
                Array.Sort(arrFi, delegate (FileInfo x, FileInfo y) { return x.CreationTime.CompareTo(y.CreationTime); });
        }

        // 按照最后修改时间排序
        public static void SortAsFileLastWriteTime(ref FileInfo[] arrFi, bool reverse = false)
        {
            if (reverse)
                Array.Sort(arrFi, delegate (FileInfo x, FileInfo y) { return y.LastWriteTime.CompareTo(x.LastWriteTime); });
            else
                Array.Sort(arrFi, delegate (FileInfo x, FileInfo y) { return x.LastWriteTime.CompareTo(y.LastWriteTime); });
        }

        // 按照名称排序路径
        public static void SortAsFolderName(ref DirectoryInfo[] dirs, bool reverse = false)
        {
            // Directories use the same culture-sensitive name ordering as files.
            if (reverse)
                Array.Sort(dirs, delegate (DirectoryInfo x, DirectoryInfo y) { return y.Name.CompareTo(x.Name); });
            else
                Array.Sort(dirs, delegate (DirectoryInfo x, DirectoryInfo y) { return x.Name.CompareTo(y.Name); });
        }

        // 按照创建时间排序
        public static void SortAsFolderCreationTime(ref DirectoryInfo[] dirs, bool reverse = false)
        {
            if (reverse)
                Array.Sort(dirs, delegate (DirectoryInfo x, DirectoryInfo y) { return y.CreationTime.CompareTo(x.CreationTime); });
            else
                Array.Sort(dirs, delegate (DirectoryInfo x, DirectoryInfo y) { return x.CreationTime.CompareTo(y.CreationTime); });
        }

        // 按照最后修改时间排序
        public static void SortAsFolderLastWriteTime(ref DirectoryInfo[] dirs, bool reverse = false)
        {
            // With reverse set, the most recently written directory comes first.
            if (reverse)
                Array.Sort(dirs, delegate (DirectoryInfo x, DirectoryInfo y) { return y.LastWriteTime.CompareTo(x.LastWriteTime); });
            else
                Array.Sort(dirs, delegate (DirectoryInfo x, DirectoryInfo y) { return x.LastWriteTime.CompareTo(y.LastWriteTime); });
        }

        /// <summary> 文件重命名 </summary>
        /// <param name="o">原文件</param>
        /// <param name="n">新文件</param>
        public static bool FileRename(string o, string n)
        {
            Boolean bln = false;
            try
            {
                // A missing source returns false without attempting a move.
                if (File.Exists(o))
                {
                    FileInfo fileInfo = new FileInfo(o);
                    // MoveTo throws if the destination already exists or its directory is missing,
                    // and the empty catch turns that into false.
                    fileInfo.MoveTo(n);
                    bln = true;
                }
            }
            catch
            {
            }
            return bln;
        }

        /// <summary> 非常快速的创建固定大小的文件 </summary>
        /// <param name="fileName">完整文件路径</param>
        /// <param name="fileSize">文件大小，以字节为单位</param>
        /// <returns>[true: 操作成功][false: 操作失败]</returns>
        public static bool CreateFixedSizeFile(string fileName, long fileSize)
        {
            bool backBool = false;
            // A size of zero returns false without creating or truncating anything, and a negative
            // size makes SetLength throw, which also gives false.
            if (fileSize != 0)
            {
                FileStream fs = null;
                try
                {
                    #region *** 建立固定大小文件 ***
                    // FileMode.Create truncates an existing file, so earlier content is lost
                    // before the new length is set.
                    fs = new FileStream(fileName, FileMode.Create);
                    //将流的长度设置为指定值
                    fs.SetLength(fileSize);
                    // SetLength sizes the file without this code writing each byte, which keeps
                    // large preallocations quick.
                    backBool = true;
                    #endregion
                }
                catch
                {
                }
                finally
                {
                    // Closing in finally releases the handle even when SetLength throws.
                    if (fs != null) fs.Close();
                }
            }
            return backBool;
        }

        /// <summary> 获取文件MD5值（文件不存在时返回空值） </summary>
        /// <param name="pathName">文件全路径</param>
        public static string GetMD5Hash(string pathName)
        {
            string retVal = "";
            FileStream file = null;
            try
            {
                MD5CryptoServiceProvider MD5 = new MD5CryptoServiceProvider();
                // A missing path leaves retVal as the empty string, the same result as any
                // exception inside the try.
                if (File.Exists(pathName))
                {
                    #region *** 读取文件流，获取ASCll，转为HEX，然后GetMd5 ***
                    // FileShare.ReadWrite lets the hash be taken while another process still has
                    // the file open for writing.
                    file = new FileStream(pathName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    byte[] retVal2 = MD5.ComputeHash(file);
                    retVal = BitConverter.ToString(retVal2);
                    // BitConverter gives pairs like "AB-01-…"; removing the dashes leaves 32
                    // uppercase hex characters for the 16-byte digest.
                    retVal = retVal.Replace("-", ""); MD5.Clear();
                    #endregion
                }
            }
            catch
            {
            }
            finally
            {
                if (file != null) file.Close();
            }
            return retVal;
        }

        /// <summary> 获取文件的大小 </summary> 
        /// <param name="file">文件全路径</param>
        /// <returns>文件大小（以字节为单位）</returns>
        public static long GetFileSize(string file)
        {
            long fileSize = 0;
            FileInfo fi;
            // A missing file yields 0, the same as an empty file.
            if (File.Exists(file))
            {
                fi = new FileInfo(file);
                fileSize = fi.Length;
            }
            else
                fileSize = 0;
            return fileSize;
        }

        /// <summary> 获取要读取的数据块数量 </summary>
        /// <param name="file">文件名称</param>
        /// <param name="bufferSize">块大小</param>
        /// <returns>数据块数量</returns>
        public static int GetBlockCount(string file, int bufferSize)
        {
            int blockCount = 0;
            FileInfo fi;
            if (File.Exists(file))
            {
                fi = new FileInfo(file);
                // The division is done in double and rounded up, so a partial last block counts:
                // 10000 bytes with bufferSize 4096 gives 2.44, ceiling 3. An empty file gives 0,
                // and exceptions from FileInfo are not caught here.
                blockCount = (int)Math.Ceiling((double)fi.Length / bufferSize);
            }
            else
            {
                blockCount = 0;
            }
            return blockCount;
        }

        /// <summary> 打开文件，并获取文件从index开始的一块数据 </summary>
        /// <param name="file">文件名称</param>
        /// <param name="index">数据下标</param>
        /// <param name="bufferSize">块大小</param>
        /// <returns>文件流</returns>
        public static byte[] ReadBlock(string file, int bufferSize, int index)
        {
            byte[] bytes = null;
            FileStream fs = null;
            try
            {
                bytes = new byte[bufferSize];
                fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                // A new stream starts at position 0, so seeking from Current equals seeking from
                // the start; the long cast keeps bufferSize * index from overflowing int on large
                // files.
                fs.Seek((long)bufferSize * index, SeekOrigin.Current);
                int n = fs.Read(bytes, 0, bufferSize);
                // Trims the array to the bytes actually read. The last block is shorter, and an
                // index at or past the end gives an empty array. If opening or reading throws, null
                // is returned.
                Array.Resize(ref bytes, n);
            }
            catch
            {
                bytes = null;
            }
            finally
            {
                if (fs != null) fs.Close();
            }
            return bytes;
        }

        /// <summary> 打开文件，并获取文件从index开始的一块数据 </summary>
        /// <param name="file">文件名称</param>
        /// <param name="index">数据下标</param>
        /// <param name="bufferSize">块大小</param>
        /// <returns>文件流</returns>
        public static byte[] ReadBlock(string file, long fileSize, int bufferSize, int totalBuffer, int index)
        {
            byte[] bytes = null;
            FileStream fs = null;
            try
            {
                // The offset rule matches the other overload and is computed in long.
                long currIndex = (long)bufferSize * index;
                // A file no larger than one block is read whole as block 0.
                if (fileSize <= bufferSize)
                {
                    bufferSize = (int)fileSize;
                }
                else if ((totalBuffer - 1) == index)
                {
                    // Only the last block (index equals totalBuffer - 1) shrinks to the remainder:
                    // fileSize 10000, bufferSize 4096, totalBuffer 3 and index 2 give offset 8192
                    // and 1808 bytes. Other indexes read a full bufferSize, so totalBuffer must
                    // match GetBlockCount for the same sizes.
                    bufferSize = (int)(fileSize - currIndex);
                }
                bytes = new byte[bufferSize];
                fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                fs.Seek(currIndex, SeekOrigin.Current);
                // The array length is fixed before this read and is not trimmed to the count
                // returned.
                fs.Read(bytes, 0, bufferSize);
            }
            catch
            {
                // Any exception, including a negative computed size, yields null.
                bytes = null;
            }
            finally
            {
                if (fs != null) fs.Close();
            }
            return bytes;
        }

        /// <summary> 将数据块写入文件 </summary>
        /// <param name="file">文件名称</param>
        /// <param name="bufferSize">块大小</param>
        /// <param name="index">数据下标</param>
        /// <param name="buffer">数据</param>
        public static bool WriteBlockToFile(string file, int bufferSize, int index, byte[] buffer)
        {
            bool backBool = false;
            FileStream FS = null;
            try
            {
                // The target must already exist, for example preallocated by CreateFixedSizeFile;
                // otherwise nothing is written and false is returned.
                if (File.Exists(file))
                {
                    FS = new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                    FS.Seek((long)bufferSize * index, SeekOrigin.Current);
                    // The whole buffer is written whatever bufferSize is, since bufferSize only
                    // sets the offset; writing past the current end extends the file.
                    FS.Write(buffer, 0, buffer.Length);
                    backBool = true;
                }
            }
            catch
            {
            }
            finally
            {
                if (FS != null) FS.Close();
            }
            return backBool;
        }

        /// <summary>
        /// Formats a byte count with two decimals in 1024-based steps, using the current culture's
        /// decimal separator: 1536 becomes "1.50 KB" and 500 becomes "500.00 B".
        /// </summary>
        public static string CountSize(long Size)
        {
            string m_strSize = "";
            long FactSize = 0;
            FactSize = Size;
            double dtmp = 0;
            // Negative sizes also fall into this branch.
            if (FactSize < 1024)
            {
                m_strSize = FactSize.ToString("F2") + " B";
            }
            else if (FactSize >= 1024 && FactSize < 1048576)
            {
                dtmp = FactSize / 1024.0;
                m_strSize = dtmp.ToString("F2") + " KB";
            }
            else if (FactSize >= 1048576 && FactSize < 1073741824)
            {
                dtmp = (FactSize / 1024.0) / 1024.0;
                m_strSize = dtmp.ToString("F2") + " MB";
            }
            else if (FactSize >= 1073741824)
            {
                // Sizes of 1 GB and above stay in GB, so 5 TB prints as "5120.00 GB".
                dtmp = ((FactSize / 1024.0) / 1024.0) / 1024.0;
                m_strSize = dtmp.ToString("F2") + " GB";
            }
            return m_strSize;
        }

    }
}
