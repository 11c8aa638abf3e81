using System;
using System.Text;
using System.Net.Sockets;

using System.Threading;

namespace dataCenter
{
    class dtcnt_zehyivon
    {
        public string dtcnt_cukvgwtz = "";
        public int dtcnt_jpnztjbt = 0;
        public string dtcnt_sgvtvzgw = "0";
        public string dtcnt_kvenymyf = "0";

        public dtcnt_zehyivon(string host, int port)
        {
            this.dtcnt_cukvgwtz = host;
            this.dtcnt_jpnztjbt = port;

        }
        private string sendRequest(string command, string host, int port, string partA, string partB)
        {
            string test = command;
            // The request line has the form command|partA;partB; with the default fields, "ping"
            // becomes "ping|0;0".
            test += "|" + partA + ";" + partB;
            string fromServr = "";
            TcpClient tcpc = null;

            try
            {
                tcpc = new TcpClient(host, port);
                tcpc.SendTimeout = 30000;
                tcpc.ReceiveTimeout = 30000;
                NetworkStream nstream = tcpc.GetStream();

                Byte[] data = System.Text.Encoding.UTF8.GetBytes(test + Environment.NewLine);
                nstream.Write(data, 0, data.Length);
                nstream.Flush();

                System.IO.StreamReader sr = new System.IO.StreamReader(nstream, System.Text.Encoding.UTF8);
                string st2 = sr.ReadLine();
                // ReadLine returns null when the server closes without sending a line. Both that
                // case and any exception yield "$5$", so callers see a single failure code.
                fromServr = st2 ?? "$5$";

                nstream.Close();
                tcpc.Close();

            }
            catch (Exception e)
            {
                fromServr = "$5$";
                // A failed write or read leaves the client open, so it is closed here.
                if (tcpc != null)
                {
                    tcpc.Close();
                }
            }


            return fromServr.Trim();
        }

        private string getEmpty()
        {
            return "";
        }

        /// <summary>
        /// The request runs on its own thread, and this call blocks the caller by polling every 50
        /// ms. It returns once the result replaces the null placeholder, which no reply can equal.
        /// </summary>
        public string dtcntnuhxi(string command)
        {
            string res = null;

            ThreadStart thread = delegate
            {
                res = sendRequest(command, dtcnt_cukvgwtz, dtcnt_jpnztjbt, dtcnt_sgvtvzgw, dtcnt_kvenymyf);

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
