using Backend;

namespace Node
{
	public class CNodeBase
	{
		protected  ulong mac;
		protected  int networkID;
		protected  int internalID;
		protected  int groupID;
		protected  int chID;
		protected  int broute;
		protected  int bcsma;
		protected  int macflag;
		protected int lastSetCmd;

		private CorrectACKHandle AckHandle = null;
		/// <summary>
		/// groupID starts at 0, and the other settings keep their default 0 until a reply or a
		/// setter fills them in.
		/// </summary>
		public CNodeBase (int netID, int innerID)
		{
			networkID = netID;
			internalID = innerID;
			groupID = 0;
		}
		public void SetDelegate (CorrectACKHandle handle)
		{
			AckHandle = handle;
		}
		// set node's network address
		public  void SetMac (ulong macaddr)
		{
			mac = macaddr;
		}

		// get node's network address
		public  ulong GetMac ()
		{
			return mac;
		}

		// set node's wireless communication channel
		public  void SetchID (int chid)
		{
			chID = chid;
		}

		// get node's wireless communication channel
		public  int GetchID ()
		{
			return chID;
		}

		// set node's wireless communication spread method
		public  void Setbcsma (int bCSMA)
		{
			bcsma = bCSMA;
		}

		// get node's wireless communication spread method
		public  int Getbcsma ()
		{
			return bcsma;
		}

		// set node's wireless communication route method
		public  void Setbroute (int broute)
		{
			this.broute = broute;
		}

		// get node's wireless communication route method
		public  int Getbroute ()
		{
			return broute;
		}

		// set node's wireless communication encryption method
		public  void Setbmacflag (int Macflag)
		{
			macflag = Macflag;
		}

		// get node's wireless communication encryption method
		public  int Getmacflag ()
		{
			return macflag;
		}

		// set node's network local address, which is also it's network id.
		public  void SetNetID (int networkID)
		{
			this.networkID = networkID;
		}

		// get node's network local address
		public  int GetNetID ()
		{
			return networkID;
		}

		// set node's network internal address, may be difference in multi-hop environment
		public  void SetNodeID (int internalID)
		{
			this.internalID = internalID;
		}

		// get node's network internal address
		public  int GetNodeID ()
		{
			return internalID;
		}

		// get the group id
		public  int GetGroupID ()
		{
			return groupID;
		}
		// set the group id
		public  void SetGroupID (int gID)
		{
			groupID = gID;
		}
		// check if last set address command is correctly responed by target node.
		public int GetLastSetCmd ()
		{
			return lastSetCmd;
		}

        // combine commnand to inquire network internal address through network address
		public  byte[] CombineCmd_GetIP (uint cmdSN, CMD_ROUTE route)
		{
			byte[] cmd = new byte[13];

			CombineCmd_Pre (ref cmd, 13, cmdSN, networkID, route, 0,
				internalID, CMD_ID_NODE.CMD_ID_NODE_ADDRREQ);

			cmd[12] = CalculateCheckSum (cmd, 12);

			return cmd;
		}

        // combine commnand to inquire network internal address with the given addresses
		public  byte[] CombineCmd_GetIP (uint cmdSN, CMD_ROUTE route, int _networkID, int _internalID, int _group)
		{
			byte[] cmd = new byte[13];

			// Unlike the overload above, this one sends the given group in the header instead of
			// 0.
			CombineCmd_Pre (ref cmd, 13, cmdSN, _networkID, route, (byte)_group,
				_internalID, CMD_ID_NODE.CMD_ID_NODE_ADDRREQ);

			cmd[12] = CalculateCheckSum (cmd, 12);

			return cmd;
		}

		// combine commnand to set network internal address through network address.
		public byte[] CombineCmd_IPSetIP(uint cmdSN, CMD_ROUTE route, int _networkID, int _internalID, int _group)
		{
			byte[] cmd = new byte[19];

			// The header addresses the node by its currently stored ids. The new ids go in the
			// body, bytes 12 to 17, so the node can still be reached before it changes.
			CombineCmd_Pre (ref cmd, 19, cmdSN, networkID, route, 0,
				internalID, CMD_ID_NODE.CMD_ID_NODE_ADDRSET);
			cmd[12] = (byte)(_networkID >> 8);
			cmd[13] = (byte)(_networkID);
			// Byte 14 is always 0, and the group takes one byte at 15. The same layout appears in
			// CombineCmd_SetIP and in the ADDRACK reply.
			cmd[14] = 0;
			cmd[15] = (byte)(_group);
			cmd[16] = (byte)(_internalID >> 8);
			cmd[17] = (byte)(_internalID);
			cmd[18] = CalculateCheckSum (cmd, 18);

			return cmd;
		}
		public byte[] CombineCmd_SetIP(uint cmdSN, CMD_ROUTE route, ulong macaddr, int netid, int nodeid, int groupid)
		{
			byte[] cmd = new byte[27];
			
			// This frame is addressed by network address alone, so the header ids and group are 0.
			// The node is picked by the 8-byte address in the body, sent most significant byte
			// first.
			CombineCmd_Pre(ref cmd, 27, cmdSN, 0, route, 0, 0, CMD_ID_NODE.CMD_ID_NODE_MACIPSET);
			cmd[12] = (byte)(macaddr >> 56);
			cmd[13] = (byte)(macaddr >> 48);
			cmd[14] = (byte)(macaddr >> 40);
			cmd[15] = (byte)(macaddr >> 32);
			cmd[16] = (byte)(macaddr >> 24);
			cmd[17] = (byte)(macaddr >> 16);
			cmd[18] = (byte)(macaddr >> 8);
			cmd[19] = (byte)(macaddr);

			cmd[20] = (byte)(netid >> 8);
			cmd[21] = (byte)(netid);
			cmd[22] = 0;
			cmd[23] = (byte)groupid;
			cmd[24] = (byte)(nodeid >> 8);
			cmd[25] = (byte)(nodeid);
			cmd[26] = CalculateCheckSum(cmd, 26);
			return cmd;
		}
		// combine commnand to get network internal address through network address
		public byte[] CombineCmd_QurIP(uint cmdSN, CMD_ROUTE route, ulong macaddr)
		{
			byte[] cmd = new byte[21];

			CombineCmd_Pre(ref cmd, 21, cmdSN, 0, route, 0, 0, CMD_ID_NODE.CMD_ID_NODE_MACIPREQ);
			cmd[12] = (byte)(macaddr >> 56);
			cmd[13] = (byte)(macaddr >> 48);
			cmd[14] = (byte)(macaddr >> 40);
			cmd[15] = (byte)(macaddr >> 32);
			cmd[16] = (byte)(macaddr >> 24);
			cmd[17] = (byte)(macaddr >> 16);
			cmd[18] = (byte)(macaddr >> 8);
			cmd[19] = (byte)(macaddr);

			cmd[20] = CalculateCheckSum(cmd, 20);

			return cmd;
		}

		// combine commnand to get network address 
		public  byte[] CombineCmd_QurMAC (uint cmdSN, CMD_ROUTE route)
		{
			byte[] cmd = new byte[13];

			CombineCmd_Pre (ref cmd, 13, cmdSN, networkID, route, (byte)groupID,
				internalID, CMD_ID_NODE.CMD_ID_NODE_MACREQ);

			cmd[12] = CalculateCheckSum (cmd, 12);

			return cmd;
		}

		// combine commnand to set network address
		public  byte[] CombineCmd_SetMAC (uint cmdSN, CMD_ROUTE route, ulong macaddr)
		{
			byte[] cmd = new byte[21];

			CombineCmd_Pre (ref cmd, 21, cmdSN, networkID, route, (byte)groupID,
				internalID, CMD_ID_NODE.CMD_ID_NODE_MACSET);
			cmd[12] = (byte)(macaddr >> 56);
			cmd[13] = (byte)(macaddr >> 48);
			cmd[14] = (byte)(macaddr >> 40);
			cmd[15] = (byte)(macaddr >> 32);
			cmd[16] = (byte)(macaddr >> 24);
			cmd[17] = (byte)(macaddr >> 16);
			cmd[18] = (byte)(macaddr >> 8);
			cmd[19] = (byte)(macaddr);

			cmd[20] = CalculateCheckSum (cmd, 20);

			return cmd;
		}

		// combine commnand to get wireless communication channel
		public  byte[] CombineCmd_QurRFChannel (uint cmdSN, CMD_ROUTE route)
		{
			byte[] cmd = new byte[13];

			CombineCmd_Pre (ref cmd, 13, cmdSN, networkID, route, (byte)groupID,
				internalID, CMD_ID_NODE.CMD_ID_NODE_CHREQ);

			cmd[12] = CalculateCheckSum (cmd, 12);

			return cmd;
		}

		// combine commnand to set wireless communication channel
		public  byte[] CombineCmd_SetRFChannel (uint cmdSN, CMD_ROUTE route, byte chid)
		{
			byte[] cmd = new byte[14];

			CombineCmd_Pre (ref cmd, 14, cmdSN, networkID, route, (byte)groupID,
				internalID, CMD_ID_NODE.CMD_ID_NODE_CHSET);

			cmd[12] = chid;
			cmd[13] = CalculateCheckSum (cmd, 13);

			return cmd;
		}

		// combine commnand to inquire wireless communication spread method
		public  byte[] CombineCmd_QurCSMA (uint cmdSN, CMD_ROUTE route)
		{
			byte[] cmd = new byte[13];

			CombineCmd_Pre (ref cmd, 13, cmdSN, networkID, route, (byte)groupID,
				internalID, CMD_ID_NODE.CMD_ID_NODE_CSMAREQ);

			cmd[12] = CalculateCheckSum (cmd, 12);

			return cmd;
		}

		// combine commnand to  set wireless communication spread method
		public  byte[] CombineCmd_SetCSMA (uint cmdSN, CMD_ROUTE route, byte CSMA)
		{
			byte[] cmd = new byte[14];

			CombineCmd_Pre (ref cmd, 14, cmdSN, networkID, route, (byte)groupID,
				internalID, CMD_ID_NODE.CMD_ID_NODE_CSMASET);
			cmd[12] = CSMA;
			cmd[13] = CalculateCheckSum (cmd, 13);

			return cmd;
		}
        // combine commnand to inquire wireless communication encryption method
		public  byte[] CombineCmd_MACFlagReq (uint cmdSN, CMD_ROUTE route)
		{
			byte[] cmd = new byte[21];

			// The encryption commands use the stored network address rather than header ids, so
			// SetMac or a MACIPACK reply must set mac first.
			CombineCmd_Pre (ref cmd, 21, cmdSN, 0, route, 0, 0,
				CMD_ID_NODE.CMD_ID_NODE_MACFLAGREQ);

			cmd[12] = (byte)(mac >> 56);
			cmd[13] = (byte)(mac >> 48);
			cmd[14] = (byte)(mac >> 40);
			cmd[15] = (byte)(mac >> 32);
			cmd[16] = (byte)(mac >> 24);
			cmd[17] = (byte)(mac >> 16);
			cmd[18] = (byte)(mac >> 8);
			cmd[19] = (byte)(mac);

			cmd[20] = CalculateCheckSum (cmd, 20);

			return cmd;
		}

        // combine commnand to set wireless communication encryption method
		public  byte[] CombineCmd_MACFlagSet (uint cmdSN, CMD_ROUTE route, byte MACFlag)
		{
			byte[] cmd = new byte[22];

			CombineCmd_Pre (ref cmd, 22, cmdSN, 0, route, 0, 0,
				CMD_ID_NODE.CMD_ID_NODE_MACFLAGSET);

			cmd[12] = (byte)(mac >> 56);
			cmd[13] = (byte)(mac >> 48);
			cmd[14] = (byte)(mac >> 40);
			cmd[15] = (byte)(mac >> 32);
			cmd[16] = (byte)(mac >> 24);
			cmd[17] = (byte)(mac >> 16);
			cmd[18] = (byte)(mac >> 8);
			cmd[19] = (byte)(mac);
			cmd[20] = MACFlag;

			cmd[21] = CalculateCheckSum (cmd, 21);

			return cmd;
		}

        // combine commnand to inquire wireless communication route method
		public  byte[] CombineCmd_QurRoute (uint cmdSN, CMD_ROUTE route)
		{
			byte[] cmd = new byte[13];

			CombineCmd_Pre (ref cmd, 13, cmdSN, networkID, route, (byte)groupID,
				internalID, CMD_ID_NODE.CMD_ID_NODE_ROUTREQ);

			cmd[12] = CalculateCheckSum (cmd, 12);

			return cmd;
		}

        // combine commnand to set wireless communication route method
		public  byte[] CombineCmd_SetRoute (uint cmdSN, CMD_ROUTE route, byte Route)
		{
			byte[] cmd = new byte[14];

			CombineCmd_Pre (ref cmd, 14, cmdSN, networkID, route, (byte)groupID,
				internalID, CMD_ID_NODE.CMD_ID_NODE_ROUTSET);

			cmd[12] = Route;
			cmd[13] = CalculateCheckSum (cmd, 13);

			return cmd;
		}
		// Process received data.
		public int HandleData(byte[] datagram, int len)
		{
			int ret = (int)NETRESULT.IOERR;
			// The last byte is the sum of all bytes before it, so a frame that passes has len at
			// least 1. With len 0 the index len-1 is -1 and throws. Frames shorter than 12 bytes
			// throw at datagram[11].
			if (CalculateCheckSum (datagram, len-1) != datagram[len-1])
				ret = (int)NETRESULT.CRC_FAILED;
			else{
				// Byte 11 holds the command id, which matches where CombineCmd_Pre writes it in
				// outgoing frames.
				switch ((CMD_ID_NODE)datagram[11]) {
				case CMD_ID_NODE.CMD_ID_NODE_DATA:
					if (AckHandle != null) {
						// Data frames go only to the handler set by SetDelegate. With no handler,
						// the result stays IOERR.
						ret = AckHandle (datagram, len);
					}
					break;
				case CMD_ID_NODE.CMD_ID_NODE_ACK:
					if (len == 14) {
						// A plain ACK returns the node's status byte itself as the result, so that
						// value is mixed in with the NETRESULT codes the caller checks.
						ret = datagram[12];
					} 
					break;
				case CMD_ID_NODE.CMD_ID_NODE_ADDRACK:
					if (len == 19) {
						// Each handled reply has a fixed total length. A reply with the right
						// command id but any other length leaves ret as IOERR and changes no
						// stored value.
						networkID = (datagram [12] << 8) + datagram [13];
						groupID = datagram [15];
						internalID = (datagram [16] << 8) + datagram [17];
						ret = (int)NETRESULT.SUCCESS;
					}
					break;
				case CMD_ID_NODE.CMD_ID_NODE_CHACK:
					if (len == 14) {
						chID = datagram [12];
						ret = (int)NETRESULT.SUCCESS;
					} 					
					break;
				case CMD_ID_NODE.CMD_ID_NODE_ROUTACK:
					if (len == 14) {
						broute = datagram [12];
						ret = (int)NETRESULT.SUCCESS;
					} 					
					break;
				case CMD_ID_NODE.CMD_ID_NODE_CSMAACK:	
					if (len == 14) {
						bcsma = datagram [12];
						ret = (int)NETRESULT.SUCCESS;
					}					
					break;
				case CMD_ID_NODE.CMD_ID_NODE_MACFLAGACK:
					if (len == 22) {
						// The encryption flag sits at byte 20, after the 8-byte network address in
						// bytes 12 to 19. That address is not stored from this reply.
						macflag = datagram [20];
						ret = (int)NETRESULT.SUCCESS;
					} 					
					break;
				case CMD_ID_NODE.CMD_ID_NODE_MACIPACK:
					if (len == 27) {
						// The 8 address bytes come most significant first. Each byte goes into a
						// ulong before shifting, because shifting an int by 32 or more would wrap
						// the shift count.
						ulong tmpmac = datagram [12];
						mac = tmpmac << 56;
						tmpmac = datagram [13];
						mac += (tmpmac << 48);
						tmpmac = datagram [14];
						mac += (tmpmac << 40);
						tmpmac = datagram [15];
						mac += (tmpmac << 32);
						tmpmac = datagram [16];
						mac += (tmpmac << 24);
						tmpmac = datagram [17];
						mac += (tmpmac << 16);
						tmpmac = datagram [18];
						mac += (tmpmac << 8);
						mac += datagram [19];
						networkID = (datagram [20] << 8) + datagram [21];
						groupID = datagram [23];
						internalID = (datagram [24] << 8) + datagram [25];
						ret = (int)NETRESULT.SUCCESS;
					}
					break;
				default:
						ret = (int)NETRESULT.UNDEFINED_CMD;
						break;
					}
				}
				return ret;
			}
			/// <summary>
			/// The checksum is the sum of the first len bytes, kept to 8 bits. Byte addition wraps,
			/// so 0xF0 + 0x20 gives 0x10. An empty range gives 0.
			/// </summary>
			public byte CalculateCheckSum (byte[] datagram, int len)
			{
				byte check = 0;
				for (int i = 0; i < len; i++) {
					check += datagram [i];
				}

				return check;
			}

	/// <summary>
	/// Writes the 12-byte header shared by every command. Byte 0 is the total frame length
	/// including the checksum, bytes 1 to 4 are cmdSN big-endian, bytes 5 and 6 are the network id,
	/// byte 7 is the route, byte 8 is the group, bytes 9 and 10 are the node id, and byte 11 is the
	/// command id. Ids keep only their low 16 bits.
	/// </summary>
	public void CombineCmd_Pre (ref byte[] cmd, byte cmdlen, uint cmdSN, int netid, 
			CMD_ROUTE route, byte group, int nodeid, CMD_ID_NODE cmdid)
		{
			// Callers pass the same value as the array size, so the length byte and the checksum
			// position agree. For example, a 13-byte frame has 13 here and its checksum at byte
			// 12.
			cmd[0] = cmdlen;
			cmd[1] = (byte)(cmdSN >> 24);
			cmd[2] = (byte)(cmdSN >> 16);
			cmd[3] = (byte)(cmdSN >> 8);
			cmd[4] = (byte)(cmdSN);
			cmd[5] = (byte)(netid >> 8);
			cmd[6] = (byte)(netid);
			cmd[7] = (byte)route;
			cmd[8] = group;
			cmd[9] = (byte)(nodeid >> 8);
			cmd[10] = (byte)(nodeid);
			cmd[11] = (byte)(cmdid);				
		}
	}
	}
