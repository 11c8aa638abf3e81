using System;
using System.Text;
using System.Net.Sockets;

using System.Threading;

namespace dataCenter
{
    class serverConnection
    {
        public string host = "";
        public int port = 0;
        public string userId = "0";
        public string session = "0";

        public serverConnection(string host, int port)
        {
            this.host = host;
            this.port = port;

        }
        private string sendRequest(string command, string host, int port, string userId, string session)
        {
            string request = command;
            // The request line has the form command|userId;session; with the default fields, "ping"
            // becomes "ping|0;0".
            request += "|" + userId + ";" + session;
            string reply = "";
            TcpClient tcpc = null;

            try
            {
                tcpc = new TcpClient(host, port);
                tcpc.SendTimeout = 30000;
                tcpc.ReceiveTimeout = 30000;
                NetworkStream nstream = tcpc.GetStream();

                Byte[] data = System.Text.Encoding.UTF8.GetBytes(request + Environment.NewLine);
                nstream.Write(data, 0, data.Length);
                nstream.Flush();

                System.IO.StreamReader sr = new System.IO.StreamReader(nstream, System.Text.Encoding.UTF8);
                // ReadLine returns null when the server closes without sending a line. Both that
                // case and any exception yield "$5$", so callers see a single failure code.
                reply = sr.ReadLine() ?? "$5$";

                nstream.Close();
                tcpc.Close();

            }
            catch (Exception e)
            {
                reply = "$5$";
                // A failed write or read leaves the client open, so it is closed here.
                if (tcpc != null)
                {
                    tcpc.Close();
                }
            }


            return reply.Trim();
        }

        /// <summary>
        /// The request runs on its own thread, and this call blocks the caller by polling every 50
        /// ms. It returns once the result replaces the null placeholder, which no reply can equal.
        /// </summary>
        public string send(string command)
        {
            string res = null;

            ThreadStart thread = delegate
            {
                res = sendRequest(command, host, port, userId, session);

            };
            new Thread(thread).Start();

            while (res == null)
            {
                Thread.Sleep(50);
            }

            return res;

        }

    }

}
