// Stand-in for SuperSocket (the package registry does not serve it): the members that SOMS and
// CommandCore.Command use, listening on TCP for real.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using log4net;
using SuperSocket.SocketBase.Command;
using SuperSocket.SocketBase.Config;
using SuperSocket.SocketBase.Protocol;

namespace SuperSocket.SocketBase
{
    public enum CloseReason
    {
        ClientClosing,
        SocketError
    }

    public enum StartResult
    {
        None,
        Success,
        PartialSuccess,
        Failed
    }

    public interface IBootstrap
    {
        string StartupConfigFile { get; }

        bool Initialize();

        StartResult Start();
    }

    /// <summary>
    /// What the bootstrap calls on a server, whatever its session and request types.
    /// </summary>
    interface IAppServer
    {
        bool Setup(IRootConfig rootConfig, IServerConfig config);

        bool Start();
    }

    /// <summary>
    /// Listens on the configured ip and port; each connection gets its own session on its own
    /// thread, and each request goes to the command whose name equals its Key.
    /// </summary>
    public abstract class AppServer<TSession, TRequestInfo> : IAppServer
        where TSession : AppSession<TSession, TRequestInfo>, new()
        where TRequestInfo : class, IRequestInfo
    {
        private readonly IReceiveFilterFactory<TRequestInfo> receiveFilterFactory;
        private readonly Dictionary<string, CommandBase<TSession, TRequestInfo>> commands = new Dictionary<string, CommandBase<TSession, TRequestInfo>>();
        private IServerConfig serverConfig;
        private TcpListener listener;

        protected AppServer(IReceiveFilterFactory<TRequestInfo> receiveFilterFactory)
        {
            this.receiveFilterFactory = receiveFilterFactory;
        }

        /// <summary>
        /// Keeps the config and finds the commands in the server type's assembly.
        /// </summary>
        protected virtual bool Setup(IRootConfig rootConfig, IServerConfig config)
        {
            serverConfig = config;
            foreach (Type type in GetType().Assembly.GetTypes())
            {
                if (!type.IsAbstract && typeof(CommandBase<TSession, TRequestInfo>).IsAssignableFrom(type))
                {
                    var command = (CommandBase<TSession, TRequestInfo>)Activator.CreateInstance(type);
                    commands[command.Name] = command;
                }
            }
            return true;
        }

        protected virtual void OnStarted()
        {
        }

        /// <summary>
        /// This stub has no Stop, so OnStopped is never called; in SuperSocket, stopping the server
        /// calls it.
        /// </summary>
        protected virtual void OnStopped()
        {
        }

        bool IAppServer.Setup(IRootConfig rootConfig, IServerConfig config)
        {
            return Setup(rootConfig, config);
        }

        bool IAppServer.Start()
        {
            try
            {
                // Only "Any" is read as a wildcard here. SuperSocket also takes "IPv6Any", which
                // this stub passes to IPAddress.Parse, so the listen fails and Start gives false.
                IPAddress address = serverConfig.Ip == "Any" ? IPAddress.Any : IPAddress.Parse(serverConfig.Ip);
                listener = new TcpListener(address, serverConfig.Port);
                listener.Start();
            }
            catch (Exception ex)
            {
                LogManager.GetLogger("SuperSocket").Error("Server " + serverConfig.Name + " failed to listen: " + ex.Message);
                return false;
            }
            new Thread(AcceptClients) { IsBackground = true }.Start();
            OnStarted();
            return true;
        }

        private void AcceptClients()
        {
            while (true)
            {
                Socket socket = listener.AcceptSocket();
                TSession session = new TSession();
                IReceiveFilter<TRequestInfo> filter = receiveFilterFactory.CreateFilter();
                // Each session runs a blocking receive loop on its own thread, where SuperSocket
                // uses asynchronous socket operations.
                new Thread(() => session.Run(socket, filter, commands)) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>
    /// One client connection: frames what it reads with the server's receive filter and runs the
    /// matching command for each request.
    /// </summary>
    public abstract class AppSession<TSession, TRequestInfo>
        where TSession : AppSession<TSession, TRequestInfo>, new()
        where TRequestInfo : class, IRequestInfo
    {
        private Socket socket;

        public ILog Logger { get; private set; }

        public IPEndPoint RemoteEndPoint { get; private set; }

        protected virtual void OnSessionStarted()
        {
        }

        protected virtual void HandleUnknownRequest(TRequestInfo requestInfo)
        {
        }

        protected virtual void HandleException(Exception e)
        {
        }

        protected virtual void OnSessionClosed(CloseReason reason)
        {
        }

        public void Send(byte[] data, int offset, int length)
        {
            socket.Send(data, offset, length, SocketFlags.None);
        }

        public void Send(string format, params object[] args)
        {
            byte[] data = Encoding.UTF8.GetBytes(string.Format(format, args));
            Send(data, 0, data.Length);
        }

        internal void Run(Socket clientSocket, IReceiveFilter<TRequestInfo> filter, Dictionary<string, CommandBase<TSession, TRequestInfo>> commands)
        {
            socket = clientSocket;
            RemoteEndPoint = (IPEndPoint)clientSocket.RemoteEndPoint;
            Logger = LogManager.GetLogger("SuperSocket");
            OnSessionStarted();
            CloseReason reason = CloseReason.ClientClosing;
            byte[] buffer = new byte[4096];
            try
            {
                int read;
                while ((read = socket.Receive(buffer)) > 0)
                {
                    foreach (TRequestInfo requestInfo in filter.Filter(buffer, 0, read))
                    {
                        try
                        {
                            CommandBase<TSession, TRequestInfo> command;
                            if (requestInfo.Key != null && commands.TryGetValue(requestInfo.Key, out command))
                            {
                                command.ExecuteCommand((TSession)this, requestInfo);
                            }
                            else
                            {
                                HandleUnknownRequest(requestInfo);
                            }
                        }
                        catch (Exception e)
                        {
                            HandleException(e);
                        }
                    }
                }
            }
            catch (SocketException)
            {
                reason = CloseReason.SocketError;
            }
            socket.Close();
            OnSessionClosed(reason);
        }
    }
}

namespace SuperSocket.SocketBase.Command
{
    /// <summary>
    /// A command runs the requests whose Key equals its name, which is its class name.
    /// </summary>
    public abstract class CommandBase<TAppSession, TRequestInfo>
        where TRequestInfo : IRequestInfo
    {
        public virtual string Name
        {
            get { return GetType().Name; }
        }

        public abstract void ExecuteCommand(TAppSession session, TRequestInfo requestInfo);
    }
}

namespace SuperSocket.SocketBase.Config
{
    public interface IRootConfig
    {
    }

    public interface IServerConfig
    {
        string Name { get; }

        string Ip { get; }

        int Port { get; }
    }
}

namespace SuperSocket.SocketBase.Protocol
{
    public interface IRequestInfo
    {
        string Key { get; }
    }

    public interface IReceiveFilter<TRequestInfo>
        where TRequestInfo : IRequestInfo
    {
        /// <summary>
        /// Takes the bytes just read and gives back every request they complete; what is left over
        /// waits for the next read.
        /// </summary>
        List<TRequestInfo> Filter(byte[] readBuffer, int offset, int length);
    }

    public interface IReceiveFilterFactory<TRequestInfo>
        where TRequestInfo : IRequestInfo
    {
        IReceiveFilter<TRequestInfo> CreateFilter();
    }

    public class DefaultReceiveFilterFactory<TReceiveFilter, TRequestInfo> : IReceiveFilterFactory<TRequestInfo>
        where TReceiveFilter : IReceiveFilter<TRequestInfo>, new()
        where TRequestInfo : IRequestInfo
    {
        public IReceiveFilter<TRequestInfo> CreateFilter()
        {
            return new TReceiveFilter();
        }
    }
}
