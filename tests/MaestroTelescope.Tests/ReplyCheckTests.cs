/*
 * Tests that the driver reports each kind of broken reply from Maestro as a DriverException and
 * disconnects afterwards. For each case, a thread stands in for Maestro on a free local port and
 * answers the driver's requests. The first four requests of connecting get correct replies. Each
 * later reply is spoiled by that case's fault, and the check is made with a correct checksum
 * unless the fault is null.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ASCOM;
using ASCOM.MaestroTelescope;
using Maestro;
using MaestroStandIn;
using SocketCom;
using Xunit;

namespace MaestroTelescope.Tests
{
    public class ReplyCheckTests
    {
        /// <summary>
        /// Answers the four requests of connecting correctly, and every later one with a reply that
        /// the fault has changed; a null fault spoils the checksum.
        /// </summary>
        static void AnswerFaultily(TcpListener listener, Func<byte[], byte[]> fault)
        {
            using (Socket socket = listener.AcceptSocket())
            {
                byte[] request = new byte[512];
                // The loop runs until Receive returns 0, which happens once the driver closes its
                // side, so server.Join in the test waits for the disconnect.
                for (int count = 1; socket.Receive(request) > 0; count++)
                {
                    bool query = request[3] == (byte)PacketTypes.QueryPacket;
                    // A command gets an ACK byte; a query gets 4 bytes for an int status, 1 for a
                    // bool, and otherwise 8 zero bytes, as for a double.
                    byte[] value = !query ? new[] { AConstants.ATCL_ACK }
                        : request[19] == (byte)StatusType.ST_int ? BitConverter.GetBytes(1000000)
                        : request[19] == (byte)StatusType.ST_bool ? new byte[] { 1 } : new byte[8];
                    byte[] reply = SocketUtil.BuildPacketAndInitHeader((ushort)(18 + value.Length),
                        query ? PacketTypes.QueryReplyPacket : PacketTypes.CommandReplyPacket,
                        BitConverter.ToUInt32(request, 6), BitConverter.ToUInt16(request, 10), EnumDevices.Telescope);
                    // Setting this byte to 0 instead produces the "not connected to the Telescope
                    // controller" error in the test cases.
                    reply[17] = 204;
                    value.CopyTo(reply, 18);
                    if (count > 4 && fault != null)
                        reply = fault(reply);
                    // The checksum is computed after the fault, so only the null fault, which
                    // bumps a checksum byte below, breaks it.
                    BitConverter.GetBytes(SocketUtil.packetChecksum(reply)).CopyTo(reply, 4);
                    if (count > 4 && fault == null)
                        reply[4]++;
                    socket.Send(reply);
                }
            }
        }

        static byte[] Shorten(byte[] reply)
        {
            byte[] shorter = new byte[reply.Length - 2];
            Array.Copy(reply, shorter, shorter.Length);
            // Example: a 26-byte double reply becomes 24 bytes, and the complement of 24 is
            // written into bytes 0 and 1.
            BitConverter.GetBytes((ushort)~shorter.Length).CopyTo(shorter, 0);
            return shorter;
        }

        [Fact]
        public void FaultyRepliesAreReported()
        {
            var cases = new (Func<byte[], byte[]> fault, Func<Telescope, object> call, string expected)[]
            {
                (null, s => s.RightAscension, "Packet checksum error"),
                (r => { r[10]++; return r; }, s => s.CommandString("XXam", true), "Packet sequencing error"),
                (r => { r[3] = (byte)PacketTypes.QueryReplyPacket; return r; }, s => s.CommandString("XXam", true), "CommandReplyPacketExpected"),
                (r => { r[3] = (byte)PacketTypes.CommandReplyPacket; return r; }, s => s.RightAscension, "QueryReplyPacketExpected"),
                (r => { r[17] = 0; return r; }, s => s.RightAscension, "Maestro is not connected to the Telescope controller."),
                (Shorten, s => s.RightAscension, "QueryReplyPacketWrongLenDouble"),
                (Shorten, s => s.Slewing, "QueryReplyPacketWrongLenInt"),
            };
            foreach (var c in cases)
            {
                // Port 0 lets the system pick a free port, which is then written to the port file
                // for the new driver to use.
                var listener = new TcpListener(SocketUtil.GetLocalIP_Address(), 0);
                listener.Start();
                MaestroServer.WritePortFile(((IPEndPoint)listener.LocalEndpoint).Port.ToString());
                var server = new Thread(() => AnswerFaultily(listener, c.fault));
                server.Start();
                var scope = new Telescope();
                scope.Connected = true;
                var e = Assert.ThrowsAny<DriverException>(() => c.call(scope));
                Assert.Contains(c.expected, e.Message);
                Assert.False(scope.Connected);
                server.Join();
                listener.Stop();
            }
        }
    }
}
