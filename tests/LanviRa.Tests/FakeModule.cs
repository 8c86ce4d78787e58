/*
 * Plays the module in tests. A TCP listener on a free loopback port accepts one connection on a
 * background thread, which cuts the byte stream into packets and queues them. Test code takes
 * packets with Next and answers with Reply. Both use a 14-byte header whose bytes 1 and 2 give the
 * payload length plus 2, low byte first. Connect must run first, because Reply needs the accepted
 * socket.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace LanviRa.Tests
{
    /// <summary>
    /// Plays the module on 127.0.0.1: keeps every packet the program sends and replies on demand.
    /// Connect logs the window in through the Connect menu and its dialog.
    /// </summary>
    public sealed class FakeModule : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, which Port reads back.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Hands packets from the Serve thread to the test thread.
        /// </summary>
        private readonly BlockingCollection<byte[]> packets = new BlockingCollection<byte[]>();
        private Socket link;

        public FakeModule()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        /// <summary>
        /// Chooses TCP in the Connect dialog with this module's port and the login, then waits
        /// for the login packet.
        /// </summary>
        public byte[] Connect(Ui ui, string id = "admin", string pw = "1234")
        {
            // Runs on the Ui timer for each open dialog. Other dialogs return false, so Ui records
            // their caption and closes them. The handler stays set after Connect returns.
            ui.Answer = dialog =>
            {
                if (!(dialog is ConnectForm))
                    return false;
                Ui.Get<RadioButton>(dialog, "TCPRBtn").Checked = true;
                Ui.Get<Control>(dialog, "IPAddressControl").Text = "127.0.0.1";
                Ui.Get<TextBox>(dialog, "TCPPortTBox").Text = Port.ToString();
                Ui.Get<TextBox>(dialog, "IDTBox").Text = id;
                Ui.Get<TextBox>(dialog, "PWTBox").Text = pw;
                Ui.Get<Button>(dialog, "OKBtn").PerformClick();
                return true;
            };
            ui.Get<ToolStripMenuItem>("connectToolStripMenuItem").PerformClick();
            return Next(ui);
        }

        /// <summary>
        /// Replies to the login with "ITEM PAYLOAD" lines and waits until the window is logged in.
        /// </summary>
        public void LogIn(Ui ui, params string[] replies)
        {
            Connect(ui);
            // Each reply is "ITEM PAYLOAD" with a one-digit item: "1 1.2.3,..." gives item 1 and
            // payload "1.2.3,...".
            foreach (string reply in replies)
                Reply(int.Parse(reply.Substring(0, 1)), reply.Substring(2));
            ui.Until(() => ui.Get<bool>("LoginState"));
            ui.Pump(100);
        }

        public void Reply(int item, string payload)
        {
            byte[] data = Encoding.ASCII.GetBytes(payload + "\r\n");
            byte[] packet = new byte[14 + data.Length];
            // The length field counts the data plus two: a 24-character payload plus "\r\n" is 26
            // bytes, so the field is 28 and the packet is 40 bytes.
            packet[1] = (byte)((data.Length + 2) % 256);
            packet[2] = (byte)((data.Length + 2) / 256);
            packet[12] = 82;
            packet[13] = (byte)item;
            data.CopyTo(packet, 14);
            link.Send(packet);
        }

        /// <summary>
        /// The next packet the program sent, or null if none comes.
        /// </summary>
        public byte[] Next(Ui ui, int milliseconds = 5000)
        {
            byte[] packet = null;
            // Until polls the queue while pumping the window's messages; on timeout, packet is
            // still null.
            ui.Until(() => packets.TryTake(out packet), milliseconds);
            return packet;
        }

        public static string Payload(byte[] packet)
        {
            return Encoding.ASCII.GetString(packet, 14, packet.Length - 14);
        }

        public void CloseLink()
        {
            link.Shutdown(SocketShutdown.Both);
            link.Close();
        }

        private void Serve()
        {
            try
            {
                // Only the first connection is accepted. When Dispose stops the listener, the
                // accept throws, and the empty catch ends the thread quietly.
                link = listener.AcceptSocket();
                byte[] buffer = new byte[4096];
                byte[] received = new byte[0];
                int count;
                while ((count = link.Receive(buffer)) > 0)
                {
                    Array.Resize(ref received, received.Length + count);
                    Array.Copy(buffer, 0, received, received.Length - count, count);
                    // Bytes 1 and 2 must be in before the length is known. A packet is cut once 12
                    // plus the length field bytes have arrived, so field 14 needs 26 bytes.
                    // Leftover bytes wait for the next read.
                    while (received.Length > 2 && received.Length >= 12 + received[1] + received[2] * 256)
                    {
                        int length = 12 + received[1] + received[2] * 256;
                        byte[] packet = new byte[length];
                        Array.Copy(received, packet, length);
                        packets.Add(packet);
                        Array.Copy(received, length, received, 0, received.Length - length);
                        Array.Resize(ref received, received.Length - length);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            listener.Stop();
            // link is null if nothing ever connected.
            link?.Close();
        }
    }
}
