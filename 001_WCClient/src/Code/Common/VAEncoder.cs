/*
 * Runs external command-line tools to probe media files, transcode video, grab thumbnails and
 * convert audio between MP3, PCM, WAV and silk. A probe runs FFmpeg with only an input and parses
 * the stderr text into the VAFile: duration, bit rates, frame size, frame rate and frame count.
 * The async and thumbnail paths run that probe first when infoGathered is false. A background
 * encode stores its pending EncodedVA, the caller control and the input in instance fields, starts
 * the process without waiting, appends each stderr line to the log and raises OnEncodeFinished
 * when the process exits. A second background encode started on the same instance replaces those
 * fields while the first is still running. The static conversion helpers take the tool path on
 * each call and report success only by whether the output file exists.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace WCClient.Code.Common
{
    public class VAEncoder
    {
        /// <summary>
        /// Control set by the last async encode call. When it is not null, the finish event is
        /// posted to that control's thread with BeginInvoke instead of being raised on the thread
        /// that handles the process exit.
        /// </summary>
        private Control caller;

        /// <summary>
        /// Input of the most recent background encode, set together with caller and encodedVA.
        /// </summary>
        private VAFile input;

        /// <summary>
        /// 后台编码时连续没有进度输出的行数
        /// </summary>
        private int noProgressLineCount;

        /// <summary>
        /// Raised once for each background encode when its process exits, carrying the finished
        /// EncodedVA. When a caller control was given, the sender passed to handlers is that
        /// control rather than this encoder.
        /// </summary>
        public event EncodeFinishedEventHandler OnEncodeFinished;

        /// <summary>
        /// Raises OnEncodeFinished directly on the current thread, and does nothing when no handler
        /// is attached.
        /// </summary>
        protected virtual void DoEncodeFinished(EncodeFinishedEventArgs e)
        {
            if (OnEncodeFinished != null)
                OnEncodeFinished(this, e);
        }

        /// <summary>
        /// Executable run by every instance method that starts a process, so it must be set before
        /// any probe, encode or thumbnail call. The static helpers do not use it and take their
        /// tool path as a parameter.
        /// </summary>
        public string FFmpegPath
        {
            get;
            set;
        }

        /// <summary>
        /// 最近一次调用FFmpeg使用的参数
        /// </summary>
        private string Arguments
        {
            get;
            set;
        }

        /// <summary>
        /// 进行视频编码，使用指定的参数
        /// </summary>
        /// <param name="input"></param>
        /// <param name="encodingCommand"></param>
        /// <param name="outputFile"></param>
        /// <param name="getVideoThumbnail"></param>
        /// <returns></returns>
        public EncodedVA EncodeVideo(VAFile input, string encodingCommand, string outputFile, bool getVideoThumbnail)
        {
            // Blocking encode that, unlike EncodeVA, does not probe the input first. Success means
            // only that the output file exists after the process returns; the exit code is not
            // checked.
            EncodedVA encodedVA = new EncodedVA();
            // Both paths are wrapped in quotes so spaces survive, while the command is inserted
            // unchanged between them.
            string argument = "-i \"{0}\" {1} \"{2}\"";
            Arguments = string.Format(argument, input.Path, encodingCommand, outputFile);

            // RunCommand waits for the process to exit and returns its stderr text, which is where
            // FFmpeg writes progress and diagnostics. If the process cannot be started, the log is
            // empty.
            encodedVA.EncodingLog = RunCommand(Arguments);

            encodedVA.EncodedVideoPath = outputFile;

            if (File.Exists(outputFile) == true)
            {
                //编码后的视频
                encodedVA.Success = true;

                // The thumbnail is attempted only after a successful encode and is taken from the
                // input, not from the encoded file. It is saved as the output path with .png
                // appended, so out.mp4 gives out.mp4.png. ThumbnailPath stays unset if the grab
                // fails.
                if (getVideoThumbnail == true && GetVideoThumbnail(input, outputFile + ".png") == true)
                {
                    //生成了缩略图
                    encodedVA.ThumbnailPath = outputFile + ".png";
                }

            }
            else
            {
                //生成视频失败啦！
                encodedVA.Success = false;
            }

            return encodedVA;
        }

        //不阻塞，注册OnEncodeFinished事件以获取编码结果
        #region 异步视频编码,若编码结果判断编码是否成功则使用手动handler
        private EncodedVA encodedVA;

        /// <summary>
        /// Overload without a caller control, so the finish event is raised directly on the thread
        /// that handles the process exit.
        /// </summary>
        public void EncodeVAAsync(VAFile input, string encodingCommand, string outputFile, int threadCount)
        {
            EncodeVAAsync(input, encodingCommand, outputFile, null, threadCount);
        }
        /// <summary>
        /// 使用自定义命令进行编码
        /// </summary>
        /// <param name="input"></param>
        /// <param name="encodingCommand"></param>
        /// <param name="outputFile"></param>
        /// <param name="caller"></param>
        /// <param name="threadCount"></param>
        /// <remarks>
        /// 此方法不阻塞，监听OnEncodeFinished事件去获取编码结果
        /// </remarks>
        public void EncodeVAAsync(VAFile input, string encodingCommand, string outputFile, Control caller, int threadCount)
        {
            // The probe is a blocking FFmpeg run, so this method still blocks until the media
            // information has been read. Only the encode itself runs in the background.
            if (!input.infoGathered)
            {
                //获取原视频信息
                GetVideoInfo(input);
            }

            // Creates a fresh result object for each call. The log and exit handlers reach it
            // through the field, so starting another encode before the previous process exits
            // sends that process's remaining log lines and its result into the new object.
            encodedVA = new EncodedVA();

            encodedVA.EncodedVideoPath = outputFile;

            this.caller = caller;

            this.input = input;

            // Exactly one thread uses the plain input/command/output form. Any other count,
            // including 0 or a negative number, takes the resource template that also receives the
            // thread count.
            bool singleThread = threadCount.Equals(1);

            string argument;

            if (singleThread)
            {
                argument = "-i \"{0}\" {1} \"{2}\"";

                Arguments = string.Format(argument, input.Path, encodingCommand, outputFile);
            }
            else
            {
                //指定编码线程数
                argument = GetResourceString(384496);

                // The template receives its arguments in this order: input path, thread count,
                // encoding command, output path.
                Arguments = string.Format(argument, input.Path, threadCount.ToString(), encodingCommand, outputFile);
            }

            // Returns as soon as the process has started; the result arrives later through
            // OnEncodeFinished.
            createNoWindow(Arguments);
        }

        /// <summary>
        /// 自动使用命令进行视频编码
        /// </summary>
        /// <param name="input"></param>
        /// <param name="outputFile"></param>
        /// <param name="treadCount"></param>
        /// <remarks>
        /// 此方法不阻塞，监听OnEncodeFinished事件去获取编码结果
        /// </remarks>
        public void EncodeVAAsyncAutoCommand(VAFile input, string outputFile, int treadCount)
        {
            // Overload without a caller control; the finish event is raised on the process exit
            // thread.
            EncodeVAAsyncAutoCommand(input, outputFile, null, treadCount);
        }
        /// <summary>
        /// 自动使用命令进行视频编码
        /// </summary>
        /// <param name="input"></param>
        /// <param name="outputFile"></param>
        /// <param name="caller"></param>
        /// <param name="treadCount"></param>
        /// <remarks>
        /// 此方法不阻塞，监听OnEncodeFinished事件去获取编码结果
        /// </remarks>
        public void EncodeVAAsyncAutoCommand(VAFile input, string outputFile, Control caller, int treadCount)
        {
            string encodingCommand;

            if (!input.infoGathered)
            {
                //获取原视频信息
                GetVideoInfo(input);
            }

            // A probe that found no video bit rate leaves 0, so a rate is chosen from the frame
            // height. For example, height 360 is not below 180 or 260 but is below 400, giving
            // 2000; heights of 800 and above give 8000. A height of 0 (not parsed) falls into the
            // lowest tier, 400. These values are written back into input, so later reads of it see
            // them instead of 0.
            bool noVideoBitrateData = input.VideoBitRate == 0.0d;

            if (noVideoBitrateData)
            {
                //没有获取到原视频的视频码率，按视频高度设定码率
                int inputVideoHeight = input.Height;

                if (inputVideoHeight < 180)
                {
                    input.VideoBitRate = 400d;
                }
                else if (inputVideoHeight < 260)
                {
                    input.VideoBitRate = 1000d;
                }
                else if (inputVideoHeight < 400)
                {
                    input.VideoBitRate = 2000d;
                }
                else if (inputVideoHeight < 800)
                {
                    input.VideoBitRate = 5000d;
                }
                else
                {
                    input.VideoBitRate = 8000d;
                }
            }

            // A missing audio bit rate is set to 128 and also written back into input.
            bool noAudioBitrateData = input.AudioBitRate == 0.0d;

            if (noAudioBitrateData)
            {
                //没有获取到原视频的音频码率，使用128K
                input.AudioBitRate = 128d;
            }

            // The command comes from a resource template filled with the thread count, video bit
            // rate and audio bit rate. Both rates get the same resource suffix appended.
            encodingCommand = string.Format(GetResourceString(384562), treadCount.ToString(), input.VideoBitRate.ToString() + GetResourceString(384626), input.AudioBitRate.ToString() + GetResourceString(384626));

            encodedVA = new EncodedVA();

            encodedVA.EncodedVideoPath = outputFile;

            this.caller = caller;

            this.input = input;

            //开始编码
            Arguments = string.Format("-i \"{0}\" {1} \"{2}\"", input.Path, encodingCommand, outputFile);

            // Starts the background process and returns at once; listen to OnEncodeFinished for
            // the result.
            createNoWindow(Arguments);
        }

        /// <summary>
        /// 按指定参数进行视频编码
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        /// <remarks>
        /// 该方法将阻塞相应线程,返回编码日志
        /// </remarks>
        private string RunCommand(string a)
        {
            string result;

            // Blocking runner for FFmpegPath. Any exception, such as a missing or unset executable
            // path, yields an empty string instead of propagating.
            ProcessStartInfo process = new ProcessStartInfo(FFmpegPath, a);
            process.UseShellExecute = false;
            process.CreateNoWindow = true;
            process.RedirectStandardOutput = true;
            process.RedirectStandardError = true;

            try
            {
                Process pProcess = Process.Start(process);
                // Reading stderr to the end before WaitForExit means the wait cannot stall on a
                // child that is blocked writing to a full stderr pipe.
                result = pProcess.StandardError.ReadToEnd();
                pProcess.WaitForExit();
                pProcess.Close();
            }

            catch (Exception)
            {
                // A start failure is indistinguishable from a run that printed nothing; callers
                // judge success by the output file instead.
                result = String.Empty;
            }

            return result;
        }

        /// <summary>
        /// 启动新的进程以在后台进行编码
        /// </summary>
        /// <param name="a"></param>
        /// <remarks>
        /// 不阻塞并监听ErrorDataReceived事件
        /// </remarks>
        private void createNoWindow(String a)
        {
            // Starts the process without waiting. Stderr is read line by line into
            // OutputBackgroundEncodingLog, and EnableRaisingEvents must be true for Exited to call
            // BackgroundEncodingFinished.
            ProcessStartInfo process = new ProcessStartInfo(FFmpegPath, a);
            process.UseShellExecute = false;
            process.CreateNoWindow = true;
            process.RedirectStandardOutput = false;
            process.RedirectStandardError = true;

            Process p = new Process();

            p.StartInfo = process;
            p.EnableRaisingEvents = true;
            p.ErrorDataReceived += new DataReceivedEventHandler(OutputBackgroundEncodingLog);
            p.Exited += new EventHandler(BackgroundEncodingFinished);
            p.Start();
            // Must come after Start; no ErrorDataReceived events are raised until it is called.
            p.BeginErrorReadLine();
        }
        #endregion

        #region 视频转码方法
        /// <summary>
        /// 按指定参数进行视频编码
        /// </summary>
        /// <param name="input"></param>
        /// <param name="encodingCommand">FFMPEG命令</param>
        /// <param name="outputFile">输出文件路径</param>
        /// <returns></returns>
        public EncodedVA EncodeVA(VAFile input, string encodingCommand, string outputFile)
        {
            // Blocking encode that probes the input first if needed. The probe results are stored
            // on input but do not shape the command, and success is judged only by whether the
            // output file exists.
            if (!input.infoGathered)
            {
                GetVideoInfo(input);
            }

            EncodedVA encodedVA = new EncodedVA();

            string argument;

            argument = "-i \"{0}\" {1} \"{2}\"";

            Arguments = string.Format(argument, input.Path, encodingCommand, outputFile);

            encodedVA.EncodingLog = RunCommand(Arguments);

            encodedVA.EncodedVideoPath = outputFile;

            if (File.Exists(outputFile))
            {
                encodedVA.Success = true;

            }
            else
            {
                encodedVA.Success = false;
            }

            return encodedVA;
        }
        #region 音视频转码

        /// <summary>
        /// mp3转pcm格式专用格式转换
        /// </summary>
        /// <param name="inputfile"></param>
        /// <param name="outfile"></param>
        /// <param name="codec"></param>
        /// <remarks>
        /// 使用FFmpeg程序
        /// </remarks>
        public static Boolean ConvertMp3ToPcm(String inputfile, String outfile, String codec)
        {
            // Decodes to raw signed 16-bit little-endian mono samples at 24000 Hz; -y overwrites
            // an existing output file. Here codec is the path of the executable to run.
            String arg = string.Format("-i \"{0}\" {1} \"{2}\"", inputfile, "-y -f s16le -ar 24000 -ac 1", outfile);

            RunCommandSimple(arg, codec);

            // The tool's log and exit code are discarded; only the output file's existence decides
            // the result.
            return File.Exists(outfile);
        }

        /// <summary>
        /// PCM->wav格式转换，也可做其他转换
        /// </summary>
        /// <param name="inputfile"></param>
        /// <param name="outfile"></param>
        /// <param name="codec"></param>
        /// <returns></returns>
        public static Boolean ConvertPcmToWav(String inputfile, String outfile, String codec)
        {

            // The argument template and the options both come from resources. The template
            // receives them in the order input, options, output.
            String arg = string.Format(GetResourceString(384720), inputfile, GetResourceString(384798), outfile);

            RunCommandSimple(arg, codec);

            return File.Exists(outfile);
        }

        /// <summary>
        /// PCM转silk
        /// </summary>
        /// <param name="inputfile"></param>
        /// <param name="outfile"></param>
        /// <param name="codec"></param>
        /// <returns></returns>
        /// <remarks>
        /// 使用Silk_v3编码器
        /// </remarks>
        public static Boolean ConvertPcmToSilk(String inputfile, String outfile, String codec)
        {
            // Runs the silk encoder with input, output, then options. ConvertSilkToPcm shares this
            // template and passes a 24000 Hz output-rate option instead, matching the PCM format
            // the MP3 helpers read and write.
            string arg = string.Format(GetResourceString(384860), inputfile, outfile, "-tencent -bitrate 40000");

            RunCommandSimple(arg, codec);

            return File.Exists(outfile);
        }


        /// <summary>
        /// silk->pcm
        /// </summary>
        /// <param name="inputfile"></param>
        /// <param name="outfile"></param>
        /// <param name="codec"></param>
        /// <returns></returns>
        public static Boolean ConvertSilkToPcm(String inputfile, String outfile, String codec)
        {
            string arg = string.Format(GetResourceString(384860), inputfile, outfile, "-tencent -Fs_API 24000");

            RunCommandSimple(arg, codec);

            return File.Exists(outfile);
        }

        /// <summary>
        /// pcm->mp3
        /// </summary>
        /// <param name="inputfile"></param>
        /// <param name="outfile"></param>
        /// <param name="codec"></param>
        /// <returns></returns>
        /// <remarks>
        /// 使用FFmpeg程序
        /// </remarks>
        public static Boolean ConvertPcmToMp3(String inputfile, String outfile, String codec)
        {
            // A headerless PCM file cannot describe itself, so its format (s16le, 24000 Hz, mono)
            // is given as input options. The template receives the options first, then input and
            // output.
            String arg = string.Format(GetResourceString(384934), "-f s16le -ar 24000 -ac 1", inputfile, outfile);

            RunCommandSimple(arg, codec);

            return File.Exists(outfile);
        }

        /// <summary>
        /// Mp3转silk
        /// </summary>
        /// <param name="inputfile"></param>
        /// <param name="outfile"></param>
        /// <param name="ffmpeg"></param>
        /// <param name="silk_v3_encoder"></param>
        /// <returns></returns>
        public static Boolean ConvertMp3ToSilk(String inputfile, String outfile, String ffmpeg, String silk_v3_encoder)
        {
            // Two-step chain: MP3 to PCM with the FFmpeg path, then PCM to silk with the encoder
            // path. If either executable path is missing, it returns false without running
            // anything.
            String tempfile = null;

            Guid uuid;

            Boolean b1, b2, b;

            Boolean pcmexists;

            try
            {
                pcmexists = File.Exists(ffmpeg);

                if (!pcmexists || !File.Exists(silk_v3_encoder))
                {
                    b = false;
                }
                else
                {
                    uuid = Guid.NewGuid();

                    // The temporary PCM file name is the first 8 characters of a new GUID,
                    // formatted with a resource format string, plus .pcm. This is a relative path,
                    // so the file is created in the current working directory.
                    tempfile = uuid.ToString(GetResourceString(59630)).Substring(0, 8) + ".pcm";

                    b1 = ConvertMp3ToPcm(inputfile, tempfile, ffmpeg);

                    if (!b1)
                    {
                        b = false;
                    }
                    else
                    {
                        b2 = ConvertPcmToSilk(tempfile, outfile, silk_v3_encoder);

                        if (!b2)
                        {
                            b = false;
                        }
                        else
                        {
                            // The temporary file is deleted only after both steps succeed; if a
                            // step fails, it is left in place.
                            if (File.Exists(tempfile))
                            {
                                File.Delete(tempfile);
                            }

                            b = true;
                        }
                    }
                }
            }

            catch (Exception e)
            {
                // Any exception, for example from File.Delete, is written to the console and
                // reported as false.
                Console.WriteLine(e.ToString());

                b = false;
            }

            return b;
        }

        /// <summary>
        /// silk转mp3
        /// </summary>
        /// <param name="inputfile"></param>
        /// <param name="outfile"></param>
        /// <param name="ffmpeg"></param>
        /// <param name="silk_v3_decoder"></param>
        /// <returns></returns>
        public static Boolean ConvertSilkToMp3(String inputfile, String outfile, String ffmpeg, String silk_v3_decoder)
        {
            // Reverse chain: silk to PCM with the decoder path, then PCM to MP3 with the FFmpeg
            // path, using the same GUID-based temporary file.
            String tempfile = null;

            Guid uuid;

            Boolean b1, b2, b;

            Boolean pcmexists;

            try
            {
                // Both tool paths are checked before the temporary name is created or any process
                // is started.
                pcmexists = File.Exists(ffmpeg);

                if (!pcmexists || !File.Exists(silk_v3_decoder))
                {
                    b = false;
                }
                else
                {
                    uuid = Guid.NewGuid();

                    tempfile = uuid.ToString(GetResourceString(59630)).Substring(0, 8) + ".pcm";

                    // The decoder writes 24000 Hz PCM, which is the rate ConvertPcmToMp3 declares
                    // for its input.
                    b1 = ConvertSilkToPcm(inputfile, tempfile, silk_v3_decoder);
                    if (!b1)
                    {
                        b = false;
                    }
                    else
                    {
                        b2 = ConvertPcmToMp3(tempfile, outfile, ffmpeg);

                        if (!b2)
                        {
                            b = false;
                        }
                        else
                        {
                            if (File.Exists(tempfile))
                            {
                                File.Delete(tempfile);
                            }

                            b = true;
                        }
                    }
                }
            }

            catch (Exception e)
            {
                // Any exception is written to the console and reported as false.
                Console.WriteLine(e.ToString());

                b = false;
            }

            return b;
        }
        /// <summary>
        /// Same chain shape as the silk helpers, but the intermediate PCM path is supplied by the
        /// caller. It deletes any existing output and PCM files first, so the existence checks in
        /// the helpers can only see files produced by this run.
        /// </summary>
        public static Boolean ConvertMp3ToWav(String inputfile, String outfile, String pcmfile, String ffmpeg)
        {
            Boolean b1, b2, b;

            Boolean pcmexists;

            try
            {
                pcmexists = File.Exists(ffmpeg);

                if (!pcmexists)
                {
                    b = false;
                }
                else
                {
                    if (File.Exists(outfile))
                    {
                        File.Delete(outfile);
                    }

                    if (File.Exists(pcmfile))
                    {
                        File.Delete(pcmfile);
                    }

                    b1 = ConvertMp3ToPcm(inputfile, pcmfile, ffmpeg);

                    if (!b1)
                    {
                        b = false;
                    }
                    else
                    {
                        b2 = ConvertPcmToWav(pcmfile, outfile, ffmpeg);

                        if (!b2)
                        {
                            b = false;
                        }
                        else
                        {
                            if (File.Exists(pcmfile))
                            {
                                File.Delete(pcmfile);
                            }
                            b = true;
                        }
                    }
                }
            }

            catch (Exception e)
            {
                // Any exception is written to the application log and reported as false.
                LogHelper.Log("failed" + e.ToString());

                b = false;
            }

            return b;
        }
        #endregion
        #region 事件和其他

        #region 共享事件处理
        /// <summary>
        /// 后台编码结束，设置编码结果并通知外部
        /// </summary>
        /// <param name="sendingProcess"></param>
        /// <param name="e"></param>
        /// <remarks>
        /// 进程退出代码为0且输出文件存在时视为编码成功
        /// </remarks>
        void BackgroundEncodingFinished(object sendingProcess, EventArgs e)
        {
            // Called when the background process exits. Success requires both exit code 0 and an
            // existing output file. Any exception in this block is swallowed, and the process is
            // closed in either case.
            Process process = (Process)sendingProcess;

            try
            {
                int exitCode = process.ExitCode;

                bool outputExists = File.Exists(encodedVA.EncodedVideoPath);

                encodedVA.Success = exitCode.Equals(0) & outputExists;

                EncodeFinishedEventArgs args = new EncodeFinishedEventArgs();

                args.EncodedVAInfo = encodedVA;

                if (caller != null)
                {
                    // Posts the event to the caller control's thread without waiting, passing the
                    // control as the sender.
                    caller.BeginInvoke(new EncodeFinishedEventHandler(OnEncodeFinished), new object[] { caller, args });
                }
                else
                {
                    DoEncodeFinished(args);
                }

                // Resets the stall counter so a later background encode on this instance starts
                // from zero.
                noProgressLineCount = 0;
            }
            catch { }

            process.Close();
        }

        /// <summary>
        /// 后台编码日志输出
        /// </summary>
        /// <param name="sendingProcess"></param>
        /// <param name="line"></param>
        void OutputBackgroundEncodingLog(object sendingProcess, DataReceivedEventArgs line)
        {
            // Appends each stderr line to the log. Lines starting with frame= are FFmpeg's
            // progress lines and reset the counter; any other line, and the null data sent when
            // the stream closes, increments it.
            if (line.Data != null)
            {
                encodedVA.EncodingLog += line.Data + Environment.NewLine;

                if (line.Data.StartsWith("frame="))
                {
                    noProgressLineCount = 0;
                }
                else
                {
                    noProgressLineCount++;
                }
            }
            else
            {
                noProgressLineCount++;
            }

            //连续超过100行没有进度输出，结束编码进程
            if (noProgressLineCount > 100)
            {
                // The 101st consecutive non-progress line kills the process, and lines FFmpeg
                // prints before its first progress line also count toward this limit. Errors from
                // Kill, such as the process having already exited, are ignored.
                try
                {
                    ((Process)sendingProcess).Kill();
                }
                catch { }
            }

        }
        #endregion

        /// <summary>
        /// 创建视频编码缩略图
        /// </summary>
        /// <param name="input"></param>
        /// <param name="saveThumbnailTo"></param>
        /// <returns></returns>
        public Boolean GetVideoThumbnail(VAFile input, String saveThumbnailTo)
        {
            // Grabs one frame at the whole second nearest one third of the duration. For example,
            // 2:05 gives 41.67 s, which rounds to 42. Durations of 1.5 s or less give 0, because
            // Math.Round rounds 0.5 to even, and 0 is raised to 1. If no file appears, it retries
            // at second 1.
            int frame;

            TimeSpan timespan;

            String args;

            Boolean success;

            if (!input.infoGathered)
            {
                GetVideoInfo(input);
            }

            //截取视频三分之一处的画面
            timespan = TimeSpan.FromTicks(input.Duration.Ticks / 3L);

            frame = (int)Math.Round(timespan.TotalSeconds, 0);

            if (frame.Equals(0))
            {
                frame = 1;
            }

            // Format arguments: {0} is the input, {1} the output file and {2} the second. -ss
            // placed after -i seeks by decoding up to that point, -t 0.001 limits the output to a
            // single frame, and -y overwrites an existing file.
            args = String.Format("-i \"{0}\" -y -f mjpeg -ss {2} -t 0.001 \"{1}\"", input.Path, saveThumbnailTo, frame);

            RunCommand(args);

            if (File.Exists(saveThumbnailTo))
            {
                return true;
            }

            //截取失败，改为截取第1秒的画面
            args = String.Format("-i \"{0}\" -y -f mjpeg -ss {2} -t 0.001 \"{1}\"", input.Path, saveThumbnailTo, 1);

            // The fallback uses second 1, which exists in any input that is at least one second
            // long.
            RunCommand(args);

            success = File.Exists(saveThumbnailTo);

            return success;
        }

        /// <summary>
        /// 进行命令行调用专用格式转换
        /// </summary>
        /// <param name="args"></param>
        /// <param name="codec"></param>
        /// <returns></returns>
        static string RunCommandSimple(String args, String codec)
        {
            // Static twin of RunCommand that runs the given executable instead of FFmpegPath, so
            // it serves both FFmpeg and the silk tools. It returns stderr, or an empty string if
            // the process cannot be started; callers in this class ignore the return value.
            string result;
            ProcessStartInfo process = new ProcessStartInfo(codec, args);

            process.UseShellExecute = false;
            process.CreateNoWindow = true;
            process.RedirectStandardOutput = true;
            process.RedirectStandardError = true;

            try
            {
                Process pProcess = Process.Start(process);
                result = pProcess.StandardError.ReadToEnd();
                pProcess.WaitForExit();
                pProcess.Close();
            }
            catch (Exception)
            {
                result = String.Empty;
            }
            return result;
        }

        /// <summary>
        /// 获取FFmpeg编码信息
        /// </summary>
        /// <param name="input"></param>
        /// <remarks>
        /// 解析FFmpeg视频信息
        /// </remarks>
        public void GetVideoInfo(VAFile input)
        {
            // Runs FFmpeg with only an input. FFmpeg prints the stream description to stderr, and
            // that text is all the parsers below use.
            string args = string.Format("-i \"{0}\"", input.Path);

            string info = RunCommand(args);

            input.RawInfo = info;


            input.Duration = GetVideoDuration(input.RawInfo);

            input.BitRate = GetBitRate(input.RawInfo);

            // Order matters: the format, frame-rate and bit-rate parsers read the raw audio and
            // video strings set just before them.
            input.RawAudioFormat = GetRawAudioFormat(input.RawInfo);

            input.AudioFormat = GetAudioFormat(input.RawAudioFormat);

            input.RawVideoFormat = GetRawVideoFormat(input.RawInfo);

            input.VideoFormat = GetVideoFormat(input.RawVideoFormat);

            input.Width = GetVideoWidth(input.RawInfo);

            input.Height = GetVideoHeight(input.RawInfo);

            input.FrameRate = GetVideoFrameRate(input.RawVideoFormat);

            // Needs Duration and FrameRate to be filled first.
            input.TotalFrames = GetTotalFrames(input.Duration, input.FrameRate);

            input.AudioBitRate = GetAudioBitRate(input.RawAudioFormat);

            input.VideoBitRate = GetVideoBitRate(input.RawVideoFormat);

            // Set last so later calls skip the probe. It is set even when parsing found nothing,
            // which leaves zeros and empty strings.
            input.infoGathered = true;
        }

        #region 编码信息解析方法
        /// <summary>
        /// 获取视频总长度
        /// </summary>
        private TimeSpan GetVideoDuration(string a)
        {
            // Takes group 1 of a resource regex and splits it on ':' and '.'. Only exactly four
            // parts build a TimeSpan: hours, minutes and seconds, with the fourth part passed as
            // the milliseconds argument. Any other shape, or no match, gives zero.
            TimeSpan timeSpan = new TimeSpan(0L);

            Regex regexDuration = new Regex(GetResourceString(385264), RegexOptions.Compiled);

            Match regexDurationMatch = regexDuration.Match(a);

            if (regexDurationMatch.Success)
            {
                string str = regexDurationMatch.Groups[1].Value;
                string[] array = str.Split(new char[]
                {
                    ':',
                    '.'
                });
                if (array.Length == 4)
                {
                    timeSpan = new TimeSpan(0, Convert.ToInt16(array[0]), Convert.ToInt16(array[1]), Convert.ToInt16(array[2]), Convert.ToInt16(array[3]));
                }
            }

            return timeSpan;
        }

        /// <summary>
        /// 获取总码率
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        private double GetBitRate(string a)
        {
            // Parses group 1 of the resource regex as a double; stays 0 when there is no match or
            // the parse fails.
            double result = 0.0d;

            Regex regexBitRate = new Regex(GetResourceString(385320), RegexOptions.Compiled);

            Match regexBitRateMatch = regexBitRate.Match(a);

            if (regexBitRateMatch.Success)
            {
                Double.TryParse(regexBitRateMatch.Groups[1].Value, out result);
            }
            return result;
        }

        /// <summary>
        /// 获原视频音频编码信息
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        private String GetRawAudioFormat(string a)
        {
            // Uses the whole match, not a group, of the audio regex with "Audio: " removed;
            // returns empty when there is no match.
            String rawAudioFormat = string.Empty;

            Regex r = new Regex(GetResourceString(385368), RegexOptions.Compiled);
            Match ms = r.Match(a);

            if (ms.Success)
            {
                rawAudioFormat = ms.Value;
            }

            return rawAudioFormat.Replace("Audio: ", "");
        }

        /// <summary>
        /// 获取视频音频编码信息
        /// </summary>
        /// <returns></returns>
        private String GetAudioFormat(string rawAudioFormat)
        {
            // Returns the first comma-separated field, the part before the first comma. For an
            // empty raw string, Split returns one empty element, so the result is empty rather
            // than an exception.
            String[] a = rawAudioFormat.Split(new string[] { "," }, StringSplitOptions.None);

            return a[0].Replace("Audio: ", "");
        }

        /// <summary>
        /// 获原视频高级码信息
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        private string GetRawVideoFormat(string a)
        {
            // Uses the whole match of the video regex with "Video: " removed; returns empty when
            // there is no match.
            string rawVideoFormat = string.Empty;

            Regex regexVideoFormat = new Regex(GetResourceString(385414), RegexOptions.Compiled);

            Match regexVideoFormatMatch = regexVideoFormat.Match(a);

            if (regexVideoFormatMatch.Success)
            {
                rawVideoFormat = regexVideoFormatMatch.Value;
            }

            return rawVideoFormat.Replace("Video: ", "");
        }

        /// <summary>
        /// 获原视频视频编码信息
        /// </summary>
        /// <returns></returns>
        private String GetVideoFormat(string rawVideoFormat)
        {
            // Returns the first comma-separated field of the raw video description, or empty for
            // an empty input.
            String[] a = rawVideoFormat.Split(new string[] { "," }, StringSplitOptions.None);

            return a[0].Replace("Video: ", "");
        }

        /// <summary>
        /// 获取视频宽度
        /// </summary>
        private int GetVideoWidth(String a)
        {
            // Width and height share one resource regex: group 1 is the width and group 2 the
            // height. Each is 0 when there is no match.
            int width = 0;

            Regex r = new Regex(GetResourceString(385460), RegexOptions.Compiled);

            Match ms = r.Match(a);


            if (ms.Success)
            {
                Int32.TryParse(ms.Groups[1].Value, out width);
            }
            return width;
        }

        /// <summary>
        /// 获取视频高度
        /// </summary>
        private int GetVideoHeight(String a)
        {
            // Same regex as GetVideoWidth, reading group 2.
            int height = 0;

            Regex r = new Regex(GetResourceString(385460), RegexOptions.Compiled);

            Match ms = r.Match(a);


            if (ms.Success)
            {
                Int32.TryParse(ms.Groups[2].Value, out height);
            }
            return height;
        }

        /// <summary>
        /// 获取视频帧率
        /// </summary>
        private double GetVideoFrameRate(string a)
        {
            // Scans the comma-separated fields of the raw video description in order. The first
            // field containing either resource token, checked in that order within each field, has
            // the token removed, one resource substring replaced by another, is trimmed and
            // parsed. Returns 0 when no field matches or the parse fails.
            String[] strCodecInfo = a.Split(new string[] { "," }, StringSplitOptions.None);

            double codecsReslt = 0d;

            for (int i = 0; i < strCodecInfo.Length; i++)
            {
                string item = strCodecInfo[i];
                if (item.ToLower().Contains(GetResourceString(385502)))
                {

                    Double.TryParse(item.ToLower().Replace(GetResourceString(385502), "").Replace(GetResourceString(18736), GetResourceString(444)).Trim(), out codecsReslt);

                    return codecsReslt;
                }
                else if (item.ToLower().Contains(GetResourceString(385512)))
                {

                    Double.TryParse(item.ToLower().Replace(GetResourceString(385512), "").Replace(GetResourceString(18736), GetResourceString(444)).Trim(), out codecsReslt);

                    return codecsReslt;
                }

            }
            return codecsReslt;
        }

        /// <summary>
        /// 获取音频比特率
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        private double GetAudioBitRate(string a)
        {
            // Scans the comma-separated fields of the raw audio description. The first field
            // containing the resource token is stripped, has the same substring replacement as the
            // frame-rate parser applied, and is parsed. Returns 0 if nothing matches.
            String[] items = a.Split(new string[] { "," }, StringSplitOptions.None);

            double result = 0.0d;

            for (int i = 0; i < items.Length; i++)
            {
                string item = items[i];
                if (item.ToLower().Contains(GetResourceString(385522)))
                {
                    Double.TryParse(item.ToLower().Replace(GetResourceString(385522), "").Replace(GetResourceString(18736), GetResourceString(444)).Trim(), out result);

                    return result;
                }
            }
            return result;
        }

        /// <summary>
        /// 获取视频码率
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        private double GetVideoBitRate(string a)
        {
            // Same scan over the raw video description; returns 0 when no field matches or the
            // parse fails.
            String[] items = a.Split(new string[] { "," }, StringSplitOptions.None);

            double result = 0.0d;

            for (int i = 0; i < items.Length; i++)
            {
                string item = items[i];
                if (item.ToLower().Contains(GetResourceString(385522)))
                {
                    Double.TryParse(item.ToLower().Replace(GetResourceString(385522), "").Replace(GetResourceString(18736), GetResourceString(444)).Trim(), out result);

                    return result;
                }
            }
            return result;
        }


        /// <summary>
        /// 获取视频总帧数
        /// </summary>
        private long GetTotalFrames(TimeSpan duration, double frameRate)
        {
            // Duration in seconds times frames per second, rounded. For example, 125 s at 25 fps
            // gives 3125; a zero duration or frame rate gives 0.
            var result = (long)Math.Round(duration.TotalSeconds * frameRate, 0);

            return result;
        }
        #endregion

        private static string GetResourceString(int id)
        {
            // Looks up text by number in ResourceHost.ResourceTable. Every template, regex and
            // token referenced by number in this class comes from here.
            return (string)ResourceHost.ResourceTable.GetString(id);
        }

        #endregion
        #endregion
    }
}
