// Stand-in for an NTP time server: answers each request on 127.0.0.1 (UDP port 123 unless an argument
// names another) with this machine's clock.
using System;
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;

internal static class Program
{
    private static readonly DateTime s_NtpEpoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    private static int Main(string[] args)
    {
        int port = 123;
        if (args.Length > 0 && (!int.TryParse(args[0], out port) || port < 1 || port > 65535))
        {
            Console.Error.WriteLine("usage: NtpServer [PORT]   (default 123)");
            return 2;
        }
        UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
        Console.WriteLine($"NTP server answering on 127.0.0.1:{port} (UDP); Ctrl+C to stop");

        while (true)
        {
            IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
            byte[] request;
            try
            {
                request = server.Receive(ref from);
            }
            catch (SocketException)
            {
                continue;   // e.g. a port-unreachable report for an earlier reply
            }
            DateTime received = DateTime.UtcNow;
            if (request.Length < 48 || (request[0] & 0x07) != 3)
            {
                Console.WriteLine($"ignored {request.Length} bytes from {from}: not an NTP client request");
                continue;
            }

            byte[] reply = new byte[48];
            reply[0] = 0x1C;                          // LI 0, version 3, mode 4 (server)
            reply[1] = 1;                             // stratum 1: a reference clock
            reply[2] = request[2];                    // poll interval as asked
            reply[3] = unchecked((byte)-20);          // precision about 1 microsecond
            reply[12] = (byte)'L'; reply[13] = (byte)'O'; reply[14] = (byte)'C'; reply[15] = (byte)'L';
            WriteTimestamp(reply, 16, received);      // reference timestamp
            Array.Copy(request, 40, reply, 24, 8);    // originate: the client's transmit timestamp
            WriteTimestamp(reply, 32, received);      // receive timestamp
            DateTime now = DateTime.UtcNow;
            WriteTimestamp(reply, 40, now);           // transmit timestamp
            server.Send(reply, reply.Length, from);
            Console.WriteLine($"answered {from} with {now:yyyy-MM-dd HH:mm:ss.fff} UTC");
        }
    }

    // Seconds since 1900 and their fraction (of 2^32), big-endian.
    private static void WriteTimestamp(byte[] packet, int offset, DateTime utc)
    {
        long ticks = (utc - s_NtpEpoch).Ticks;
        uint seconds = (uint)(ticks / TimeSpan.TicksPerSecond);
        uint fraction = (uint)((ulong)(ticks % TimeSpan.TicksPerSecond) * 0x100000000UL / TimeSpan.TicksPerSecond);
        BinaryPrimitives.WriteUInt32BigEndian(packet.AsSpan(offset), seconds);
        BinaryPrimitives.WriteUInt32BigEndian(packet.AsSpan(offset + 4), fraction);
    }
}
