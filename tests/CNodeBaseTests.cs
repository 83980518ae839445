/*
 * Unit tests pin down the byte layout that CNodeBase builds for each command and reads from each
 * reply. The helper Frame builds the expected frame on its own: a length byte, four serial bytes,
 * a big-endian network id, the route, the group, a big-endian node id, the command id, the body,
 * then an additive checksum. Each test compares CombineCmd output with that frame byte for byte,
 * or feeds the frame to HandleData and reads the stored fields back through the getters. The
 * failure cases check the NETRESULT codes and that a rejected frame changes no field.
 */
using System.Linq;
using Backend;
using Xunit;
using static Backend.CMD_ID_NODE;

namespace Node.Tests
{
	public class CNodeBaseTests
	{
		/// <summary>
		/// SN 0x0A0B0C0D and route 2 match the fixed bytes Frame writes at positions 1 to 4 and 7,
		/// so Frame only fits commands built with these two constants.
		/// </summary>
		const uint SN = 0x0A0B0C0D;
		const CMD_ROUTE Route = (CMD_ROUTE)2;
		const ulong Mac = 0x0102030405060708;
		/// <summary>
		/// This is Mac written most significant byte first, the order in which the frames carry it.
		/// </summary>
		static readonly byte[] MacBytes = { 1, 2, 3, 4, 5, 6, 7, 8 };

		// a frame as node and library lay it out: header with SN and Route, body, sum checksum
		static byte[] Frame (CMD_ID_NODE id, int net, int group, int node, params byte[] body)
		{
			// Byte 0 is the whole frame length: 12 header bytes, the body and one checksum byte,
			// so an empty body gives 13.
			byte[] frame = [(byte)(13 + body.Length), 0x0A, 0x0B, 0x0C, 0x0D, (byte)(net >> 8), (byte)net, 2,
				(byte)group, (byte)(node >> 8), (byte)node, (byte)id, .. body, 0];
			// The checksum slot is still 0 while summing, so the sum covers only the bytes before
			// it, and the cast keeps its low 8 bits.
			frame[^1] = (byte)frame.Sum (b => b);
			return frame;
		}

		static int Handle (CNodeBase node, byte[] frame)
		{
			return node.HandleData (frame, frame.Length);
		}

		static CNodeBase NewNode ()
		{
			CNodeBase node = new CNodeBase (0x1234, 0x0042);
			node.SetGroupID (5);
			return node;
		}

		[Fact]
		public void AddressInquiry ()
		{
			CNodeBase node = NewNode ();
			Assert.Equal (Frame (CMD_ID_NODE_ADDRREQ, 0x1234, 0, 0x0042), node.CombineCmd_GetIP (SN, Route));
			Assert.Equal (Frame (CMD_ID_NODE_ADDRREQ, 0x0102, 7, 0x0304), node.CombineCmd_GetIP (SN, Route, 0x0102, 0x0304, 7));
			// The reply body holds network id 0x5678, the group as two bytes 0 and 9, and node id
			// 0x0123. The reply's header ids are zero, and the stored values come from the body.
			Assert.Equal (0, Handle (node, Frame (CMD_ID_NODE_ADDRACK, 0, 0, 0, 0x56, 0x78, 0, 9, 0x01, 0x23)));
			Assert.Equal ((0x5678, 9, 0x0123), (node.GetNetID (), node.GetGroupID (), node.GetNodeID ()));
		}

		[Fact]
		public void AddressSetByCurrentIds ()
		{
			// This command is addressed by the node's current network and node ids but leaves the
			// group byte at 0, unlike the channel, spread and route commands.
			Assert.Equal (Frame (CMD_ID_NODE_ADDRSET, 0x1234, 0, 0x0042, 0x56, 0x78, 0, 9, 0x01, 0x23),
				NewNode ().CombineCmd_IPSetIP (SN, Route, 0x5678, 0x0123, 9));
		}

		[Fact]
		public void AddressSetAndQueryByNetworkAddress ()
		{
			CNodeBase node = NewNode ();
			// Commands addressed by network address carry zeros in every header id byte and put
			// the eight MAC bytes first in the body.
			Assert.Equal (Frame (CMD_ID_NODE_MACIPSET, 0, 0, 0, [.. MacBytes, 0x56, 0x78, 0, 9, 0x01, 0x23]),
				node.CombineCmd_SetIP (SN, Route, Mac, 0x5678, 0x0123, 9));
			Assert.Equal (Frame (CMD_ID_NODE_MACIPREQ, 0, 0, 0, MacBytes), node.CombineCmd_QurIP (SN, Route, Mac));

			// A node created with zero ids shows that the MACIPACK reply alone fills in the MAC,
			// network, group and node.
			node = new CNodeBase (0, 0);
			Assert.Equal (0, Handle (node, Frame (CMD_ID_NODE_MACIPACK, 0, 0, 0, [.. MacBytes, 0x12, 0x34, 0, 5, 0x00, 0x42])));
			Assert.Equal ((Mac, 0x1234, 5, 0x0042), (node.GetMac (), node.GetNetID (), node.GetGroupID (), node.GetNodeID ()));
		}

		[Fact]
		public void NetworkAddressQueryAndSet ()
		{
			CNodeBase node = NewNode ();
			Assert.Equal (Frame (CMD_ID_NODE_MACREQ, 0x1234, 5, 0x0042), node.CombineCmd_QurMAC (SN, Route));
			Assert.Equal (Frame (CMD_ID_NODE_MACSET, 0x1234, 5, 0x0042, MacBytes), node.CombineCmd_SetMAC (SN, Route, Mac));
		}

		[Fact]
		public void RadioChannel ()
		{
			CNodeBase node = NewNode ();
			Assert.Equal (Frame (CMD_ID_NODE_CHREQ, 0x1234, 5, 0x0042), node.CombineCmd_QurRFChannel (SN, Route));
			Assert.Equal (Frame (CMD_ID_NODE_CHSET, 0x1234, 5, 0x0042, 11), node.CombineCmd_SetRFChannel (SN, Route, 11));
			Assert.Equal (0, Handle (node, Frame (CMD_ID_NODE_CHACK, 0x1234, 5, 0x0042, 11)));
			Assert.Equal (11, node.GetchID ());
		}

		[Fact]
		public void SpreadMethod ()
		{
			CNodeBase node = NewNode ();
			Assert.Equal (Frame (CMD_ID_NODE_CSMAREQ, 0x1234, 5, 0x0042), node.CombineCmd_QurCSMA (SN, Route));
			Assert.Equal (Frame (CMD_ID_NODE_CSMASET, 0x1234, 5, 0x0042, 1), node.CombineCmd_SetCSMA (SN, Route, 1));
			Assert.Equal (0, Handle (node, Frame (CMD_ID_NODE_CSMAACK, 0x1234, 5, 0x0042, 1)));
			Assert.Equal (1, node.Getbcsma ());
		}

		[Fact]
		public void RouteMethod ()
		{
			CNodeBase node = NewNode ();
			Assert.Equal (Frame (CMD_ID_NODE_ROUTREQ, 0x1234, 5, 0x0042), node.CombineCmd_QurRoute (SN, Route));
			Assert.Equal (Frame (CMD_ID_NODE_ROUTSET, 0x1234, 5, 0x0042, 3), node.CombineCmd_SetRoute (SN, Route, 3));
			Assert.Equal (0, Handle (node, Frame (CMD_ID_NODE_ROUTACK, 0x1234, 5, 0x0042, 3)));
			Assert.Equal (3, node.Getbroute ());
		}

		[Fact]
		public void EncryptionFlag ()
		{
			CNodeBase node = NewNode ();
			node.SetMac (Mac);
			Assert.Equal (Frame (CMD_ID_NODE_MACFLAGREQ, 0, 0, 0, MacBytes), node.CombineCmd_MACFlagReq (SN, Route));
			Assert.Equal (Frame (CMD_ID_NODE_MACFLAGSET, 0, 0, 0, [.. MacBytes, 1]), node.CombineCmd_MACFlagSet (SN, Route, 1));
			Assert.Equal (0, Handle (node, Frame (CMD_ID_NODE_MACFLAGACK, 0, 0, 0, [.. MacBytes, 1])));
			Assert.Equal (1, node.Getmacflag ());
		}

		[Fact]
		public void DataFramesGoToTheHandler ()
		{
			CNodeBase node = NewNode ();
			byte[] frame = Frame (CMD_ID_NODE_DATA, 0x1234, 5, 0x0042, 0xAA);
			byte[] got = null;
			// The handler returns len + 100 so the test can tell its value becomes HandleData's
			// result unchanged. It also records the array to check that the same instance was
			// passed.
			node.SetDelegate ((datagram, len) => { got = datagram; return len + 100; });
			Assert.Equal (frame.Length + 100, Handle (node, frame));
			Assert.Same (frame, got);
		}

		[Fact]
		public void BadChecksumGivesCrcFailedAndStoresNothing ()
		{
			CNodeBase node = NewNode ();
			byte[] frame = Frame (CMD_ID_NODE_CHACK, 0x1234, 5, 0x0042, 11);
			// Raising the checksum by one breaks the sum while the length stays valid.
			frame[^1]++;
			Assert.Equal ((int)NETRESULT.CRC_FAILED, Handle (node, frame));
			// The channel keeps its starting value of 0.
			Assert.Equal (0, node.GetchID ());
		}

		// every reply with a fixed length, sent one too long
		[Theory]
		[InlineData (CMD_ID_NODE_ACK, 14)]
		[InlineData (CMD_ID_NODE_ADDRACK, 19)]
		[InlineData (CMD_ID_NODE_CHACK, 14)]
		[InlineData (CMD_ID_NODE_ROUTACK, 14)]
		[InlineData (CMD_ID_NODE_CSMAACK, 14)]
		[InlineData (CMD_ID_NODE_MACFLAGACK, 22)]
		[InlineData (CMD_ID_NODE_MACIPACK, 27)]
		public void KnownIdWithAnotherLengthGivesIoErrAndStoresNothing (CMD_ID_NODE id, int len)
		{
			CNodeBase node = NewNode ();
			// A body of len - 12 bytes gives a frame of len + 1 bytes. For CHACK, len 14 means a
			// 2-byte body and a 15-byte frame.
			Assert.Equal ((int)NETRESULT.IOERR, Handle (node, Frame (id, 0, 0, 0, Enumerable.Repeat ((byte)0x77, len - 12).ToArray ())));
			// NewNode's ids and the zeroed settings must survive the rejected reply.
			Assert.Equal ((0UL, 0x1234, 5, 0x0042), (node.GetMac (), node.GetNetID (), node.GetGroupID (), node.GetNodeID ()));
			Assert.Equal ((0, 0, 0, 0), (node.GetchID (), node.Getbroute (), node.Getbcsma (), node.Getmacflag ()));
		}

		[Fact]
		public void OtherResults ()
		{
			CNodeBase node = NewNode ();
			// With no handler set through SetDelegate, a DATA frame gives IOERR.
			Assert.Equal ((int)NETRESULT.IOERR, Handle (node, Frame (CMD_ID_NODE_DATA, 0x1234, 5, 0x0042, 0xAA)));
			Assert.Equal ((int)NETRESULT.UNDEFINED_CMD, Handle (node, Frame ((CMD_ID_NODE)0xFF, 0x1234, 5, 0x0042)));
			// A plain ACK returns its status byte, here 200, as the result.
			Assert.Equal (200, Handle (node, Frame (CMD_ID_NODE_ACK, 0x1234, 5, 0x0042, 200)));
			// Only the first 2 bytes are summed: 0xF0 + 0x20 = 0x110, whose low byte is 0x10, and
			// 0x99 is left out.
			Assert.Equal (0x10, node.CalculateCheckSum ([0xF0, 0x20, 0x99], 2));
		}
	}
}
