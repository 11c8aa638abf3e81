/*
 * Keeps a background connection to a chat server that sends and receives newline-separated UTF-8
 * lines. The constructor starts a background thread that connects, queues a login line and then
 * loops every 100 ms. Each pass writes the queued lines, reads whatever bytes have arrived and
 * adds each whole received line to a message list. The send methods add to the outgoing queue
 * under its lock, and getMessages empties the incoming list. On any exception the thread adds a
 * line of "$5$:" plus the exception message, clears serverConnected and ends.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.Threading;

namespace dataCenter
{
    public class chatClient
    {
        TcpClient tcpc;
        NetworkStream nstream = null;
        /// <summary>
        /// Set by the thread once the login line is queued and cleared when it fails. The send
        /// methods drop their text while it is false.
        /// </summary>
        bool serverConnected = false;
        /// <summary>
        /// Filled by the background thread and drained by getMessages. Both sides lock on the list
        /// itself.
        /// </summary>
        List<string> listMessages;
        /// <summary>
        /// Outgoing lines, filled by the send methods and emptied by the background thread under
        /// the list's lock.
        /// </summary>
        List<string> listSend;
        /// <summary>
        /// Returns at once because connecting happens on the thread, so text sent before the
        /// connection is up is dropped.
        /// </summary>
        public chatClient(string ip, int port, string userID, string clan)
        {
            tcpc = null;
            nstream = null;
            serverConnected = false;

            listMessages = new List<string>();
            listSend = new List<string>();

            ThreadStart thread = delegate
            {
                try
                {
                    this.tcpc = new TcpClient(ip, port);
                    this.tcpc.SendTimeout = 30000;
                    this.tcpc.ReceiveTimeout = 30000;

                    nstream = this.tcpc.GetStream();
                    // One decoder is kept for the whole connection, so a multi-byte character
                    // split across two reads is decoded once its remaining bytes arrive.
                    Decoder decoder = System.Text.Encoding.UTF8.GetDecoder();
                    string received = "";
                    string line;
                    // The login line "1:userID:clan" is queued before serverConnected lets the send
                    // calls queue, so it is always the first line written after connecting.
                    this.listSend.Add("1:" + userID + ":" + clan);
                    serverConnected = true;


                    while (true)
                    {
                        if (this.listSend.Count > 0)
                        {
                            // The queued lines are taken and the queue cleared under its lock, so a
                            // line queued meanwhile waits for the next pass. Each line ends with a
                            // newline so the server can read line by line.
                            List<string> queued;
                            lock (this.listSend)
                            {
                                queued = new List<string>(this.listSend);
                                this.listSend.Clear();
                            }
                            foreach (string s in queued)
                            {
                                Byte[] data = System.Text.Encoding.UTF8.GetBytes(s + Environment.NewLine);
                                nstream.Write(data, 0, data.Length);
                                nstream.Flush();
                            }
                        }

                        // Only the bytes already arrived are read. This keeps the loop from
                        // blocking on a read, so queued sends still go out; every whole line
                        // received is handled, and a part line waits for its rest.
                        if (this.tcpc.Client.Available > 0)
                        {
                            Byte[] bytes = new Byte[this.tcpc.Client.Available];
                            int count = nstream.Read(bytes, 0, bytes.Length);
                            char[] chars = new char[decoder.GetCharCount(bytes, 0, count)];
                            decoder.GetChars(bytes, 0, count, chars, 0);
                            received += new string(chars);
                        }
                        // For example, received "a\r\nb" splits into "a\r" and "b". "a" is stored,
                        // and "b" stays in received until its newline arrives.
                        string[] lines = received.Split('\n');
                        received = lines[lines.Length - 1];
                        for (int i = 0; i < lines.Length - 1; i++)
                        {
                            line = lines[i].TrimEnd('\r');
                            // Empty lines and lines of only "$" are not stored.
                            if (line.Length > 0 && line != "$")
                            {
                                lock (this.listMessages)
                                {
                                    this.listMessages.Add(line);
                                }
                            }

                        }

                        Thread.Sleep(100);
                    }
                }
                catch (Exception e)
                {
                    lock (this.listMessages)
                    {
                        this.listMessages.Add("$5$:" + e.Message);
                    }
                    this.serverConnected = false;
                }
            };
            var t = new Thread(thread);
            // A background thread does not keep the process alive when it exits.
            t.IsBackground = true;
            t.Start();

        }

        public void sendText(string userIds, string text)
        {
            if (serverConnected)
            {
                lock (this.listSend)
                {
                    // The line has the form userIds:text.
                    this.listSend.Add(userIds + ":" + text);
                }

            }
        }

        public void sendTextToClan(string userIds, string clanName, string text)
        {
            if (serverConnected)
            {
                lock (this.listSend)
                {
                    // The text is wrapped as userIds:^9^,clanName,text. The ^9^ marker is the
                    // value of serverMessages.changeClan.
                    this.listSend.Add(userIds + ":^9^," + clanName + "," + text);
                }

            }
        }

        public void sendServerText(string userIds, string flag, string flagValue)
        {
            if (serverConnected)
            {
                lock (this.listSend)
                {
                    // The line has the form userIds:flag,flagValue, where flag can be one of the
                    // serverMessages markers.
                    this.listSend.Add(userIds + ":" + flag + "," + flagValue);
                }

            }
        }


        public List<string> getMessages()
        {
            // The messages are copied and then cleared under their lock, so each one is returned by
            // exactly one call.
            List<string> temp;
            lock (this.listMessages)
            {
                temp = new List<string>(this.listMessages);
                this.listMessages.Clear();
            }
            return temp;
        }

        /// <summary>
        /// If this is called before the thread has connected, nstream is still null. The resulting
        /// exception, like any error from closing, is swallowed by the empty catch.
        /// </summary>
        public void close()
        {
            try
            {
                nstream.Close();
                this.tcpc.Close();

            }
            catch
            {

            }
        }

    }

    /// <summary>
    /// Marker strings of the form ^n^ that are placed in message text. They are static fields, so
    /// they are read without an instance.
    /// </summary>
    public struct serverMessages
    {
        public static string friendRequest = "^1^";
        public static string friendDeleteYou = "^2^";
        public static string clanForceExit = "^3^";
        public static string friendRequestAccept = "^4^";
        public static string inviteToClan = "^5^";
        public static string inviteToRoom = "^6^";
        public static string changeStatus = "^7^";
        public static string changeDisplayName = "^8^";
        public static string changeClan = "^9^";
    }

 


}
