namespace Backend
{
	// handler for DATA frames: gets the frame and its length, and its result is HandleData's
	public delegate int CorrectACKHandle (byte[] datagram, int len);

	// command id, carried in header byte 11; this numbering is this project's own
	public enum CMD_ID_NODE : byte
	{
		CMD_ID_NODE_DATA,
		CMD_ID_NODE_ACK,
		CMD_ID_NODE_ADDRREQ,
		CMD_ID_NODE_ADDRSET,
		CMD_ID_NODE_ADDRACK,
		CMD_ID_NODE_MACREQ,
		CMD_ID_NODE_MACSET,
		CMD_ID_NODE_MACIPREQ,
		CMD_ID_NODE_MACIPSET,
		CMD_ID_NODE_MACIPACK,
		CMD_ID_NODE_CHREQ,
		CMD_ID_NODE_CHSET,
		CMD_ID_NODE_CHACK,
		CMD_ID_NODE_CSMAREQ,
		CMD_ID_NODE_CSMASET,
		CMD_ID_NODE_CSMAACK,
		CMD_ID_NODE_ROUTREQ,
		CMD_ID_NODE_ROUTSET,
		CMD_ID_NODE_ROUTACK,
		CMD_ID_NODE_MACFLAGREQ,
		CMD_ID_NODE_MACFLAGSET,
		CMD_ID_NODE_MACFLAGACK
	}

	// result of HandleData; the errors are negative so that no ACK status byte (0 to 255) reads as one
	public enum NETRESULT
	{
		SUCCESS = 0,
		IOERR = -1,
		CRC_FAILED = -2,
		UNDEFINED_CMD = -3
	}

	// route byte, carried in header byte 7; a caller casts a byte, (CMD_ROUTE)1
	public enum CMD_ROUTE : byte
	{
	}
}
