/*
 * Creates or opens a subkey named after the printer IP under the Jalsator Port monitor's Ports key
 * in HKEY_LOCAL_MACHINE and stores the IP there as IPAddress.
 */
using Microsoft.Win32;

namespace SafePrinter.Tools
{
    public static class RegeditHelper
    {
        /// <summary>
        /// 把打印机IP注册为端口监视器的端口
        /// </summary>
        public static void AddJalsatorPort(string printerIp)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\Print\Monitors\Jalsator Port\Ports\" + printerIp))
            {
                key.SetValue("IPAddress", printerIp);
            }
        }
    }
}
