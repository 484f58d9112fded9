/*
 * Fixes the socket protocol's version, packet size bounds, timeouts, server port and frame
 * passcode. It also lays out the error codes as one contiguous block. Each error code is built
 * from an earlier anchor member, so the block stays sequential, with the parser errors grouped
 * between two marker values.
 */
namespace SocketCom
{
    #region Constants
    public struct SocketConstants
    {
        public const byte ATCP_PROTOCOL_VERSION = 3;
        public const int MAX_TCP_PACKET_SIZE = 512;
        /// <summary>
        /// A received frame shorter than 19 bytes or longer than 512 bytes falls outside these
        /// bounds.
        /// </summary>
        public const int SHORTEST_VALID_PACKET = 19;
        public const int SOCKETS_TIME_OUT_RECEIVER_CLIENT = 1000;
        /// <summary>
        /// The default receiver timeout of 1000 is one tenth of the SOCKETS_TIME_OUT_MAX cap.
        /// </summary>
        public const int SOCKETS_DEFAULT_TIME_OUT_RECEIVER_SERVER = 1000;
        public const int SOCKETS_TIME_OUT_MAX = 10000;
        public const int SOCKETS_TIME_OUT_SENDER = 1000;
        /// <summary>
        /// 0x9000AA00 is larger than int.MaxValue, so unchecked reinterprets it as the negative int
        /// -1879004672. The high bit is the HRESULT failure bit. It matches SocketErrorStart below.
        /// </summary>
        public const int HRESULT_MSOCKET_ERROR = unchecked((int)0x9000AA00);
        public const int ASTROMETRIC_HARDWARE_DEVICE_SERVER_PORT = 399;
        public const uint SOCKET_COM_PASSCODE = 0xf139cc21u; /* Added to every UDP/TCP socket com protocol frame */
    }
    public enum EnumSocketsErrors : int
    {
        /// <summary>
        /// The codes run from 0x9000AA00 up to SocketErrorLast at 0x9000AA20. For example,
        /// SentPacketShortOnBytes is 0x9000AA01.
        /// </summary>
        SocketErrorStart = unchecked((int)0x9000AA00),
        SentPacketShortOnBytes = unchecked(SocketErrorStart + 1),
        RemoteEndPointDisconnected = unchecked(SocketErrorStart + 2),
        #region receiver parser errors start
        /// <summary>
        /// Parser errors lie strictly between ParsingErrorsStart (0x9000AA03) and ParsingErrorsEnd
        /// (0x9000AA12). UnsupportedProtocolVersion is 0x9000AA04 and
        /// QueryPacketUnknownDoubleStatusID is 0x9000AA11.
        /// </summary>
        ParsingErrorsStart = unchecked(SocketErrorStart + 3),   //9000AA03
        #region receiver parser DLL sent host packet problems
        UnsupportedProtocolVersion = unchecked(ParsingErrorsStart + 1),
        PacketLengthMismatch = unchecked(ParsingErrorsStart + 2),
        TruncatedPacket = unchecked(ParsingErrorsStart + 3),
        PacketChecksumError = unchecked(ParsingErrorsStart + 4),   /* Can suggest that a lot of errors are occuring during background UDP cleanup operations */
        PacketPasscodeInvalid = unchecked(ParsingErrorsStart + 5),
        UnexpectedDevice = unchecked(ParsingErrorsStart + 6),
        CommandTooLong = unchecked(ParsingErrorsStart + 7),
        NoCommandFound = unchecked(ParsingErrorsStart + 8),
        UnknownPacketType = unchecked(ParsingErrorsStart + 9),
        QueryPacketUnknownStatusType = unchecked(ParsingErrorsStart + 10),
        QueryPacketUnknownIntStatusID = unchecked(ParsingErrorsStart + 11),
        QueryPacketUnknownBoolStatusID = unchecked(ParsingErrorsStart + 12),
        QueryPacketUnknownStringStatusID = unchecked(ParsingErrorsStart + 13),
        QueryPacketUnknownDoubleStatusID = unchecked(ParsingErrorsStart + 14),
        /// <summary>
        /// Later codes are counted from this member. Adding a parser error means raising its
        /// offset, which shifts every code from MaestroPortFileError (0x9000AA13) onward.
        /// </summary>
        ParsingErrorsEnd = unchecked(ParsingErrorsStart + 15),
        #endregion
        #endregion
        MaestroPortFileError = unchecked(ParsingErrorsEnd + 1),
        SequenceError = unchecked(ParsingErrorsEnd + 2),     /* Can suggest that Sockets has stopped first and is sending notifications still to Maestro */
        HardwareNotConnected = unchecked(ParsingErrorsEnd + 3),
        StringFieldMissingNull = unchecked(ParsingErrorsEnd + 4),
        NonParsableCharactersInReply = unchecked(ParsingErrorsEnd + 5),
        QueryReplyPacketExpected = unchecked(ParsingErrorsEnd + 6),
        QueryReplyPacketWrongLenInt = unchecked(ParsingErrorsEnd + 7),
        QueryReplyPacketWrongLenBool = unchecked(ParsingErrorsEnd + 8),
        QueryReplyPacketZeroStringVal = unchecked(ParsingErrorsEnd + 9),
        QueryReplyPacketWrongLenDouble = unchecked(ParsingErrorsEnd + 10),
        CommandReplyPacketExpected = unchecked(ParsingErrorsEnd + 11),
        CommandReplyPacketBadATCL_ReplyTerm = unchecked(ParsingErrorsEnd + 12),
        /// <summary>
        /// Highly unlikely to ever occur in practice, but trying
        /// to protect against this detect possibility.
        /// </summary>
        NACK_PacketReceived = unchecked(ParsingErrorsEnd + 13),
        /// <summary>
        /// It sits one past NACK_PacketReceived (0x9000AA1F), at 0x9000AA20.
        /// </summary>
        SocketErrorLast = unchecked(ParsingErrorsEnd + 14),
    };
    #endregion
}
