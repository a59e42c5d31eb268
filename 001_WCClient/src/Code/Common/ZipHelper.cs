/*
 * Wraps SharpZipLib to move data between files, streams, byte arrays and strings in two formats:
 * ZIP archives written with ZipOutputStream and read with ZipInputStream, and bare BZip2 streams
 * with no archive structure. The stream-based overloads move data through Copy, which pumps
 * 4096-byte chunks until the source reports end of data. The string helpers stack Compress on
 * CompressToBytes on CompressBytes, and DeCompress undoes them through DeCompressBytes. The file
 * extraction methods pass each entry's target path through IsWithinDirectory and skip entries that
 * resolve outside the chosen folder. The class keeps no fields, so calls are independent, but
 * whether a caller's stream is closed afterwards differs from overload to overload.
 */
using System;
using System.Text;
using System.IO;

namespace WCClient.Code.Common
{
    /// <summary>
    /// 文件压缩操作类
    /// </summary>
    public class ZipHelper
    {
        #region 文件压缩
        /// <summary>
        /// 文件压缩
        /// </summary>
        /// <param name="zipfile">生成压缩文件的路径</param>
        /// <param name="tozipfiles">需要压缩的文件的集合，绝对路径,支持多文件进行压缩</param>
        /// <param name="dir">需要压缩的文件所在的目录，绝对路径</param>
        /// <returns>压缩成功返回true</returns>
        public static bool ZipFile(string zipfile, string[] tozipfiles, string dir)
        {
            bool flag = false;
            try
            {
                //压缩文件的目录路径
                dir = dir.TrimEnd(new char[] { '\\' });
                //生成的压缩文件
                using (ICSharpCode.SharpZipLib.Zip.ZipOutputStream zipoutputstream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(zipfile)))
                {
                    //压缩等级
                    zipoutputstream.SetLevel(9);
                    // A null or empty list is not an error: the archive is still finished with no
                    // entries and the method returns true.
                    if (tozipfiles != null && tozipfiles.Length > 0)
                    {
                        foreach (string filepath in tozipfiles)
                        {
                            // FileInfo is used only to copy the file's last write time onto the
                            // entry, so the archive keeps the source timestamp.
                            FileInfo objFile = new FileInfo(filepath);
                            byte[] buffer = new byte[4096];
                            // The entry name is the path relative to dir. With dir "C:\data\"
                            // trimmed to "C:\data" and a file "C:\data\sub\a.txt", Replace removes
                            // "C:\data\" and the entry becomes "sub\a.txt". A file outside dir
                            // keeps its full path as its name.
                            ICSharpCode.SharpZipLib.Zip.ZipEntry entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(filepath.Replace(dir + "\\", ""));
                            entry.DateTime = objFile.LastWriteTime;
                            // PutNextEntry must come before any Write, since every byte written
                            // afterwards belongs to this entry until the next PutNextEntry or
                            // Finish.
                            zipoutputstream.PutNextEntry(entry);
                            using (FileStream filestream = File.OpenRead(filepath))
                            {
                                int num;
                                // Loops until Read returns 0. The final pass writes zero bytes,
                                // which adds nothing to the entry.
                                do
                                {
                                    num = filestream.Read(buffer, 0, buffer.Length);
                                    zipoutputstream.Write(buffer, 0, num);
                                }
                                while (num > 0);
                            }
                        }
                    }
                    // Finish writes the archive's central directory, without which the entries
                    // cannot be listed. Close here repeats what the using block also does.
                    zipoutputstream.Finish();
                    zipoutputstream.Close();
                }
                // Reached only when every file was written. Any failure leaves through the catch
                // and is rethrown, so callers see an exception rather than false.
                flag = true;
                return flag;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion

        #region 解压ZIP文件
        /// <summary>
        /// 解压ZIP文件
        /// </summary>
        /// <param name="zipfile">压缩包的文件路径</param>
        /// <param name="unzipto">要解压到哪里指定路径</param>
        /// <returns></returns>
        public static bool UnZipFile(string zipfile, string unzipto)
        {
            bool flag = false;
            try
            {
                //根据原始文件，创建目录结构
                ICSharpCode.SharpZipLib.Zip.ZipInputStream zipinputstream = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(File.OpenRead(zipfile));
                // The finally closes the archive stream even when extracting an entry throws.
                try
                {
                    ICSharpCode.SharpZipLib.Zip.ZipEntry theentry;
                    string temppath = "";
                    // GetNextEntry moves to the next entry header and returns null after the last
                    // one. The Read calls below then return that entry's decompressed bytes.
                    while ((theentry = zipinputstream.GetNextEntry()) != null)
                    {
                        string directorypath = unzipto;
                        // The target folder is created on the first entry, so an archive with no
                        // entries creates nothing on disk.
                        if (!Directory.Exists(unzipto))
                        {
                            Directory.CreateDirectory(unzipto);
                        }
                        //根据Zip条目创建目录
                        string path = theentry.Name;
                        // Entries with an empty name are passed over.
                        if (!string.IsNullOrEmpty(path))
                        {
                            temppath = Path.Combine(directorypath, path);
                            // Rejects names that climb out of the target. For example, "..\x.txt"
                            // under "C:\out" resolves to "C:\x.txt" and is skipped without an
                            // error.
                            if (!IsWithinDirectory(directorypath, temppath))
                            {
                                continue;
                            }
                            // Directory entries only create their folder. They carry no data to
                            // copy.
                            if (theentry.IsDirectory)
                            {
                                Directory.CreateDirectory(temppath);
                                continue;
                            }
                            FileInfo fileInfo = new FileInfo(temppath);
                            // A file can arrive before its folder's own entry, or with no folder
                            // entry at all, so its parent folder is created here.
                            if (!Directory.Exists(fileInfo.DirectoryName))
                            {
                                Directory.CreateDirectory(fileInfo.DirectoryName);
                            }
                            if (File.Exists(temppath))
                            {
                                // An existing file with attributes such as ReadOnly is reset to
                                // Normal so that File.Create below can overwrite it.
                                if (File.GetAttributes(temppath) != FileAttributes.Normal) File.SetAttributes(temppath, FileAttributes.Normal);
                            }
                            // File.Create truncates any existing file, so this method always
                            // overwrites.
                            FileStream streamWriter = File.Create(temppath);
                            int size = 2048;
                            byte[] data = new byte[2048];
                            while (true)
                            {
                                // Read returns 0 at the end of the current entry, not at the end
                                // of the whole archive.
                                size = zipinputstream.Read(data, 0, data.Length);
                                if (size > 0)
                                {
                                    streamWriter.Write(data, 0, size);
                                }
                                else
                                {
                                    break;
                                }
                            }
                            streamWriter.Close();
                            // Restores the entry's stored modification time onto the extracted
                            // file. This runs after the writer is closed so that no later flush
                            // changes the time.
                            File.SetLastWriteTime(temppath, theentry.DateTime);
                        }
                    }
                }
                finally
                {
                    zipinputstream.Close();
                }
                // true covers every entry read, including those skipped by the directory check.
                flag = true;
                return flag;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion

        #region 压缩单个文件
        /// <summary>	
        /// 压缩单个文件
        /// </summary>
        /// <param name="fileToZip">要压缩的文件</param>
        /// <param name="zipedFile">压缩后的文件</param>
        /// <param name="compressionLevel">压缩等级</param>
        /// <param name="blockSize">每次写入大小</param>
        public static void ZipFile(string fileToZip, string zipedFile, int compressionLevel, int blockSize)
        {
            //如果文件没有找到，则报错
            if (!File.Exists(fileToZip))
            {
                // Checked up front so that no output archive is created for a missing source.
                throw new FileNotFoundException("The specified file " + fileToZip + " could not be found. Zipping aborderorted.");
            }
            using (FileStream fileStream = File.Create(zipedFile))
            {
                using (ICSharpCode.SharpZipLib.Zip.ZipOutputStream zipStream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(fileStream))
                {
                    using (FileStream streamToZip = new FileStream(fileToZip, FileMode.Open, FileAccess.Read))
                    {
                        // The entry name is the text after the last backslash, so "C:\logs\a.txt"
                        // becomes "a.txt". A path with no backslash gives LastIndexOf -1 and keeps
                        // the whole string.
                        string fileName = fileToZip.Substring(fileToZip.LastIndexOf("\\") + 1);
                        ICSharpCode.SharpZipLib.Zip.ZipEntry zipEntry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(fileName);

                        zipStream.PutNextEntry(zipEntry);
                        // The level comes straight from the caller and is set after the entry is
                        // opened.
                        zipStream.SetLevel(compressionLevel);
                        // blockSize is the read chunk size. Zero gives an empty entry because the
                        // first Read returns 0, and a negative value throws when the array is
                        // allocated.
                        byte[] buffer = new byte[blockSize];
                        int sizeRead = 0;
                        try
                        {
                            do
                            {
                                sizeRead = streamToZip.Read(buffer, 0, buffer.Length);
                                zipStream.Write(buffer, 0, sizeRead);
                            }
                            while (sizeRead > 0);
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                        streamToZip.Close();
                    }
                    // Finish writes the central directory. The Close calls here and below repeat
                    // what the enclosing using blocks also do.
                    zipStream.Finish();
                    zipStream.Close();
                }
                fileStream.Close();
            }
        }
        #endregion

        #region 压缩单个文件
        /// <summary>
        ///  压缩单个文件
        /// </summary>
        /// <param name="fileToZip">要压缩的文件</param>
        /// <param name="zipedFile">压缩后的文件</param>
        public static void ZipFile(string fileToZip, string zipedFile)
        {
            //如果文件没有找到，则报错 
            if (!File.Exists(fileToZip))
            {
                throw new FileNotFoundException("The specified file " + fileToZip + " could not be found. Zipping aborderorted.");
            }
            // The whole source is loaded into one buffer sized to the file length before the
            // archive is created, so memory use matches the file size.
            using (FileStream fileStream = File.OpenRead(fileToZip))
            {
                byte[] buffer = new byte[fileStream.Length];
                fileStream.Read(buffer, 0, buffer.Length);
                fileStream.Close();
                using (FileStream ZipFile = File.Create(zipedFile))
                {
                    using (ICSharpCode.SharpZipLib.Zip.ZipOutputStream ZipStream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(ZipFile))
                    {
                        // Same naming rule as the other single-file overload: only the part after
                        // the last backslash names the entry.
                        string fileName = fileToZip.Substring(fileToZip.LastIndexOf("\\") + 1);
                        ICSharpCode.SharpZipLib.Zip.ZipEntry ZipEntry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(fileName);
                        ZipStream.PutNextEntry(ZipEntry);
                        // This overload always uses compression level 5.
                        ZipStream.SetLevel(5);
                        ZipStream.Write(buffer, 0, buffer.Length);
                        ZipStream.Finish();
                        ZipStream.Close();
                    }
                }
            }
        }
        #endregion

        #region 压缩输出流
        /// <summary>
        /// 压缩输出流
        /// </summary>
        /// <param name="inStream">输入流</param>
        /// <param name="outStream">输出流</param>
        /// <param name="closeInStream">是否关闭输入流</param>
        /// <param name="level">压缩级别</param>
        public static void ZipStream(Stream inStream, Stream outStream, bool closeInStream, int level)
        {
            // Both streams are required. Nothing is opened or closed when either one is null.
            if (inStream == null || outStream == null)
            {
                throw new Exception("input stream or output stream is null");
            }
            try
            {
                using (ICSharpCode.SharpZipLib.Zip.ZipOutputStream zipStream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(outStream))
                {
                    // All data goes into one entry named "@". UnZip(Stream, Stream) reads back
                    // only the first entry, whatever its name.
                    ICSharpCode.SharpZipLib.Zip.ZipEntry entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry("@");
                    zipStream.PutNextEntry(entry);
                    zipStream.SetLevel(level);
                    // Passing true rewinds inStream to position 0, so the whole stream is zipped
                    // regardless of where it stands. Reading Position needs a stream that supports
                    // it.
                    Copy(inStream, zipStream, true);
                    zipStream.Finish();
                    zipStream.Close();
                }
            }
            finally
            {
                // The input is closed only when the caller asks for it, and then even if zipping
                // throws.
                if (closeInStream)
                {
                    inStream.Close();
                }
            }

        }
        #endregion

        #region 压缩目录
        /// <summary>
        /// 压缩目录
        /// </summary>
        /// <param name="strDirectory">待压缩的目录</param>
        /// <param name="zipedFile">压缩后的文件名</param>
        public static void ZipFileDirectory(string strDirectory, string zipedFile)
        {
            // File.Create truncates an existing archive. ZipSetp writes every entry, and ending
            // the using block is the only step that closes the archive here.
            using (FileStream ZipFile = File.Create(zipedFile))
            {
                using (ICSharpCode.SharpZipLib.Zip.ZipOutputStream s = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(ZipFile))
                {
                    ZipSetp(strDirectory, s, "");
                }
            }
        }
        /// <summary>
        /// Zips one directory level and recurses into subfolders. parentPath is the entry-name
        /// prefix built from folder names below the root: "" at the top and "sub\" one level down,
        /// so C:\d\sub\a.txt becomes entry "sub\a.txt".
        /// </summary>
        private static void ZipSetp(string strDirectory, ICSharpCode.SharpZipLib.Zip.ZipOutputStream s, string parentPath)
        {
            // strDirectory must be non-empty, since its last character is indexed.
            if (strDirectory[strDirectory.Length - 1] != Path.DirectorySeparatorChar)
            {
                strDirectory += Path.DirectorySeparatorChar;
            }
            // One Crc32 instance serves every file at this level and is reset before each file.
            ICSharpCode.SharpZipLib.Checksum.Crc32 crc = new ICSharpCode.SharpZipLib.Checksum.Crc32();

            // Returns both files and subdirectories. An empty subfolder produces no entry at all,
            // so it does not survive a round trip.
            string[] filenames = Directory.GetFileSystemEntries(strDirectory);
            foreach (string file in filenames)// 遍历所有的文件和目录
            {

                if (Directory.Exists(file))// 先当作目录处理如果存在这个目录就递归Copy该目录下面的文件
                {
                    string pPath = parentPath;
                    // The folder's own name, taken after the last backslash, is added to the
                    // prefix before recursing.
                    pPath += file.Substring(file.LastIndexOf("\\") + 1);
                    pPath += "\\";
                    ZipSetp(file, s, pPath);
                }
                else // 否则直接压缩文件
                {
                    //打开待压缩的文件
                    using (FileStream fs = File.OpenRead(file))
                    {
                        // The whole file is read into memory because its CRC and size are placed
                        // on the entry before PutNextEntry.
                        byte[] buffer = new byte[fs.Length];
                        fs.Read(buffer, 0, buffer.Length);
                        string tempfile = parentPath + file.Substring(file.LastIndexOf("\\") + 1);
                        ICSharpCode.SharpZipLib.Zip.ZipEntry entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(tempfile);

                        // Entries get the time of zipping, not the file's own modification time.
                        entry.DateTime = DateTime.Now;
                        entry.Size = fs.Length;
                        fs.Close();

                        crc.Reset();
                        crc.Update(buffer);

                        // Setting Size and Crc before PutNextEntry lets the entry header carry
                        // final values.
                        entry.Crc = crc.Value;
                        s.PutNextEntry(entry);

                        s.Write(buffer, 0, buffer.Length);

                    }
                }
            }
        }
        #endregion

        #region 解压
        /// <summary>
        /// 解压
        /// </summary>
        /// <param name="zipedFile">被压缩的文件名</param>
        /// <param name="strDirectory">解压文件存放路径</param>
        /// <param name="password">解压密码</param>
        /// <param name="overWrite">是否覆盖已存在的文件. 如果值为<c>true</c>则覆盖</param>
        public static void UnZip(string zipedFile, string strDirectory, string password, bool overWrite)
        {
            // An empty target means the process's current directory. A null target would fail on
            // EndsWith below.
            if (strDirectory == "")
            {
                strDirectory = Directory.GetCurrentDirectory();
            }

            // The trailing backslash lets the later paths be built by plain concatenation.
            if (!strDirectory.EndsWith("\\"))
            {
                strDirectory = strDirectory + "\\";
            }

            using (ICSharpCode.SharpZipLib.Zip.ZipInputStream s = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(File.OpenRead(zipedFile)))
            {
                // Used for entries that are encrypted in the archive.
                s.Password = password;
                ICSharpCode.SharpZipLib.Zip.ZipEntry theEntry;

                string fileName;
                while ((theEntry = s.GetNextEntry()) != null)
                {
                    string directoryName = "";
                    string pathToDirectory = "";
                    fileName = theEntry.Name;

                    //生成解压目录
                    if (fileName != "")
                        directoryName = Path.GetDirectoryName(fileName) + "\\";
                    // For "a/b.txt", Path.GetDirectoryName gives "a", so directoryName is "a\",
                    // and Path.GetFileName gives "b.txt". For a folder entry "a/", the file name
                    // is empty, so only the folder is created.
                    pathToDirectory = Path.GetFileName(fileName);
                    // Entries that resolve outside strDirectory are skipped before any folder is
                    // made for them.
                    if (!IsWithinDirectory(strDirectory, strDirectory + directoryName + pathToDirectory))
                    {
                        continue;
                    }
                    // CreateDirectory does nothing when the folder already exists. It also runs
                    // for file entries so their parent folder exists.
                    Directory.CreateDirectory(strDirectory + directoryName);

                    // Folder entries stop here. A file is written when it is new or when overWrite
                    // is true; otherwise the existing file is kept and this entry's data is not
                    // read.
                    if (pathToDirectory != "")
                    {
                        //解压文件到指定的目录
                        if ((File.Exists(strDirectory + directoryName + pathToDirectory) && overWrite) || (!File.Exists(strDirectory + directoryName + pathToDirectory)))
                        {
                            // File.Create truncates, so an overwritten file ends up holding
                            // exactly the entry's bytes.
                            using (FileStream streamWriter = File.Create(strDirectory + directoryName + pathToDirectory))
                            {
                                int size = 2048;
                                byte[] data = new byte[2048];
                                while (true)
                                {
                                    size = s.Read(data, 0, data.Length);
                                    if (size > 0)
                                    {
                                        streamWriter.Write(data, 0, size);
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                streamWriter.Close();
                            }
                        }
                    }
                }
                s.Close();
            }
        }
        #endregion

        /// <summary>
        /// Both paths are made absolute and compared case-insensitively as text. The base gets a
        /// trailing separator so that "C:\out" does not match "C:\outside\x". A path equal to the
        /// base itself, "C:\out", still counts as inside through the second test. A null or empty
        /// base means the current directory.
        /// </summary>
        private static bool IsWithinDirectory(string baseDirectory, string path)
        {
            string separator = Path.DirectorySeparatorChar.ToString();
            string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
            if (!fullBase.EndsWith(separator))
            {
                fullBase += separator;
            }
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase)
                || string.Equals(fullPath + separator, fullBase, StringComparison.OrdinalIgnoreCase);
        }

        #region 解压
        /// <summary>
        /// 解压
        /// </summary>
        /// <param name="inStream">输入流</param>
        /// <param name="outStream">输出流</param>
        public static void UnZip(Stream inStream, Stream outStream)
        {
            if (inStream == null || outStream == null)
            {
                throw new Exception("input stream or output stream is null");
            }
            using (ICSharpCode.SharpZipLib.Zip.ZipInputStream zipInput = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(inStream))
            {
                // Only the first entry is copied and any further entries are ignored. An archive
                // with no entries leaves outStream untouched.
                if (zipInput.GetNextEntry() != null)
                {
                    // Making the zip stream the owner means inStream is closed when the using
                    // block ends.
                    zipInput.IsStreamOwner = true;
                    // Passes false because the ZipInputStream is already positioned at the entry's
                    // data and is not rewound.
                    Copy(zipInput, outStream, false);
                }
            }
        }
        #endregion

        #region 压缩字节数组
        /// <summary>
        /// 压缩字节数组
        /// </summary>
        /// <param name="uncompressedByte">字节数组</param>
        /// <returns>压缩后的字节数组</returns>
        public static byte[] CompressBytes(byte[] uncompressedByte)
        {
            MemoryStream memoryStream = new MemoryStream();
            byte[] compressedByte = null;
            // BZip2, not ZIP: the output is a bare compressed stream with no entries, which
            // DeCompressBytes reads back.
            Stream zipStream = new ICSharpCode.SharpZipLib.BZip2.BZip2OutputStream(memoryStream);
            try
            {
                zipStream.Write(uncompressedByte, 0, uncompressedByte.Length);
            }
            finally
            {
                // Close writes the final BZip2 block, so ToArray is taken afterwards to get the
                // complete output. MemoryStream.ToArray still works even if closing the compressor
                // closed the memory stream.
                zipStream.Close();
            }
            compressedByte = memoryStream.ToArray();
            return compressedByte;
        }
        #endregion

        #region 流的复制方法
        /// <summary>
        /// 流的复制方法
        /// </summary>
        /// <param name="source">资源流</param>
        /// <param name="destination">目标流</param>
        /// <param name="setPostion">是否设置位置</param>
        public static void Copy(Stream source, Stream destination, bool setPostion)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }
            // Copies in 4096-byte chunks. destination is flushed once, when source reports end of
            // data.
            byte[] buffer = new byte[4096];
            int bytesRead;
            // true requires a source that supports Position. false copies from wherever the source
            // currently stands.
            if (setPostion && (source.Position != 0))
            {
                source.Position = 0;
            }
            while (true)
            {
                bytesRead = source.Read(buffer, 0, buffer.Length);
                if (bytesRead > 0)
                {
                    destination.Write(buffer, 0, bytesRead);
                }
                else
                {
                    destination.Flush();
                    break;
                }
            }
        }
        #endregion

        #region 解压文件流
        /// <summary>
        /// 解压文件流
        /// </summary>
        /// <param name="inStream">输入流</param>
        /// <param name="outStream">输出流</param>
        /// <param name="closeInStream">是否关闭输入流</param>
        public static void Decompress(Stream inStream, Stream outStream, bool closeInStream)
        {
            if (inStream == null || outStream == null)
            {
                throw new Exception("input stream or output stream is null");
            }
            // Reads BZip2 data only. ZIP archives go through UnZip.
            ICSharpCode.SharpZipLib.BZip2.BZip2InputStream zipStream = new ICSharpCode.SharpZipLib.BZip2.BZip2InputStream(inStream);
            try
            {
                // IsStreamOwner decides whether the Close below also closes inStream, which is how
                // closeInStream takes effect.
                zipStream.IsStreamOwner = closeInStream;
                Copy(zipStream, outStream, false);//zip的出口
            }
            finally
            {
                zipStream.Close();
            }
        }
        #endregion

        #region 解压文件流
        /// <summary>
        /// 解压文件流
        /// </summary>
        /// <param name="inStream">输入流</param>
        /// <param name="outStream">输出流</param>
        public static void Decompress(Stream inStream, Stream outStream)
        {
            if (inStream == null || outStream == null)
            {
                throw new Exception("input stream or output stream is null");
            }
            try
            {
                using (ICSharpCode.SharpZipLib.BZip2.BZip2InputStream zipStream = new ICSharpCode.SharpZipLib.BZip2.BZip2InputStream(inStream))
                {
                    // Unlike the overload that takes closeInStream, this one always closes the
                    // input when the using block ends.
                    zipStream.IsStreamOwner = true;//*****启用zip流，以便关流时
                    Copy(zipStream, outStream, false);//zip的出口
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion

        #region 解压文件流
        /// <summary>
        /// 解压文件流
        /// </summary>
        /// <param name="inFile">输入流</param>
        /// <param name="outStream">输出流</param>
        public static void Decompress(string inFile, Stream outStream)
        {
            // A missing file throws before anything is opened, although the message speaks of
            // streams.
            if (!File.Exists(inFile))
            {
                throw new Exception("input stream or output stream is null");
            }
            FileStream inStream = null;
            try
            {
                inStream = new FileStream(inFile, FileMode.Open, FileAccess.Read);
                // The zip stream owns the file stream, so disposing it also closes the file.
                using (ICSharpCode.SharpZipLib.BZip2.BZip2InputStream zipStream = new ICSharpCode.SharpZipLib.BZip2.BZip2InputStream(inStream))
                {
                    zipStream.IsStreamOwner = true;//*****启用zip流，以便关流时
                    Copy(zipStream, outStream, false);//zip的出口
                }
            }
            finally
            {

            }
        }
        #endregion

        #region 解压字节数组块
        /// <summary>
        /// 解压字节数组块
        /// </summary>
        /// <param name="buffer">字节数组</param>
        /// <param name="outStream">输出流</param>
        public static void DecompressBytes(byte[] buffer, Stream outStream)
        {
            if (buffer == null || outStream == null)
            {
                throw new Exception("buffer  is null");
            }
            try
            {
                MemoryStream inStream = null;//用文件流读文件
                // Wraps the compressed bytes so they can be read as the BZip2 source stream.
                inStream = new MemoryStream(buffer);
                using (ICSharpCode.SharpZipLib.BZip2.BZip2InputStream zipStream = new ICSharpCode.SharpZipLib.BZip2.BZip2InputStream(inStream))
                {
                    zipStream.IsStreamOwner = true;//*****启用zip流，以便关流时
                    Copy(zipStream, outStream, false);//zip的出口
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion

        #region 压缩流
        /// <summary>
        /// 压缩流
        /// </summary>
        /// <param name="inStream">输入流</param>
        /// <param name="outStream">输出流</param>
        /// <param name="closeInStream">是否关闭输入流</param>
        /// <param name="level">压缩级别</param>
        public static void Compress(Stream inStream, Stream outStream, bool closeInStream, int level)
        {
            if (inStream == null || outStream == null)
            {
                throw new Exception("input stream or output stream is null");
            }
            try
            {
                // Disposing the BZip2 stream writes the final block. With IsStreamOwner false,
                // outStream stays open, for example so the caller can read a MemoryStream
                // afterwards.
                using (ICSharpCode.SharpZipLib.BZip2.BZip2OutputStream zipStream = new ICSharpCode.SharpZipLib.BZip2.BZip2OutputStream(outStream, level))
                {
                    zipStream.IsStreamOwner = false;
                    // Rewinds inStream first, so the input must support Position.
                    Copy(inStream, zipStream, true);//写文件
                }
            }
            finally
            {
                if (closeInStream)
                {
                    inStream.Close();
                }
            }
        }
        #endregion

        #region 压缩方法
        /// <summary>
        /// 压缩方法
        /// </summary>
        /// <param name="inStream">输入流</param>
        /// <param name="outStream">输出流</param>
        /// <param name="level">压缩级别</param>
        public static void Compress(Stream inStream, Stream outStream, int level)
        {
            if (inStream == null || outStream == null)
            {
                throw new Exception("input stream or output stream is null");
            }
            try
            {
                using (ICSharpCode.SharpZipLib.BZip2.BZip2OutputStream zipStream = new ICSharpCode.SharpZipLib.BZip2.BZip2OutputStream(outStream, level))
                {
                    zipStream.IsStreamOwner = false;
                    Copy(inStream, zipStream, true);//写文件
                }
            }
            finally
            {
                // Unlike the overload that takes closeInStream, this one always closes the input,
                // even on failure.
                inStream.Close();
            }

        }
        #endregion

        #region 压缩
        /// <summary>
        /// 压缩
        /// </summary>
        /// <param name="inStream">输入流</param>
        /// <param name="outFile">输出文件</param>
        /// <param name="level">压缩级别</param>
        public static void Compress(Stream inStream, string outFile, int level)
        {
            FileStream outStream = null;
            if (inStream == null)
            {
                throw new Exception("input stream or output stream is null");
            }
            try
            {
                // FileMode.Create truncates an existing output file.
                outStream = new FileStream(outFile, FileMode.Create, FileAccess.Write);
                using (ICSharpCode.SharpZipLib.BZip2.BZip2OutputStream zipStream = new ICSharpCode.SharpZipLib.BZip2.BZip2OutputStream(outStream, level))
                {
                    // The file is kept open past the compressor's disposal and closed in the
                    // finally, together with inStream.
                    zipStream.IsStreamOwner = false;
                    Copy(inStream, zipStream, true);//写文件
                }
            }
            finally
            {
                if (inStream != null)
                {
                    inStream.Close();
                }

                if (outStream != null)
                {
                    outStream.Close();
                }
            }
        }
        #endregion

        #region 压缩流
        /// <summary>
        /// 压缩流
        /// </summary>
        /// <param name="srcFile">资源文件</param>
        /// <param name="outStream">输出流</param>
        /// <param name="level">压缩级别</param>
        public static void Compress(string srcFile, Stream outStream, int level)
        {
            FileStream inStream = null;
            // A null or empty path, a missing file and a null outStream all throw with the same
            // message.
            if (string.IsNullOrEmpty(srcFile) || !File.Exists(srcFile) || outStream == null)
            {
                throw new Exception("input stream or output stream is null");
            }
            try
            {
                // FileShare.ReadWrite allows the source to be opened while another handle still
                // has it open for writing.
                inStream = new FileStream(srcFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                using (ICSharpCode.SharpZipLib.BZip2.BZip2OutputStream zipStream = new ICSharpCode.SharpZipLib.BZip2.BZip2OutputStream(outStream, level))
                {
                    // outStream stays open for the caller. Only the source file is closed, in the
                    // finally.
                    zipStream.IsStreamOwner = false;
                    Copy(inStream, zipStream, true);//写文件
                }
            }
            finally
            {
                if (inStream != null)
                {
                    inStream.Close();
                }
            }
        }
        #endregion

        #region 文件压缩
        /// <summary>
        /// 文件压缩
        /// </summary>
        /// <param name="srcFile">资源文件地址</param>
        /// <param name="outFile">压缩后的文件地址</param>
        public static void CompressFile(string srcFile, string outFile)
        {
            try
            {
                // A missing source returns without an error and without creating any output.
                if (!File.Exists(srcFile))
                {
                    return;
                }
                if (File.Exists(outFile))
                {
                    // The old archive is removed first, so the output never mixes with a previous
                    // run.
                    File.Delete(outFile);
                }
                FileInfo fi = new FileInfo(srcFile);
                using (ICSharpCode.SharpZipLib.Zip.ZipOutputStream s = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(outFile)))
                {
                    s.SetLevel(9);
                    byte[] data = new byte[4096];
                    // Only the file name, not its folder, names the single entry.
                    ICSharpCode.SharpZipLib.Zip.ZipEntry entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(fi.Name);
                    // The entry records the time of zipping, not the source file's modification
                    // time.
                    entry.DateTime = DateTime.Now;
                    s.PutNextEntry(entry);
                    using (FileStream fs = File.OpenRead(srcFile))
                    {
                        int sourceBytes;
                        do
                        {
                            sourceBytes = fs.Read(data, 0, data.Length);
                            s.Write(data, 0, sourceBytes);
                        } while (sourceBytes > 0);
                    }
                    s.Finish();
                    s.Close();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion

        #region 字符串压缩
        /// <summary>
        /// 字符串压缩
        /// </summary>
        /// <param name="stringToCompress">要压缩的字符串</param>
        /// <returns>压缩后的Base64字符串</returns>
        public static string Compress(string stringToCompress)
        {
            // The string is turned into UTF-16 bytes, compressed with BZip2, then encoded as
            // Base64 so the result is plain text. DeCompress reverses the three steps in the
            // opposite order.
            byte[] wbyte = CompressToBytes(stringToCompress);
            return Convert.ToBase64String(wbyte);
        }
        #endregion

        #region 字符串压缩到字节数组
        /// <summary>
        /// 字符串压缩到字节数组
        /// </summary>
        /// <param name="stringToCompress">要压缩的字符串</param>
        /// <returns>字节数组</returns>
        public static byte[] CompressToBytes(string stringToCompress)
        {
            // Encoding.Unicode is UTF-16LE, so "ab" becomes 4 bytes before compression. The
            // decoding side must use the same encoding.
            byte[] buffer = Encoding.Unicode.GetBytes(stringToCompress);
            return CompressBytes(buffer);
        }
        #endregion

        #region 字符串解压
        /// <summary>
        /// 字符串解压
        /// </summary>
        /// <param name="stringToDecompress">要解压的字符串</param>
        /// <returns>解压后的字符串</returns>
        public static string DeCompress(string stringToDecompress)
        {
            string decomPress = string.Empty;
            if (stringToDecompress == null)
            {
                throw new ArgumentNullException("stringToDecompress", "Parameter cannot be null.");
            }
            try
            {
                // Surrounding whitespace is trimmed before Base64 decoding. Invalid Base64 throws
                // FormatException, which reaches the caller through the rethrow.
                byte[] wByte = Convert.FromBase64String(stringToDecompress.Trim());
                decomPress = Encoding.Unicode.GetString(DeCompressBytes(wByte));
            }
            catch (Exception me)
            {
                throw me;
            }
            return decomPress;
        }
        #endregion

        #region 解压字节数组块
        /// <summary>
        /// 解压字节数组块
        /// </summary>
        /// <param name="compressedByte">字节数组</param>
        /// <param name="bufferLength">解压后字节数组长度</param>
        /// <returns>解压后的字节数组</returns>
        public static byte[] DeCompressBytes(byte[] compressedByte, int bufferLength)
        {
            // The caller must know the decompressed length. If the data is longer, BlockCopy
            // throws once offset passes bufferLength; if it is shorter, the tail of the array
            // stays zero.
            byte[] unCompressedByte = new byte[bufferLength];//用来存储解压后的字节数组
            int offset = 0;
            byte[] conDecopression = new byte[4096];//解压块
            ICSharpCode.SharpZipLib.BZip2.BZip2InputStream zipStream = null;
            zipStream = new ICSharpCode.SharpZipLib.BZip2.BZip2InputStream(
                new MemoryStream(compressedByte)); //压缩前的byte[]作为内存流传给被解压流
            try
            {
                while (true)
                {
                    int readBytesCount = zipStream.Read(conDecopression, 0, conDecopression.Length);//通过压缩流获得解压后的字节数组
                    if (readBytesCount > 0)
                    {
                        System.Buffer.BlockCopy(conDecopression, 0, unCompressedByte, offset, readBytesCount); //解压后的内容添加到缓冲区
                        // offset marks where the next decompressed chunk lands in the output
                        // array.
                        offset += readBytesCount;
                    }
                    else
                    {
                        break;
                    }
                }
                return unCompressedByte;
            }
            finally
            {
                // Closing the BZip2 stream also releases the wrapping MemoryStream, whether the
                // loop finished or threw.
                zipStream.Close();
            }
        }
        #endregion

        #region 解压字节数组
        /// <summary>
        /// 解压字节数组
        /// </summary>
        /// <param name="compressedByte">字节数组</param>
        /// <returns>解压后的字节数组</returns>
        public static byte[] DeCompressBytes(byte[] compressedByte)
        {
            // A growing MemoryStream means the decompressed size need not be known in advance,
            // unlike the overload that takes bufferLength.
            MemoryStream memoryStream = new MemoryStream();
            byte[] buffer = new byte[4096];
            Stream zipStream = new ICSharpCode.SharpZipLib.BZip2.BZip2InputStream(new MemoryStream(compressedByte));
            int size;
            try
            {
                while (true)
                {
                    size = zipStream.Read(buffer, 0, buffer.Length);
                    if (size > 0)
                    {
                        memoryStream.Write(buffer, 0, size);
                    }
                    else
                    {
                        break;
                    }
                }
            }
            finally
            {
                zipStream.Close();
            }
            // ToArray returns only the bytes written, not the stream's spare capacity.
            return memoryStream.ToArray();
        }
        #endregion
    }
}
