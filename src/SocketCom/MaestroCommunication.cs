/*
 * Talks to the locally running control application over one TCP socket. SocketClient builds
 * fixed-layout command and status-query packets with SocketUtil, sends each one and reads back
 * exactly one reply. SocketUtil checks the reply's version, complemented length, checksum and
 * source device, then SocketClient checks for a NACK, the sequence number, the packet type and the
 * hardware flag. Every send and its receive run under one static lock, so another caller cannot
 * take the reply. CommonMembers keeps the shared connection state, reads the port from a
 * per-device file, and turns every SocketComException, whose HResult holds the error code, into an
 * ASCOM exception using text from SocketErrorStrings.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Maestro;
using System.IO;
using static SocketCom.SocketComConstants;

namespace SocketCom
{
    // Packet layout, packet types and error codes of the socket protocol.
    internal static class SocketComConstants
    {
        // header and body field offsets
        public const int LEN_IDX = 0;
        /// <summary>
        /// Header layout as BuildPacketAndInitHeader fills it: bytes 0-1 complemented length, 2
        /// PROTOCOL_VERSION, 3 packet type, 4-5 checksum, 6-9 passcode, 10-11 sequence number, 12
        /// device.
        /// </summary>
        public const int PROTOCOL_VERSION_IDX = 2;
        public const int PACKET_TYPE_IDX = 3;
        public const int CHECKSUM_IDX = 4;
        public const int PASSCODE_IDX = 6;
        public const int COMMAND_SEQ_NUM_IDX = 10;
        public const int DEVICE_IDX = 12;
        /// <summary>
        /// checkForNACK reads the NACK text from this byte up to the first zero byte.
        /// </summary>
        public const int MIN_DATA_IDX = 15;
        /// <summary>
        /// In command replies, byte 17 must be HW_CONNECTED_FLAG and byte 18 holds the reply
        /// terminator, with any reply text starting at byte 19.
        /// </summary>
        public const int REPLY_HDR_IDX = 17;
        /// <summary>
        /// Query replies carry the status value from byte 18 to the end of the packet, so the value
        /// length is the packet length minus 18.
        /// </summary>
        public const int QUERY_REPLY_HDR_IDX = 18;
        public const int COMMAND_HDR_IDX = 19;
        /// <summary>
        /// In a query packet, byte 19 holds the StatusType and bytes 20-21 hold the status ID,
        /// which gives the 22-byte LEN_QUERY_PACKET.
        /// </summary>
        public const int QUERY_STATUS_TYPE_IDX = 19;
        public const int QUERY_STATUS_ID_IDX = 20;

        // sizes
        public const int MIN_PACKET_LEN = SocketConstants.SHORTEST_VALID_PACKET;
        public const int LEN_QUERY_PACKET = 22;
        /// <summary>
        /// The command text fills at most bytes 19-67, with its terminating zero at byte 68 at the
        /// latest. Bytes 69-70 hold the payload length, and the payload starts at 19 +
        /// LEN_COMMAND_HDR = 71.
        /// </summary>
        public const int MAX_COMMAND_LEN = 49;
        public const int LEN_COMMAND_HDR = 52;
        /// <summary>
        /// Each reply is read with a single Receive of at most this many bytes.
        /// </summary>
        public const int BUFF_SIZE = SocketConstants.MAX_TCP_PACKET_SIZE;

        // packet field values
        public const byte PROTOCOL_VERSION = SocketConstants.ATCP_PROTOCOL_VERSION;
        public const byte QUERY_REPLY_PACKET = (byte)PacketTypes.QueryReplyPacket;
        public const byte COMMAND_REPLY_PACKET = (byte)PacketTypes.CommandReplyPacket;
        public const byte NACK_PACKET = (byte)PacketTypes.NACK_Packet;
        /// <summary>
        /// Must appear at REPLY_HDR_IDX of every command or query reply, otherwise
        /// ERROR_PIPE_HW_NOT_CXTD is thrown.
        /// </summary>
        public const byte HW_CONNECTED_FLAG = 204;

        // error codes, the index into SocketErrorStrings.ErrorStrings is (code - ERROR_BASE - 1)
        public const int ERROR_BASE = SocketConstants.HRESULT_MSOCKET_ERROR;
        public const int ERROR_SEND_DIDNT_SEND_ALL_BYTES = (int)EnumSocketsErrors.SentPacketShortOnBytes;
        public const int ERROR_PIPE_DISCONNECTED = (int)EnumSocketsErrors.RemoteEndPointDisconnected;
        public const int ERROR_BAD_PROTOCOL_VERSION = (int)EnumSocketsErrors.UnsupportedProtocolVersion;
        public const int ERROR_LEN_FIELD_MISMATCH = (int)EnumSocketsErrors.PacketLengthMismatch;
        public const int ERROR_TRUNCATED_PACKET = (int)EnumSocketsErrors.TruncatedPacket;
        /// <summary>
        /// Example of the index rule: PacketChecksumError, ERROR_BASE + 7, maps to index 6, "Packet
        /// checksum error".
        /// </summary>
        public const int ERROR_CHECKSUM_MISMATCH = (int)EnumSocketsErrors.PacketChecksumError;
        public const int ERROR_PACKET_SRC_MISMATCH = (int)EnumSocketsErrors.UnexpectedDevice;
        /// <summary>
        /// Raised when the per-device port file cannot be read or parsed; it maps to index 18, the
        /// port file error text.
        /// </summary>
        public const int ERROR_PORT_FILE = (int)EnumSocketsErrors.MaestroPortFileError;
        public const int ERROR_REPLY_PKT_SEQUENCING = (int)EnumSocketsErrors.SequenceError;
        public const int ERROR_PIPE_HW_NOT_CXTD = (int)EnumSocketsErrors.HardwareNotConnected;
        public const int ERROR_STRING_MISSING_NULL = (int)EnumSocketsErrors.StringFieldMissingNull;
        public const int ERROR_REPLY_PKT_NON_PARSABLE_CHARS = (int)EnumSocketsErrors.NonParsableCharactersInReply;
        public const int ERROR_QUERY_REPLY_PKT_EXPECTED = (int)EnumSocketsErrors.QueryReplyPacketExpected;
        public const int ERROR_REPLY_PKT_BAD_INT_LEN = (int)EnumSocketsErrors.QueryReplyPacketWrongLenInt;
        public const int ERROR_REPLY_PKT_BAD_BOOL_LEN = (int)EnumSocketsErrors.QueryReplyPacketWrongLenBool;
        public const int ERROR_REPLY_PKT_BAD_STR_LEN = (int)EnumSocketsErrors.QueryReplyPacketZeroStringVal;
        public const int ERROR_REPLY_PKT_BAD_DOUBLE_LEN = (int)EnumSocketsErrors.QueryReplyPacketWrongLenDouble;
        public const int ERROR_REPLY_PKT_EXPECTED = (int)EnumSocketsErrors.CommandReplyPacketExpected;
        public const int ERROR_REPLY_PKT_BAD_ATCL_REPLY_TERM = (int)EnumSocketsErrors.CommandReplyPacketBadATCL_ReplyTerm;
        /// <summary>
        /// Maps to index 30, whose text ends in a colon so that NACK_Message can be appended to it.
        /// </summary>
        public const int ERROR_NACK_RECEIVED = (int)EnumSocketsErrors.NACK_PacketReceived;
    }

    /// <summary>
    /// Holds one socket to the server plus the passcode, device and sequence counter stamped into
    /// every packet. CreateSocketEndPoint must run before CreateAndConnectToSenderSocket.
    /// </summary>
    class SocketClient
    {
        public Socket ClientSender;       // socket used to send commands and queries, and rec'd responses.
        /// <summary>
        /// Set by checkForNACK just before it throws ERROR_NACK_RECEIVED, and read back by
        /// SocketsExceptionHandler to finish the message. It keeps the last NACK text until the
        /// next NACK arrives.
        /// </summary>
        public string NACK_Message;

        /// <summary>
        /// Static, so sends and receives are serialised across every SocketClient instance in the
        /// process, not only within this one.
        /// </summary>
        private static readonly object _lockObject = new object();

        private IPAddress ipAddress;
        private IPEndPoint networkEndPoint;

        private EnumDevices hardwareDevice;
        public EnumDevices HardwareDevice { get {return hardwareDevice; } }

        /// <summary>
        /// Used and then incremented for every command and query. As a ushort it wraps from 65535
        /// to 0, and each reply must echo the value that was sent.
        /// </summary>
        private ushort _ATCP_SequenceNum;
        public void CreateSocketEndPoint(int port, IPAddress _ipAddress)
        {
            ipAddress = _ipAddress;
            networkEndPoint = new IPEndPoint(ipAddress, port);
        }

        public void CreateAndConnectToSenderSocket(EnumDevices _hardwareDevice)
        {
            // Stamped into byte 12 of every outgoing packet, and every reply must carry the same
            // device byte.
            hardwareDevice = _hardwareDevice;

            ClientSender = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            // With both timeouts set, a silent server makes Send or Receive throw a
            // SocketException after one second instead of blocking.
            ClientSender.ReceiveTimeout = SocketConstants.SOCKETS_TIME_OUT_RECEIVER_CLIENT;  // 1000 milliseconds
            ClientSender.SendTimeout = SocketConstants.SOCKETS_TIME_OUT_SENDER;  // 1000 milliseconds
            ClientSender.Connect(networkEndPoint); //Try to connect to the network end point. i.e. the server.
        }

        public void DisconnectAndCloseSenderSocket()
        {
            // Shutdown ends both directions before Close releases the socket; if the socket was
            // never created, nothing happens.
            if (ClientSender != null)
            {
                ClientSender.Shutdown(SocketShutdown.Both);
                ClientSender.Close();
            }
        }

		#region class properties
		/// <summary>
		/// Written into bytes 6-9 of every packet, so CommonConnectedSet assigns it before the
		/// first command.
		/// </summary>
		public UInt32 serverPasscode { get; set; }
		#endregion

		#region Client queries to read the status variables in server.

		// INT STATUS VARIABLES

		public int QueryStatus_int(EnumTelescopeStatusID_int status_ID) { return CommonQueryStatus_int((UInt16)status_ID); }
		public int QueryStatus_int(EnumDomeStatusID_int status_ID) { return CommonQueryStatus_int((UInt16)status_ID); }
        public int QueryStatus_int(EnumFocuserStatusID_int status_ID) { return CommonQueryStatus_int((UInt16)status_ID); }
        public int QueryStatus_int(EnumRotatorStatusID_int status_ID) { return CommonQueryStatus_int((UInt16)status_ID); }

        /// <summary>
        /// Each typed overload only casts its enum to the raw status ID. queryPacketHandler
        /// guarantees exactly 4 value bytes, which are decoded in host byte order.
        /// </summary>
        public int CommonQueryStatus_int(UInt16 status_ID)
        {
            byte[] rec_packet;

            rec_packet = queryPacketHandler(StatusType.ST_int, status_ID);

            return BitConverter.ToInt32(rec_packet, 0);
        }

		// BOOL STATUS VARIABLES

		public bool QueryStatus_bool(EnumTelescopeStatusID_bool status_ID) { return CommonQueryStatus_bool((UInt16)status_ID); }
		public bool QueryStatus_bool(EnumDomeStatusID_bool status_ID) { return CommonQueryStatus_bool((UInt16)status_ID); }
        public bool QueryStatus_bool(EnumFocuserStatusID_bool status_ID) { return CommonQueryStatus_bool((UInt16)status_ID); }
        public bool QueryStatus_bool(EnumRotatorStatusID_bool status_ID) { return CommonQueryStatus_bool((UInt16)status_ID); }

        /// <summary>
        /// queryPacketHandler guarantees exactly one value byte, and BitConverter reads any
        /// non-zero byte as true.
        /// </summary>
        public bool CommonQueryStatus_bool(UInt16 status_ID)
        {
            byte[] rec_packet;

            rec_packet = queryPacketHandler(StatusType.ST_bool, status_ID);

            return BitConverter.ToBoolean(rec_packet, 0);
        }

		// STRING STATUS VARIABLES

		public string QueryStatus_string(EnumTelescopeStatusID_string status_ID) { return CommonQueryStatus_string((UInt16)status_ID); }

		/// <summary>
		/// A string value only has to be non-empty. All of its bytes are decoded as UTF-8 and
		/// nothing is trimmed.
		/// </summary>
		public string CommonQueryStatus_string(UInt16 status_ID)
        {
            byte[] rec_packet;

            rec_packet = queryPacketHandler(StatusType.ST_string, status_ID);

            return Encoding.UTF8.GetString(rec_packet);
        }

		// DOUBLE STATUS VARIABLES

		public double QueryStatus_double(EnumTelescopeStatusID_double status_ID) { return CommonQueryStatus_double((UInt16)status_ID); }
		public double QueryStatus_double(EnumDomeStatusID_double status_ID) { return CommonQueryStatus_double((UInt16)status_ID); }
        public double QueryStatus_double(EnumFocuserStatusID_double status_ID) { return CommonQueryStatus_double((UInt16)status_ID); }
        public double QueryStatus_double(EnumRotatorStatusID_double status_ID) { return CommonQueryStatus_double((UInt16)status_ID); }

        /// <summary>
        /// The value is exactly 8 bytes, decoded in host byte order.
        /// </summary>
        public double CommonQueryStatus_double(UInt16 status_ID)
        {
            byte[] rec_packet;

            rec_packet = queryPacketHandler(StatusType.ST_double, status_ID);

            return BitConverter.ToDouble(rec_packet, 0);
        }
		#endregion

		#region Commands

		/// <summary>
		/// Sends one command text with an optional binary payload and returns the reply terminator
		/// byte: ATCL_END puts the text in reply, while ATCL_ACK and ATCL_NACK leave reply empty.
		/// An overlong command returns ATCL_CMND_BAD without being sent, and every protocol fault
		/// throws SocketComException.
		/// </summary>
		public byte SubmitATCL_Command(string command, byte[] payload, out string reply)
        {
            ushort output_packet_len;
            if (payload == null)
                output_packet_len = 0;
            else
                output_packet_len = (UInt16)payload.Length;

            UInt16 sent_seq_num;
            ushort new_packet_len;
            UInt16 received_seq_num;

            // With no payload the packet is 19 + 0 + 52 = 71 bytes; a 10-byte payload makes it 81
            // bytes, with the payload at bytes 71-80.
            ushort header_packet_len = (UInt16)(MIN_PACKET_LEN + output_packet_len + LEN_COMMAND_HDR);
            byte[] recPacketBuff;

            //
            // Build the command packet, with proper header.  Then send it.
            //
            reply = string.Empty;

            // Because lots of threads are submitting commands, the server has no option except to 
			// assume that if the passcode is valid and the sequence number has incremented, then 
			// it must really be the same client.  Therefore we have to increment that sequence
			// number in the client's code API, and return the reply reply packet from the same 
			// sequence number to the client API, so it can correlate the client API call, with the
			// server's reply.  This is necessary to prevent the "shifting forward in time" behavior.

			// Taken before the packet is built, so the same number goes into the header and is
			// later compared with the reply's number.
			sent_seq_num = _ATCP_SequenceNum++;

			byte[] outputBuff = SocketUtil.BuildPacketAndInitHeader(header_packet_len, PacketTypes.CommandPacket, serverPasscode, sent_seq_num, hardwareDevice);

            // The limit is on encoded bytes: a 49-byte command puts its terminating zero at byte
            // 68, just before the payload-length field.
            byte[] command_bytes = Encoding.UTF8.GetBytes(command);
            if (command_bytes.Length > MAX_COMMAND_LEN)
            {
                return AConstants.ATCL_CMND_BAD;
            }
            
            // put command literal into packet
            command_bytes.CopyTo(outputBuff, COMMAND_HDR_IDX);
            outputBuff[COMMAND_HDR_IDX + command_bytes.Length] = 0; // null terminate the command
            // The two-byte payload length goes at bytes 69-70 and is written even when it is zero.
            BitConverter.GetBytes(output_packet_len).CopyTo(outputBuff, COMMAND_HDR_IDX + MAX_COMMAND_LEN + 1);
            if (output_packet_len != 0)
            {
                payload.CopyTo(outputBuff, COMMAND_HDR_IDX + LEN_COMMAND_HDR);
            }

			// lock these two pieces together: sending the command packet, and getting a reply.  This is done because
			// in one case, the Maestro main GUI will need to send a command packet, that the gets its reply ... by way
			// of two calls to getPacketAndParseHeader() ... in the GUI socket will loop continually trying to get a
			// reply ... well that will pickup some of the client's queries and messes up our wait for a reply

			lock (_lockObject)
            { 
				// Send the command to the server
				SocketUtil.SocketSend(ClientSender, outputBuff);

				//
				// Wait for response from server (ClientSender socket of the server to be specific) 
				//
				
				recPacketBuff = SocketUtil.GetPacketAndParseHeader(ClientSender, out new_packet_len, out received_seq_num, hardwareDevice);
            }// end lock
            //
            // Parse/process the packet that was recieved.  All the rec packet checks on the header are
            // done in getPacketAndParseHeader().  Here we check that op code is correct, and the 
            // reply (ATCL/UUCP) script is correct.
            //
            checkForNACK(recPacketBuff);

            // The reply must echo the sequence number that was sent. The NACK check runs first, so
            // a NACK is reported as a NACK rather than as a sequencing error.
            if (received_seq_num != sent_seq_num)
                throw new SocketComException(ERROR_REPLY_PKT_SEQUENCING);
            
            // Command replies must have packet type 64; a query-reply type here fails.
            if (recPacketBuff[PACKET_TYPE_IDX] != COMMAND_REPLY_PACKET)
                throw new SocketComException(ERROR_REPLY_PKT_EXPECTED);

           
            if (recPacketBuff[REPLY_HDR_IDX] != HW_CONNECTED_FLAG)
                throw new SocketComException(ERROR_PIPE_HW_NOT_CXTD);

            
            // Byte 18 says how the reply ends, and so whether any text follows it.
            byte ATCL_terminator = recPacketBuff[REPLY_HDR_IDX + 1];

            if (ATCL_terminator == AConstants.ATCL_END)
            {
                // Example: a 25-byte ATCL_END reply must have a zero at byte 24, and its text is
                // bytes 19-23, that is 25 - 19 - 1 = 5 characters.
                if (recPacketBuff[new_packet_len - 1] != 0)
                    throw new SocketComException(ERROR_STRING_MISSING_NULL);
                reply = Encoding.UTF8.GetString(recPacketBuff, REPLY_HDR_IDX + 2, new_packet_len - (REPLY_HDR_IDX + 2) - 1);
            }
            else if ((ATCL_terminator == AConstants.ATCL_ACK) || (ATCL_terminator == AConstants.ATCL_NACK))
            {
                reply = "";
            }
            else
                throw new SocketComException(ERROR_REPLY_PKT_BAD_ATCL_REPLY_TERM);

            // Any character outside printable ASCII 32-126, such as a tab or an accented letter,
            // rejects the whole reply. ACK and NACK replies are empty, so this loop only does work
            // for ATCL_END text.
            foreach (char ch in reply)
            {
                if ((ch < 32) || (ch > 126))
                    throw new SocketComException(ERROR_REPLY_PKT_NON_PARSABLE_CHARS);
            }
            // Callers compare this byte with AConstants: CommonCommandString accepts ACK or END,
            // while SendATCL_Command and the connect step accept only ACK.
            return ATCL_terminator;
        }
		#endregion

		#region Packets

		/// <summary>
		/// Sends a 22-byte query for one status value and returns only the value bytes. The reply
		/// goes through the same NACK, sequence and hardware-flag checks as commands, plus a
		/// query-reply type check and a length check per status type.
		/// </summary>
		private byte[] queryPacketHandler(StatusType status_type, UInt16 status_ID)
        {
            UInt16 sent_seq_num;
            UInt16 received_seq_num;
            UInt16 new_packet_length;
            byte[] recPacketBuff;
            int status_value_length;
            byte[] status_bytes;

            //
            // Build the query packet, with proper header.  Then send it.
            //
            sent_seq_num = _ATCP_SequenceNum++;
            byte[] outputBuff = SocketUtil.BuildPacketAndInitHeader(LEN_QUERY_PACKET, PacketTypes.QueryPacket, serverPasscode, sent_seq_num, hardwareDevice);

            // Byte 19 gets the status type and bytes 20-21 get the ID in host byte order.
            outputBuff[QUERY_STATUS_TYPE_IDX] = (byte)status_type;
            BitConverter.GetBytes(status_ID).CopyTo(outputBuff, QUERY_STATUS_ID_IDX);

			lock (_lockObject)
            {
				// Send the query command.
				SocketUtil.SocketSend(ClientSender, outputBuff);

				//
				// Wait for response of response from the server.
				//
				recPacketBuff = SocketUtil.GetPacketAndParseHeader(ClientSender, out new_packet_length, out received_seq_num, hardwareDevice);
            }// lock   end

            //
            // Parse/process the packet that was recieved.  All the rec packet checks on the header are
            // done in getPacketAndParseHeader().  Here we check that op code is correct, and the 
            // reply (ATCL/UUCP) script is correct.
            //
            checkForNACK(recPacketBuff);

            if (received_seq_num != sent_seq_num)
                throw new SocketComException(ERROR_REPLY_PKT_SEQUENCING);

            // Query replies must have packet type 62.
            if (recPacketBuff[PACKET_TYPE_IDX] != QUERY_REPLY_PACKET)
                throw new SocketComException(ERROR_QUERY_REPLY_PKT_EXPECTED);

            if (recPacketBuff[REPLY_HDR_IDX] != HW_CONNECTED_FLAG)
                throw new SocketComException(ERROR_PIPE_HW_NOT_CXTD);

			// Check to make sure the packet is the expected size for the status type
			status_value_length = new_packet_length - QUERY_REPLY_HDR_IDX;

            // Example: a 26-byte reply leaves 26 - 18 = 8 value bytes, which only ST_double
            // accepts. An int reply must be 22 bytes and a bool reply 19 bytes.
            switch (status_type)
            {
                case StatusType.ST_int:
                    if (status_value_length != 4)
                        throw new SocketComException(ERROR_REPLY_PKT_BAD_INT_LEN);
                    break;
                case StatusType.ST_bool:
                    if (status_value_length != 1)
                        throw new SocketComException(ERROR_REPLY_PKT_BAD_BOOL_LEN);
                    break;
                case StatusType.ST_string:
                    if (status_value_length == 0)
                        throw new SocketComException(ERROR_REPLY_PKT_BAD_STR_LEN);
                    break;
                case StatusType.ST_double:
                    if (status_value_length != 8)
                        throw new SocketComException(ERROR_REPLY_PKT_BAD_DOUBLE_LEN);
                    break;
            }

            // The value is copied into its own array so that callers can decode it from index 0.
            status_bytes = new byte[status_value_length];
            Array.Copy(recPacketBuff, QUERY_REPLY_HDR_IDX, status_bytes, 0, status_value_length);

            return status_bytes;
        }

        /// <summary>
        /// Throws only for packet type NACK_PACKET. It copies the zero-terminated text starting at
        /// byte 15 into NACK_Message; for example, bytes 'B','a','d' followed by 0 at byte 18 give
        /// "Bad".
        /// </summary>
        private void checkForNACK(byte[] input_packet)
        {
            if (input_packet[PACKET_TYPE_IDX] == NACK_PACKET)
            {
                int NACK_msg_length;
                int temp_idx = MIN_DATA_IDX;
                NACK_msg_length = 0;
                while (true)
                {
                    if ((input_packet[temp_idx]) == 0)
                        break;
                    else
                    {
                        temp_idx++;
                        NACK_msg_length++;
                    }
                }
                byte[] NACK_msg_buff = new byte[NACK_msg_length];
                Array.Copy(input_packet, MIN_DATA_IDX, NACK_msg_buff, 0, NACK_msg_length);
                NACK_Message = Encoding.UTF8.GetString(NACK_msg_buff, 0, NACK_msg_length);
                throw new SocketComException(ERROR_NACK_RECEIVED);
            }
            return; // not a NACK
        }
		#endregion
	}

	/// <summary>
	/// Stateless helpers shared by the command and query paths: header building, checksum, sending,
	/// and receiving with validation.
	/// </summary>
	public static class SocketUtil
    {
        public static IPAddress GetLocalIP_Address()
        {
            IPHostEntry localEntry = Dns.GetHostEntry("localhost");
            // Takes the first address the resolver returns for localhost, which may be IPv4 or
            // IPv6; the socket is later created in that address's family.
            return localEntry.AddressList[0];
        }

        /// <summary>
        /// Allocates a zeroed packet of the final length and fills only the fixed header. The
        /// length field holds the bitwise complement, so 22 (0x0016) is stored as 0xFFE9. The
        /// checksum at bytes 4-5 stays zero until SocketSend writes it.
        /// </summary>
        public static byte[] BuildPacketAndInitHeader(UInt16 length, PacketTypes type, UInt32 passcode, ushort seq_num, Maestro.EnumDevices device)
        {
            byte[] newPacket = new byte[length];


            BitConverter.GetBytes((UInt16)~length).CopyTo(newPacket, LEN_IDX);
            newPacket[PROTOCOL_VERSION_IDX] = PROTOCOL_VERSION;
            newPacket[PACKET_TYPE_IDX] = (byte)type;
            BitConverter.GetBytes(passcode).CopyTo(newPacket, PASSCODE_IDX);  // DWORD
            BitConverter.GetBytes(seq_num).CopyTo(newPacket, COMMAND_SEQ_NUM_IDX);   // WORD
            newPacket[DEVICE_IDX] = (byte)device;   

            return newPacket;
        }

        /// <summary>
        /// Reads one reply with a single Receive. It rejects the reply unless some bytes arrived,
        /// byte 2 is PROTOCOL_VERSION, the complemented length equals the number of bytes received,
        /// at least 19 bytes came, the checksum matches and byte 12 names the expected device. It
        /// returns a copy trimmed to the received length, plus the sequence number.
        /// </summary>
        public static byte[] GetPacketAndParseHeader(Socket receive_socket,
                                                        out UInt16 packet_len,
                                                        out UInt16 seq_num,
                                                        EnumDevices expected_device)
        {
            //
            // Parse header of received packet
            //
            byte[] recBuff = new byte[BUFF_SIZE];
            // Receive returns 0 when the server has closed the connection, which is reported as
            // ERROR_PIPE_DISCONNECTED. A timeout throws SocketException instead.
            packet_len = (ushort)receive_socket.Receive(recBuff);   // returns bytes received.

            if (packet_len == 0)
                throw new SocketComException(ERROR_PIPE_DISCONNECTED);
            if (recBuff[PROTOCOL_VERSION_IDX] != PROTOCOL_VERSION)
                throw new SocketComException(ERROR_BAD_PROTOCOL_VERSION);

            UInt16 test_len;
            try
            {
                test_len = (UInt16)~BitConverter.ToUInt16(recBuff, LEN_IDX);
            }
            catch
            {
                throw new SocketComException(ERROR_LEN_FIELD_MISMATCH);
            }

            // Example: 22 received bytes require bytes 0-1 to read 0xFFE9. A reply split across
            // two receives, or two replies read together, fails this comparison.
            if (packet_len != test_len)
                throw new SocketComException(ERROR_LEN_FIELD_MISMATCH);
            if (packet_len < MIN_PACKET_LEN)
                throw new SocketComException(ERROR_TRUNCATED_PACKET);

            UInt16 test_checksum;
            try
            {
                test_checksum = BitConverter.ToUInt16(recBuff, CHECKSUM_IDX);
            }
            catch
            {
                throw new SocketComException(ERROR_CHECKSUM_MISMATCH);
            }
            // The sum covers the whole 512-byte buffer, but the bytes after the received ones are
            // still zero, so it equals the sum over the packet alone.
            if (packetChecksum(recBuff) != test_checksum)
                throw new SocketComException(ERROR_CHECKSUM_MISMATCH);
            
            seq_num = BitConverter.ToUInt16(recBuff, COMMAND_SEQ_NUM_IDX);

            // Catches replies from a different device's channel, using the same device byte the
            // request carried.
            if (recBuff[DEVICE_IDX] != (byte)expected_device)
                throw new SocketComException(ERROR_PACKET_SRC_MISMATCH);

            //
            // Build/return a buffer with the exact length of packet_len.
            //

            byte[] returnBuff = new byte[packet_len];

            Array.Copy(recBuff, returnBuff, packet_len);
                             
          return returnBuff;
        }

        /// <summary>
        /// Writes the checksum into the caller's array in place, so every field must be final
        /// before this call. If fewer bytes than the packet length are sent,
        /// ERROR_SEND_DIDNT_SEND_ALL_BYTES is thrown.
        /// </summary>
        public static void SocketSend(Socket sender_socket, byte[] output_packet)
        {
            BitConverter.GetBytes(packetChecksum(output_packet)).CopyTo(output_packet, CHECKSUM_IDX);     // assign new checksum based on updated packet contents into output packet
            if (sender_socket.Send(output_packet) != output_packet.Length)
                throw new SocketComException(ERROR_SEND_DIDNT_SEND_ALL_BYTES);
        }

        /// <summary>
        /// Adds every byte except bytes 4-5 into a ushort that wraps modulo 65536. For example,
        /// bytes 0xE9, 0xFF, 3, 62 followed by zeros sum to 553, which is 0x0229.
        /// </summary>
        public static ushort packetChecksum(Byte[] packet)
        {
            int i;
            ushort sum;

            // checksum field is excluded from checksum
            sum = 0x0000;
            for (i = 0; i < CHECKSUM_IDX; i++)
                sum += packet[i];
            for (i = CHECKSUM_IDX + 2; i < packet.Length; i++)
                sum += packet[i];

            return sum;
        }

        
        #region ATCL
        // Build a string in HEX form that BASIC can interpret, so it can be pulled from the command string
        // and converted into an INT
        public static string ConvertNumToATCL_Hex(int num)
        {
            // Always ten characters: 255 gives "0x000000FF", and -1 gives "0xFFFFFFFF" from its
            // two's-complement bits.
            return "0x" + num.ToString("X8");   // X8 = in reference to 8 places of precisions
        }
		#endregion
	}

	/// <summary>
	/// Carries only the protocol error code, in HResult, with the default message; handlers branch
	/// on HResult.
	/// </summary>
	public class SocketComException : Exception
    {
        public SocketComException(int socket_HResult)
        {
            HResult = socket_HResult;
        }
    }

    /// <summary>
    /// Entry i describes code ERROR_BASE + i + 1, so the array order must stay in step with the
    /// constants; an empty entry is a code with no text.
    /// </summary>
    public static class SocketErrorStrings
    {
        // One of the strings is dynamic ... and is handled by handling exception, and checking ex.HResult == ERROR_NACK_RECEIVED
        public static string[] ErrorStrings = new string[]
        {
            "Sent packet short on bytes", "", "", "Unsupported protocol version", "Packet length mismatch", "Truncated packet", "Packet checksum error", "Packet has invalid passcode", "Packet from unexpected device", "Command string too long", "No command mnemonic found",
            "Packet has unknown type", "QueryPacketUnknownStatusType", "QueryPacketUnknownIntStatusID", "QueryPacketUnknownBoolStatusID", "QueryPacketUnknownStringStatusID", "QueryPacketUnknownDoubleStatusID",
            "", "Maestro host port file error", "Packet sequencing error", "Maestro not connected to hardware", "String field missing null", "Non-parsable characters in reply", "QueryReplyPacketExpected", "QueryReplyPacketWrongLenInt",
            "QueryReplyPacketWrongLenBool", "QueryReplyPacketZeroStringVal", "QueryReplyPacketWrongLenDouble", "CommandReplyPacketExpected", "CommandReplyPacketBadATCL_ReplyTerm", "NACK packet received: "
        };

    }
}

// messy wrapper to keep calls in MaestroTelescope.cs a little cleaner 
namespace Maestro.ASCOM_CommonMembers
{
	using System;
	using ASCOM;
	using ASCOM.Utilities;
    using SocketCom;

    /// <summary>
    /// All state here is static, so the whole process shares one connection, one device and one
    /// throttle. InitCommon must run first, otherwise socketClient is null.
    /// </summary>
    static class CommonMembers
	{
        // Class properties don't change between user assignment, so we seperate out
        // and send it down into a subroutine reference.
        static bool isConnected = false;
        static SocketClient socketClient;
        static EnumDevices device;

        const int hammerWait = 20;
        /// <summary>
        /// Reads of IsConnected are spaced at least hammerDelay ticks apart: 200,000 ticks of 100
        /// ns is 20 ms, waited out in hammerWait-millisecond sleeps.
        /// </summary>
        const long hammerDelay = 200 * 1000;
        /// <summary>
        /// The tick time before which the next IsConnected read must wait; it starts at 0, so the
        /// first read never waits.
        /// </summary>
        static long nextCallAllowed;

        static public void InitCommon(SocketClient _socketClient, EnumDevices _device)
        {
            socketClient = _socketClient;
            device = _device;
        }

		// sets Connected to the passed in value after processing
        static public void CommonConnectedSet(bool value)
        {
            // Connecting when already connected, or disconnecting when not connected, returns at
            // once.
            int port = 0;
            //
            // Establish or close client connection with server
            //

            if (value)
            {
                if (isConnected)
                    return;

                // The file lives under the user's documents folder and is named after the device's
                // enum name followed by ClientPort.dat; its first line is the server port.
                string portFileName = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/Astrometric/Maestro/Ports/" + device.ToString() + "ClientPort.dat";
                try
                {
                    // Any read or parse failure, such as a missing file or an empty or non-numeric
                    // first line, becomes ERROR_PORT_FILE, so the user sees the port file message.
                    try
                    {
                        using (var portFileReader = new StreamReader(portFileName))
                        {
                            port = Int32.Parse(portFileReader.ReadLine());
                        }
                    }
                    catch
                    {
                        throw new SocketCom.SocketComException(ERROR_PORT_FILE);
                    }
                }
                catch (System.Exception ex)
                {
                    // SocketsExceptionHandler always throws, so on failure none of the steps below
                    // run.
                    SocketsExceptionHandler(ex, "Connected/port");
                }

                try
                {
                    IPAddress theAddressToConnectTo = SocketUtil.GetLocalIP_Address();
                    socketClient.CreateSocketEndPoint(port, theAddressToConnectTo);
                    socketClient.CreateAndConnectToSenderSocket(device);
                }
                catch (System.Exception ex)
                {
                    SocketsExceptionHandler(ex, "Connected/connect");
                }

                // Assigned before the first command below, because every packet carries the
                // passcode.
                socketClient.serverPasscode = SocketConstants.SOCKET_COM_PASSCODE;

                // Establish communication with server via socket cmnd
                string rcvString;
                byte reply_byte = 0;
                try
                {
                    reply_byte = socketClient.SubmitATCL_Command("BSto0x0000", null, out rcvString);
                }
                catch (System.Exception ex)
                {
                    SocketsExceptionHandler(ex, "Connected/command");
                }
                // This first command must come back as ATCL_ACK, otherwise the socket is closed
                // and a DriverException is thrown before isConnected is set.
                if (reply_byte != AConstants.ATCL_ACK)
                {
                    CommonConnectedSet(false);
					throw new ASCOM.DriverException("Set timeout command did not return ATCL_ACK", ErrorCodes.NotImplemented);
                }

                try
                {
                    // Connected becomes true only when bool status ID 0 reads true; otherwise the
                    // socket is closed again.
                    isConnected = socketClient.CommonQueryStatus_bool(0);  // means TS_CONNECTED
                }
                catch (System.Exception ex)
                {
                    SocketsExceptionHandler(ex, "Connected/query");
                }
                if (!isConnected)
                    CommonConnectedSet(false);
            }
            else
            {
                // A socket left open by a connect attempt that failed is closed as well.
                if (!isConnected && socketClient.ClientSender == null)
                    return;

                // Close errors are swallowed and finally clears the flag, so this branch never
                // throws or calls SocketsExceptionHandler. That is what keeps the handler's own
                // call to this method from looping.
                try
                {
                   socketClient.DisconnectAndCloseSenderSocket();
                }
                catch
                {
                }
                finally
                {
                    isConnected = false;
                    socketClient.ClientSender = null;
                }
            }
            return;
        }

        static public bool IsConnected
        {
            get {
                // Example: of two reads 5 ms apart, the second sleeps once for 20 ms and then
                // proceeds, because the 20 ms gap has passed.
                while (nextCallAllowed > System.DateTime.Now.Ticks)
                {
                    System.Threading.Thread.Sleep(hammerWait);
                }
                nextCallAllowed = System.DateTime.Now.Ticks + hammerDelay;
                return isConnected;
            }
        }

        /// <summary>
        /// Returns the reply text for ATCL_END and an empty string for ATCL_ACK. ATCL_NACK or any
        /// other terminator raises InvalidValueException, and transport or protocol errors go
        /// through SocketsExceptionHandler.
        /// </summary>
        static public string CommonCommandString(string command)
        {
            byte reply_byte = 0;
            string return_string = "";

            try
            {
                reply_byte = socketClient.SubmitATCL_Command(command, null, out return_string);
            }
            catch (System.Exception ex)
            {
                SocketsExceptionHandler(ex, "CommandString");
            }

            if (reply_byte != AConstants.ATCL_ACK && reply_byte != AConstants.ATCL_END)
                throw new ASCOM.InvalidValueException("CommandString: expected ATCL_ACK or ATCL_END terminated reply.  Received something else.");

            return return_string;
        }

        static public void SendATCL_Command(string command)
        {
            string rcvString;
            // Only ATCL_ACK is accepted, so even an ATCL_END reply that carries text is treated as
            // a failure here.
            if (socketClient.SubmitATCL_Command(command, null, out rcvString) != AConstants.ATCL_ACK)
                throw new ASCOM.InvalidValueException("The following ATCL command did *not* return ATCL_ACK: " + command + ".  Additional details may be available in Maestro's message window.");
        }

        /// <summary>
        /// Always ends by throwing. It disconnects first, then maps E_FAIL, ERROR_PIPE_DISCONNECTED
        /// and ERROR_PIPE_HW_NOT_CXTD to NotConnectedException. Every other code becomes a
        /// DriverException whose message comes from SocketErrorStrings and which keeps the original
        /// as its inner exception.
        /// </summary>
        static public void SocketsExceptionHandler(System.Exception ex, string prop_method)
        {
            // *PLEASE WATCH THIS CODE CLOSELY FOR INFINITE LOOPS.*
            CommonConnectedSet(false);

            string error_message;

            if (ex.HResult == unchecked((int)0x80004005)) // E_FAIL
            {
                throw new ASCOM.NotConnectedException("Cannot connect to Maestro's client interface.  Is Maestro running?");
            }
            else if (ex.HResult == ERROR_PIPE_DISCONNECTED)
            {
                throw new ASCOM.NotConnectedException("Maestro disconnected.  Was Maestro closed?");
            }
            else if (ex.HResult == ERROR_PIPE_HW_NOT_CXTD)
            {
                throw new ASCOM.NotConnectedException("Maestro is not connected to the " + device.ToString() + " controller.");
            }

            // A bit of a nightmare, but scale back to our range of values.  All our values are negative so we scale then make positive. 
            if ((ex.HResult > ERROR_BASE) && (ex.HResult <= ERROR_NACK_RECEIVED))
            {
                // If this is the NACK ...
                if (ex.HResult == ERROR_NACK_RECEIVED)
                {
                      // Example: ERROR_NACK_RECEIVED is ERROR_BASE + 31, which is index 30, so the
                      // message is the NACK prefix followed by the text checkForNACK saved.
                      error_message = SocketErrorStrings.ErrorStrings[ex.HResult - ERROR_BASE - 1] + socketClient.NACK_Message;
                }
                else
                    error_message = SocketErrorStrings.ErrorStrings[ex.HResult - ERROR_BASE - 1];
            }
            else
                error_message = "Unexpected driver error.  HResult = " + ex.HResult.ToString("X8") + ".  Message = " + ex.Message;

            // Codes outside ERROR_BASE + 1 to ERROR_BASE + 31, such as ordinary .NET exceptions,
            // get the generic text showing their HResult in hex.
            throw new ASCOM.DriverException("Error in property/method: " + prop_method + ". Error message = " + error_message, ex);
            
        }
    }
}
