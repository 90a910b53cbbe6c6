/*
 * Gathers Windows host operations used for printer setup: widening file and folder ACLs, detecting
 * OS bitness and version, running shell commands and restarting services. Driver and printer
 * installation build rundll32 printui command lines, pass each text argument through
 * SanitizeArgument, and hand the line to ExcuteCMD, which feeds it to a cmd.exe process and
 * returns the printed text. Failures on those paths come back as the exception message rather than
 * being thrown. The current user ID comes from a native call that is retried once a second until
 * it succeeds.
 */
using System;
using System.Linq;
using System.Management;
using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;

namespace SafePrinter.Tools
{
    /// <summary>
    /// The class has no fields, so calls share no state.
    /// </summary>
    public static class WindowManager
    {
        /// <summary>
        /// 获取用户ID
        /// </summary>
        /// <param name="szUserid"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        [DllImport("_GetUserID_Wrapper.dll", EntryPoint = "fn_GetUserID", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public extern static int fn_GetUserID(StringBuilder szUserid, uint len);

        /// <summary>
        /// 给文件添加权限
        /// </summary>
        /// <param name="filePath"></param>
        public static void AddSecurityControll2File(string filePath)
        {
            //get the security descriptor from the file.
            FileInfo infoDir = new FileInfo(filePath);

            //get the file access controls
            FileSecurity dSecurity = infoDir.GetAccessControl();

            //add new file system access rule: Full Control for the account this program runs as
            dSecurity.AddAccessRule(new FileSystemAccessRule(WindowsIdentity.GetCurrent().User,
                                   FileSystemRights.FullControl, AccessControlType.Allow));
            //add new file system access rule: Users may read the file but not change it
            dSecurity.AddAccessRule(new FileSystemAccessRule("Users",
                                   FileSystemRights.ReadAndExecute, AccessControlType.Allow));

            //apply the changes and commit the security descriptor back to the file
            infoDir.SetAccessControl(dSecurity);
        }

        /// <summary>
        /// 给文件夹添加权限
        /// </summary>
        /// <param name="dirPath"></param>
        public static void AddSecurityController2Folder(string dirPath)
        {
            DirectoryInfo dInfo = new DirectoryInfo(dirPath);
            DirectorySecurity dSecurity = dInfo.GetAccessControl(AccessControlSections.All);
            // ContainerInherit plus ObjectInherit with PropagationFlags.None make both rules apply
            // to the folder itself and be inherited by its subfolders and files.
            InheritanceFlags iFlags = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;
            // Full control for the account this program runs as; Users may read but not change.
            FileSystemAccessRule fsR = new FileSystemAccessRule(WindowsIdentity.GetCurrent().User, FileSystemRights.FullControl, iFlags, PropagationFlags.None, AccessControlType.Allow);
            FileSystemAccessRule fsR1 = new FileSystemAccessRule("Users", FileSystemRights.ReadAndExecute, iFlags, PropagationFlags.None, AccessControlType.Allow);

            bool modified = false;
            // With Add, the rights are merged into an existing allow rule for the same account
            // instead of adding a second entry.
            dSecurity.ModifyAccessRule(AccessControlModification.Add, fsR, out modified);
            dSecurity.ModifyAccessRule(AccessControlModification.Add, fsR1, out modified);

            // Nothing changes on disk until the edited descriptor is written back here; without
            // the right to change permissions this throws to the caller.
            dInfo.SetAccessControl(dSecurity);
        }

        /// <summary>
        /// 获取操作系统位数
        /// </summary>
        /// <returns></returns>
        public static int GetOSBit()
        {
            try
            {
                string architecture = string.Empty;

                ConnectionOptions connection = new ConnectionOptions();
                ManagementScope scope = new ManagementScope("\\\\localhost", connection);
                // AddressWidth is the word size the running OS uses, so a 64-bit CPU under 32-bit
                // Windows reports 32.
                ObjectQuery objectQuery = new ObjectQuery("select AddressWidth from win32_Processor");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, objectQuery);
                ManagementObjectCollection collection = searcher.Get();
                // With several processors the last one's value wins; with none, architecture stays
                // empty and int.Parse throws.
                foreach (ManagementObject obj in collection)
                {
                    architecture = obj["AddressWidth"].ToString();
                }

                return int.Parse(architecture);
            }
            catch (Exception ex)
            {
                // Any failure, such as a WMI error or a value that does not parse, falls back to
                // 32.
                return 32;
            }
        }

        /// <summary>
        /// 执行CMD命令
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public static string ExcuteCMD(string cmd)
        {
            string result = "";
            try
            {

                // The command is typed into cmd.exe's standard input instead of being passed with
                // /c, so the result is everything cmd.exe prints to standard output, not only the
                // command's own output.
                Process process = new Process();
                process.StartInfo.FileName = "cmd.exe";

                // Standard error is not captured, so error text from the command is absent from
                // the result.
                process.StartInfo.RedirectStandardError = false;//重定向标准错误        
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardInput = true;//接受来自调用程序的输入信息            
                process.StartInfo.RedirectStandardOutput = true;//由调用程序获取输出信息        

                process.StartInfo.CreateNoWindow = false;

                process.Start();//启动程序
                process.StandardInput.WriteLine(cmd);
                // Closing the input lets cmd.exe exit once the command has run; all its output is
                // read.
                process.StandardInput.Close();
                // Output is read to the end before WaitForExit, so a full output pipe cannot stall
                // cmd.exe while this thread waits for it.
                result = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                process.Close();
            }
            catch (Exception ex)
            {
                // A start or stream failure returns the exception message in place of output, so
                // the caller always gets a string.
                result = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// 去除参数中可能改变命令行的字符
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string SanitizeArgument(string value)
        {
            // Null passes through, and string concatenation in the callers then treats it as empty
            // text.
            if (value == null)
            {
                return value;
            }

            // Removing double quotes keeps a value from closing the quoted argument it sits in,
            // and removing CR and LF keeps it from starting another line for cmd.exe. For example,
            // a"b followed by a newline and c becomes abc. Every other character passes unchanged.
            return value.Replace("\"", "").Replace("\r", "").Replace("\n", "");
        }

        /// <summary>
        /// 注册驱动
        /// </summary>
        /// <param name="driverPath"></param>
        /// <returns>命令行的输出，出错时为错误信息</returns>
        public static string RegistDriver(string driverPath)
        {
            string result = "";
            try
            {
                // /if installs from the INF named by /f, and /u reuses a driver already present.
                // The path is quoted so spaces survive.
                string cmd = "rundll32 printui,PrintUIEntry /u /if /f \"" + SanitizeArgument(driverPath) + "\"";
                result = ExcuteCMD(cmd);
            }
            catch (Exception ex)
            {
                result = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// 通过运行dll方法添加打印机
        /// </summary>
        /// <param name="printerName"></param>
        /// <param name="infPath"></param>
        /// <returns>命令行的输出，出错时为错误信息</returns>
        public static string AddPrinter(string printerName, string infPath, string portName,string typeName,int index )
        {
            string result="";
            try
            {
                // With index 2, printer P1, INF C:\d.inf, port LPT1: and model M, this becomes
                // rundll32 printui.dll,PrintUIEntry /n /u /t[2] /if /b "P1" /f "C:\d.inf" /r
                // "LPT1:" /m "M" /z. /b names the printer, /r sets its port and /m sets the driver
                // model, and index is inserted as a plain number.
                string cmd = @"rundll32 printui.dll,PrintUIEntry /n /u /t["+index+"] /if /b \"" + SanitizeArgument(printerName) + "\" /f \"" + SanitizeArgument(infPath) + "\" /r \""+SanitizeArgument(portName)+"\" /m \""+SanitizeArgument(typeName)+"\" /z";
                result = ExcuteCMD(cmd);
            }
            catch (Exception ex)
            {
                result = ex.Message;
            }

            return result;


        }

        /// <summary>
        /// 获取操作系统信息
        /// </summary>
        /// <returns></returns>
        public static string GetSysInfo()
        {
            string result = "";
            OperatingSystem os = Environment.OSVersion;
            PlatformID id = os.Platform;
            int major = os.Version.Major;//主版本
            int minor = os.Version.Minor;//次版本

            // Only XP and Windows 7 are recognised; any other version, such as 6.2, returns an
            // empty string. On a 64-bit OS, version 6.1 gives WIN764.
            if (Environment.Is64BitOperatingSystem)
            {
                // 64-bit XP reports version 5.2.
                if (id == PlatformID.Win32NT && major == 5 && minor == 2)
                {
                    result = "XP64";
                }

                if (id == PlatformID.Win32NT && major == 6 && minor == 1)
                {
                    result = "WIN764";
                }
            }
            else
            {
                // 32-bit XP reports 5.1, while the 64-bit edition handled above reports 5.2.
                if (id == PlatformID.Win32NT && major == 5 && minor == 1)
                {
                    result = "XP";
                }

                if (id == PlatformID.Win32NT && major == 6 && minor == 1)
                {
                    result = "WIN7";
                }
            }

            return result;
        }

        /// <summary>
        /// 获取当前系统用户ID
        /// </summary>
        /// <returns></returns>
        public static string GetCurrentSystemUserID()
        {
            string userID = "";
            StringBuilder sbr = new StringBuilder(200);
            int nRetval = 1;//1-初始化失败

            // Up to 149 attempts are made, each after a one-second sleep, so a call that keeps
            // failing blocks the caller for about 149 seconds. A success ends the loop at once.
            for (int i = 1; i < 150; i++)
            {
                System.Threading.Thread.Sleep(1000);
                // A return of 0 means success, with the ID left in sbr; any other value counts as
                // a failure.
                nRetval = fn_GetUserID(sbr, 255);
                if (nRetval == 0)
                {
                    break;
                }
            }

            // When every attempt fails the method returns an empty string, not null.
            if (nRetval == 0)
            {
                userID = sbr.ToString();
            }

            return userID;
        }

        /// <summary>
        /// Stops the named local service if it accepts stop requests, then starts it if it is
        /// stopped. Each wait lasts at most 30 seconds, and a timeout throws
        /// System.ServiceProcess.TimeoutException to the caller.
        /// </summary>
        public static void RestartWinService(string serName)
        {
            using ServiceController ctrService = new ServiceController();
            ctrService.ServiceName = serName;
            TimeSpan timeout = TimeSpan.FromMilliseconds(30 * 1000);

            // 停止windows服务    
            if (ctrService.CanStop == true)
            {
                ctrService.Stop();
                ctrService.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped, timeout);
            }

            // WaitForStatus refreshes the cached status, so this reads the state after the stop. A
            // running service that cannot stop is left alone, and one that is already stopped is
            // simply started.
            if (ctrService.Status == ServiceControllerStatus.Stopped)
            {
                ctrService.Start();
                ctrService.WaitForStatus(ServiceControllerStatus.Running, timeout);
            }

        }


    }
}
