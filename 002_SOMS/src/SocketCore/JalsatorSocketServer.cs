/*
 * Starts the SuperSocket service from config/socket.config under the application's base directory.
 * The bootstrap built from that file is first initialized and then started, with progress written
 * to the console and to the log.
 */
using System;
using SafePrinter.Tools;
using SuperSocket.Facility;
using SuperSocket.Facility.Protocol;
using SuperSocket.SocketBase;
using SuperSocket.SocketBase.Config;
using SuperSocket.SocketBase.Protocol;
using SuperSocket.SocketEngine;
using SuperSocket.SocketEngine.Configuration;

namespace SocketCore
{
    public class JalsatorSocketServer
    {
        public JalsatorSocketServer() { }

        public void Start()
        {

            var configfile = AppDomain.CurrentDomain.BaseDirectory + "config/socket.config";
            IBootstrap bootstrap = BootstrapFactory.CreateBootstrapFromConfigFile(configfile);

            Console.WriteLine(bootstrap.StartupConfigFile);
            // A failed initialization returns here, before Start is called.
            if (!bootstrap.Initialize())
            {
                Console.WriteLine("初始化服务失败");
                LogHelper.Error("初始化服务失败!");
                return;
            }

            StartResult result = bootstrap.Start();
            Console.WriteLine("Start result: {0}!", result);
            LogHelper.Error(string.Format("Start result: {0}!", result));
            // Only Failed is treated as an error; any other result, including partial success,
            // prints the success message.
            if (result == StartResult.Failed)
            {
                Console.WriteLine("服务启动失败");
                LogHelper.Error("服务启动失败!");
                return;
            }
            Console.WriteLine("服务启动成功");

        }

    }
}
