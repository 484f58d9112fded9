// Stands in for Maestro, the control application that owns the telescope controller. It is no
// mount: it keeps the telescope's status values, answers the driver's status queries from them and
// changes them as the ATCL commands it knows say, with every move finishing at once. Packets are
// built and sent with the driver's own SocketCom code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Maestro;
using SocketCom;

namespace MaestroStandIn
{
    public class MaestroServer : IDisposable
    {
        public static readonly string PortFile = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
            + "/Astrometric/Maestro/Ports/TelescopeClientPort.dat";

        static readonly Type[] statusEnums = { typeof(EnumTelescopeStatusID_int), typeof(EnumTelescopeStatusID_bool),
            typeof(EnumTelescopeStatusID_string), typeof(EnumTelescopeStatusID_double) };   // indexed by StatusType

        readonly Dictionary<string, object> status = new Dictionary<string, object>();
        readonly TcpListener listener;
        Socket client;
        double targetRA, targetDec, targetAz, targetAlt;

        /// <summary>Every command received, in order.</summary>
        public readonly List<string> Commands = new List<string>();
        public event Action<string> CommandReceived;
        public int Port { get; private set; }

        /// <param name="overrides">Name=value pairs that replace the starting status values.</param>
        public MaestroServer(params string[] overrides)
        {
            double julianDate = DateTime.UtcNow.ToOADate() + 2415018.5;
            status["SocketServerInterfaceVersion"] = 1000000;
            status["FirmwareVersion"] = 400102;
            status["MoveMode"] = 0;
            status["UsingSiteNumber"] = 1;
            foreach (string name in Enum.GetNames(typeof(EnumTelescopeStatusID_bool)))
                status[name] = name == "Connected" || name == "HomeDiscovered";
            foreach (string name in Enum.GetNames(typeof(EnumTelescopeStatusID_double)))
                status[name] = 0.0;
            status["AutoGuiderVel"] = 15.0 / 3600.0;
            // JulianDate and SiderealTime are set once, when the server is built, and no command
            // changes them, so every later query returns that same moment; a real telescope's
            // clock and sidereal time keep advancing.
            status["JulianDate"] = julianDate;
            status["SiderealTime"] = ((18.697374558 + 24.06570982441908 * (julianDate - 2451545.0)) % 24.0 + 24.0) % 24.0;
            foreach (string name in Enum.GetNames(typeof(EnumTelescopeStatusID_string)))
                status[name] = name.EndsWith("Latitude") ? "0:00:00N" : name.EndsWith("Longitude") ? "0:00:00E" : "0.00";
            status["AlignmentType"] = "Polar";
            status["MeridianAvoidMethod"] = "GEM Meridian Reversal";
            status["AlignmentState"] = "Not aligned";
            status["EpochOfEntry"] = "JNow";
            status["TrackRate"] = "Sidereal";

            foreach (string pair in overrides)
            {
                string name = pair.Substring(0, pair.IndexOf('=')), value = pair.Substring(pair.IndexOf('=') + 1);
                if (!status.ContainsKey(name))
                    throw new ArgumentException("Unknown status: " + name);
                status[name] = Convert.ChangeType(value, status[name].GetType(), CultureInfo.InvariantCulture);
            }

            listener = new TcpListener(SocketUtil.GetLocalIP_Address(), 0);
        }

        public object this[string name]
        {
            get { lock (status) return status[name]; }
        }

        /// <summary>Listens on a free port, writes it to the port file the driver reads and serves one connection after another.</summary>
        public void Start()
        {
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            WritePortFile(Port + Environment.NewLine);
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>Writes the port file, creating its folder where it is missing.</summary>
        public static void WritePortFile(string contents)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(PortFile));
            File.WriteAllText(PortFile, contents);
        }

        public void Dispose()
        {
            listener.Stop();
            client?.Close();
        }

        void Serve()
        {
            try
            {
                while (true)
                {
                    using (client = listener.AcceptSocket())
                    {
                        try
                        {
                            byte[] request;
                            while ((request = Receive(client)) != null)
                                SocketUtil.SocketSend(client, Answer(request));
                        }
                        catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                        {
                        }
                    }
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
                // the listener was stopped
            }
        }

        /// <summary>Reads one whole packet, whose length is the complement of its first two bytes; null once the driver has closed.</summary>
        static byte[] Receive(Socket socket)
        {
            byte[] packet = new byte[2];
            if (!Fill(socket, packet, 0))
                return null;
            Array.Resize(ref packet, (ushort)~BitConverter.ToUInt16(packet, 0));
            return Fill(socket, packet, 2) ? packet : null;
        }

        static bool Fill(Socket socket, byte[] buffer, int read)
        {
            while (read < buffer.Length)
            {
                int count = socket.Receive(buffer, read, buffer.Length - read, SocketFlags.None);
                if (count == 0)
                    return false;
                read += count;
            }
            return true;
        }

        /// <summary>Builds the reply to one query or command packet.</summary>
        byte[] Answer(byte[] request)
        {
            uint passcode = BitConverter.ToUInt32(request, 6);
            ushort sequence = BitConverter.ToUInt16(request, 10);
            EnumDevices device = (EnumDevices)request[12];
            byte[] value;
            PacketTypes type;
            lock (status)
            {
                if (request[3] == (byte)PacketTypes.QueryPacket)
                {
                    type = PacketTypes.QueryReplyPacket;
                    value = Encode(status[Enum.GetName(statusEnums[request[19]], BitConverter.ToUInt16(request, 20))]);
                }
                else
                {
                    string command = Encoding.UTF8.GetString(request, 19, Array.IndexOf(request, (byte)0, 19) - 19);
                    Commands.Add(command);
                    CommandReceived?.Invoke(command);
                    if (!Execute(command.Substring(0, Math.Min(4, command.Length)), command.Substring(Math.Min(4, command.Length))))
                    {
                        // a NACK carries its text from byte 15, zero-terminated
                        byte[] text = Encoding.UTF8.GetBytes("Unknown command: " + command + "\0");
                        byte[] nack = SocketUtil.BuildPacketAndInitHeader((ushort)(15 + text.Length), PacketTypes.NACK_Packet, passcode, sequence, device);
                        text.CopyTo(nack, 15);
                        return nack;
                    }
                    type = PacketTypes.CommandReplyPacket;
                    value = new[] { AConstants.ATCL_ACK };
                }
            }
            // byte 17 says the hardware is connected; the value or the ATCL reply terminator follows from byte 18
            byte[] reply = SocketUtil.BuildPacketAndInitHeader((ushort)(18 + value.Length), type, passcode, sequence, device);
            reply[17] = 204;
            value.CopyTo(reply, 18);
            return reply;
        }

        static byte[] Encode(object value)
        {
            if (value is int)
                return BitConverter.GetBytes((int)value);
            if (value is bool)
                return BitConverter.GetBytes((bool)value);
            if (value is double)
                return BitConverter.GetBytes((double)value);
            return Encoding.UTF8.GetBytes((string)value);
        }

        /// <summary>Applies one known ATCL command to the status values; false for an unknown one.</summary>
        bool Execute(string mnemonic, string argument)
        {
            switch (mnemonic)
            {
                case "BSto": case "KPxp": case "KPxn": case "KPyp": case "KPyn":
                    break;
                case "CStr": targetRA = Sexagesimal(argument); break;
                case "CStd": targetDec = Sexagesimal(argument); break;
                case "CStz": targetAz = Sexagesimal(argument); break;
                case "CStl": targetAlt = Sexagesimal(argument); break;
                case "GTrn": case "ACrn": case "AFcn":
                    status["RightAscension"] = targetRA;
                    status["Declination"] = targetDec;
                    status["AtHome"] = false;
                    if (mnemonic == "AFcn")
                        status["AlignmentState"] = "Complete";
                    break;
                case "GTlz": case "AClz": case "AFlz":
                    status["Azimuth"] = targetAz;
                    status["Altitude"] = targetAlt;
                    status["AtHome"] = false;
                    if (mnemonic == "AFlz")
                        status["AlignmentState"] = "Complete";
                    break;
                case "RStr": status["TrackRate"] = argument; break;
                case "RSor": status["CustomTRateOffsetRA"] = argument; break;
                case "RSod": status["CustomTRateOffsetDec"] = argument; break;
                case "PSre": status["RefractionCorrEnabled"] = argument == "Yes"; break;
                case "KSvg":
                    status["AutoGuiderVel"] = double.Parse(argument.Replace("asec/sec", ""), CultureInfo.InvariantCulture) / 3600.0;
                    break;
                case "XXam": case "XXlr": case "XXud": status["MoveMode"] = 0; break;
                case "AHsk": status["AtHome"] = true; break;
                case "AFhi": status["AlignmentState"] = "Complete"; break;
                case "AMpp": status["ParkMarked"] = true; break;
                case "GTop":
                    status["AtPark"] = true;
                    status["AtHome"] = false;
                    status["AlignmentState"] = "Parked";
                    break;
                case "AFlp":
                    status["AtPark"] = false;
                    status["AlignmentState"] = "Complete";
                    break;
                default:
                    string site = mnemonic.Length == 4 ? mnemonic.Substring(3) : "";
                    if (mnemonic.StartsWith("SSa") && status.ContainsKey("Site" + site + "_Latitude"))
                        status["Site" + site + "_Latitude"] = argument;
                    else if (mnemonic.StartsWith("SSo") && status.ContainsKey("Site" + site + "_Longitude"))
                        status["Site" + site + "_Longitude"] = argument;
                    else
                        return false;
                    break;
            }
            return true;
        }

        /// <summary>"[-]d:mm:ss.s" (or h:mm:ss.ss) as a decimal number.</summary>
        static double Sexagesimal(string text)
        {
            double[] parts = text.TrimStart('-').Split(':').Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray();
            double value = parts[0] + parts[1] / 60.0 + parts[2] / 3600.0;
            return text.StartsWith("-") ? -value : value;
        }
    }
}
