using System;
using System.Diagnostics;

namespace BELDARIO.Exam.BLL.OtherComponents
{
    /// <summary>
    /// 执行系统自带的Cmd
    /// </summary>
    public class ExecuteCommandLine
    {
        /// <summary>
        /// 执行系统自身的Cmd
        /// </summary>
        /// <param name="command">执行的命令</param>
        /// <param name="seconds">等待命令行返回的时间</param>
        /// <returns></returns>
        public static string Execute(string command, int seconds)
        {
            // Returns an empty string when the command is null or empty, when the process fails to
            // start, or when any exception is thrown.
            string output = ""; //输出字符串  
            if (command != null && !command.Equals(""))
            {
                Process process = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = "cmd.exe";//设定需要执行的命令  
                // Running through cmd.exe with /C lets the command use shell built-ins and pipes,
                // and the shell exits once the command finishes.
                startInfo.Arguments = "/C " + command; //“/C”表示执行完命令后马上退出  
                startInfo.UseShellExecute = false;//不使用系统外壳程序启动  
                startInfo.RedirectStandardInput = false;//不重定向输入  
                // ReadToEnd below needs the output redirected, and redirecting requires
                // UseShellExecute to be false.
                startInfo.RedirectStandardOutput = true; //重定向输出 
                startInfo.CreateNoWindow = true;//不创建窗口  
                process.StartInfo = startInfo;
                try
                {
                    if (process.Start())//开始进程  
                    {
                        var outputTask = process.StandardOutput.ReadToEndAsync();//读取进程的输出  
                        // Zero means wait without a limit. Any other value goes to WaitForExit,
                        // which takes milliseconds.
                        if (seconds == 0)
                        {
                            process.WaitForExit();//这里无限等待进程结束  
                        }
                        else
                        {
                            process.WaitForExit(seconds); //等待进程结束，等待时间为指定的毫秒  
                        }
                        // Output is read while waiting. After a timed-out wait, the result
                        // still blocks until the process closes its output.
                        output = outputTask.Result;//读取进程的输出  
                    }
                }
                catch
                {
                }
                finally
                {
                    if (process != null)
                        process.Close();
                }
            }
            return output;
        }
    }
}
