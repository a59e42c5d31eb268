/*
 * Runs a command line through a hidden interpreter process and finds or ends processes by name.
 * ExcuteDosCommand starts the program from GetCmdPath in Config.AppStartPath, writes the command
 * to its redirected standard input and blocks until it exits. CheckProcessExists and
 * KillProcessExists share one matching rule: an empty file name matches every process with the
 * given name; otherwise the main module's full path must equal it exactly.
 */
using System;
using System.Diagnostics;
using System.IO;
namespace WCClient.Code.Common
{
    /// <summary>
    /// Dos命令操作类
    /// </summary>
    public partial class WinCmdHelper
    {

        /// <summary>
        /// 执行dos命令(用于界面程序)
        /// </summary>
        /// <param name="cmd">要执行的dos命令</param>
        /// <param name="isShowCmdWindow">是否显示程序进程Dos窗口，默认不显示</param>
        /// <param name="isCloseCmdProcess">执行完毕后是否关闭进程，默认关闭</param>
        public static void ExcuteDosCommand(string cmd, bool isShowCmdWindow = false, bool isCloseCmdProcess = true)
        {
            try
            {
                Process pCmd = new Process();
                pCmd.StartInfo.FileName = GetCmdPath();             
                pCmd.StartInfo.CreateNoWindow = !isShowCmdWindow;
                pCmd.StartInfo.RedirectStandardError = true;
                pCmd.StartInfo.RedirectStandardInput = true;
                pCmd.StartInfo.RedirectStandardOutput = true;

                // UseShellExecute must be false for the standard streams to be redirected;
                // Process.Start refuses redirection otherwise.
                pCmd.StartInfo.UseShellExecute = false;
                pCmd.StartInfo.WorkingDirectory = Config.AppStartPath;
                pCmd.OutputDataReceived += (sender, e) =>
                {
                    if (!string.IsNullOrEmpty(e.Data))
                    {
                    }
                };
                pCmd.Start();
                StreamWriter writer = pCmd.StandardInput;
                // Both readers start before anything is written, so output and error are drained
                // as they arrive and a full pipe cannot stall the child while WaitForExit waits.
                pCmd.BeginOutputReadLine();
                pCmd.BeginErrorReadLine();
                if (!string.IsNullOrEmpty(cmd))
                {
                    writer.WriteLine(cmd);
                }
                // Closing standard input signals end of input, letting an interpreter that reads
                // commands until then finish instead of keeping WaitForExit blocked.
                writer.Close();
                pCmd.WaitForExit();
                if (isCloseCmdProcess)
                {                   
                    pCmd.Close();
                }                               
            }
            catch (Exception ex)
            {
            	throw ex;
            }
        }
        /// <summary>
        /// 检查应用程序是否在运行
        /// </summary>
        /// <param name="processName">进程名</param>
        /// <param name="processFileName">进程文件名</param>
        /// <returns></returns>
        public static bool CheckProcessExists(string processName, string processFileName)
        {
            // An empty array leaves result false.
            Process[] processes = Process.GetProcessesByName(processName);         
            bool result = false;
            foreach (Process processItem in processes)
            {
                // With no file name, the first process carrying the name is enough.
                if (string.IsNullOrEmpty(processFileName))
                {
                    result = true;
                    break;
                }
                //判断File名是否相同 
                if (processFileName == processItem.MainModule.FileName)
                {
                    result = true;
                    break;
                }
            }         
            return result;
        }
        /// <summary>
        /// 关闭应用程序
        /// </summary>
        /// <param name="processName">进程名</param>
        /// <param name="processFileName">进程文件名</param>
        /// <returns></returns>
        public static bool KillProcessExists(string processName, string processFileName)
        {         
            try
            {
                Process[] processes = Process.GetProcessesByName(processName);
                // Every matching process is killed, not just the first one found.
                for (int i = 0; i < processes.Length; i++)
                {
                    Process processItem = processes[i];
                    if (string.IsNullOrEmpty(processFileName))
                    {
                        processItem.Kill();
                        processItem.Close();                        
                    }
                    else
                    {
                        //判断File名是否相同                   
                        if (processFileName == processItem.MainModule.FileName)
                        {
                            processItem.Kill();                            
                            processItem.Close();
                        }
                    }     
                }
            }
            catch
            {
                // Any exception, such as from MainModule or Kill, ends the loop here, so processes
                // earlier in the array may already have been killed when false is returned.
                return false;
            }     
          
            // True is also returned when no process matched.
            return true;           
        }
    }
}
