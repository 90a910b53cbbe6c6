// Stand-in for SuperSocket (the package registry does not serve it): reads the servers of an XML
// config file and starts them.
using System;
using System.Collections.Generic;
using System.Xml;
using log4net;
using SuperSocket.SocketBase;
using SuperSocket.SocketBase.Config;
using SuperSocket.SocketEngine.Configuration;

namespace SuperSocket.SocketEngine.Configuration
{
    /// <summary>
    /// The servers of a config file: &lt;server name="" serverType="type, assembly" ip="Any" port=""/&gt;
    /// under /configuration/superSocket/servers.
    /// </summary>
    public class SocketServiceConfig : IRootConfig
    {
        public List<Server> Servers = new List<Server>();
    }

    public class Server : IServerConfig
    {
        public string Name { get; set; }

        public string ServerType { get; set; }

        public string Ip { get; set; }

        public int Port { get; set; }
    }
}

namespace SuperSocket.SocketEngine
{
    public static class BootstrapFactory
    {
        public static IBootstrap CreateBootstrapFromConfigFile(string config)
        {
            return new DefaultBootstrap(config);
        }
    }

    class DefaultBootstrap : IBootstrap
    {
        private readonly SocketServiceConfig rootConfig = new SocketServiceConfig();
        private readonly List<IAppServer> servers = new List<IAppServer>();

        public DefaultBootstrap(string startupConfigFile)
        {
            StartupConfigFile = startupConfigFile;
        }

        public string StartupConfigFile { get; private set; }

        /// <summary>
        /// Reads the config file, creates each server from its type and sets it up; false when the
        /// file, a type or a setup fails.
        /// </summary>
        public bool Initialize()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(StartupConfigFile);
                foreach (XmlElement node in doc.SelectNodes("/configuration/superSocket/servers/server"))
                {
                    Server config = new Server
                    {
                        Name = node.GetAttribute("name"),
                        ServerType = node.GetAttribute("serverType"),
                        Ip = node.GetAttribute("ip"),
                        Port = int.Parse(node.GetAttribute("port"))
                    };
                    IAppServer server = (IAppServer)Activator.CreateInstance(Type.GetType(config.ServerType, true), true);
                    if (!server.Setup(rootConfig, config))
                    {
                        return false;
                    }
                    rootConfig.Servers.Add(config);
                    servers.Add(server);
                }
                return servers.Count > 0;
            }
            catch (Exception ex)
            {
                LogManager.GetLogger("SuperSocket").Error("Initialize failed: " + ex.Message);
                return false;
            }
        }

        public StartResult Start()
        {
            int started = 0;
            foreach (IAppServer server in servers)
            {
                if (server.Start())
                {
                    started++;
                }
            }
            if (started == 0)
            {
                return StartResult.Failed;
            }
            return started == servers.Count ? StartResult.Success : StartResult.PartialSuccess;
        }
    }
}
