using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using SafePrinter.Tools;

namespace SafePrinter.Client.Services
{
    /// <summary>
    /// 打印机端口服务
    /// </summary>
    public class PrinterPortServer
    {
        /// <summary>
        /// 服务器端Socket
        /// </summary>
        static Socket serverSocket;

        //设置监听端口
        static int myProt = 9100;

        public void Start()
        {
            //服务器ip地址
            IPAddress ip = IPAddress.Parse("127.0.0.1");
            //创建服务器端Socket
            serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            //绑定ip和端口号
            serverSocket.Bind(new IPEndPoint(ip, myProt));
            //设置监听
            serverSocket.Listen(10);//最大长度是10
            Console.WriteLine("启动监听{0}成功", serverSocket.LocalEndPoint.ToString());
            // Accept blocks, so the loop runs on its own thread and Start returns right away.
            Thread myThread = new Thread(ListenClientConnect);//创建一个线程对象，用来监听客户端发来的连接


            myThread.Start();//启动线程
        }


        /// <summary>
        /// 监听客户端发来的请求
        /// </summary>
        private void ListenClientConnect()
        {
            while (true)
            {
                Socket clientSocket = serverSocket.Accept();//等待接收客户端连接，阻塞
                // A greeting is sent before any data is read.
                clientSocket.Send(Encoding.ASCII.GetBytes("Server Say Hello"));//给客户端发送一个字符串
                Thread receiveThread = new Thread(ReceiveMessage);//创建一个线程，用来监听客户端发来的消息
                receiveThread.Start(clientSocket);

            }
        }

        /// <summary>
        /// 监听客户端发来的消息
        /// </summary>
        /// <param name="clientSocket">客户端Socket</param>
        private static void ReceiveMessage(object clientSocket)
        {
            DateTime time = DateTime.Now;
            Socket myClientSocket = (Socket)clientSocket;
            Guid jobGUID = Guid.NewGuid();
            // Each connection receives into a buffer of its own, so jobs arriving at the same
            // time do not overwrite each other's data.
            byte[] result = new byte[1024 * 1024];
            // Each connection saves to a new GUID-named .pcl file. The directory must already
            // exist, or File.Create throws.
            string jobPCLFilePath = @"C:\Users\Public\JalsatorTemp\" + jobGUID + ".pcl";
            if (!File.Exists(jobPCLFilePath))
            {
                File.Create(jobPCLFilePath).Close();
            }
            FileStream fileStream = new FileStream(jobPCLFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
            try
            {
                while (true)
                {
                    
                    //通过clientSocket接收数据
                    int receiveNumber = myClientSocket.Receive(result);
                    // Receive returning 0 means the peer closed the connection. That is the only
                    // normal end of a job.
                    if (receiveNumber > 0)
                    {
                        fileStream.Write(result, 0, receiveNumber);

                        fileStream.Flush();
                    }
                    else
                        break;
                }
                myClientSocket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception ex)
            { //如果某个客户端(客户端Socket)非法断开连接，将引发异常
                // The job is incomplete, so its file is removed rather than left as if whole.
                LogHelper.Error("接收打印数据失败：" + jobPCLFilePath);
                LogHelper.Error(ex);
                fileStream.Close();
                File.Delete(fileStream.Name);
            }
            finally
            {
                myClientSocket.Close();
                fileStream.Close();
            }
        }



    }
}
