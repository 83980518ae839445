using System;
using Backend;
using Node;

// compose a radio channel set command for node 0x0042 of network 0x1234
CNodeBase node = new CNodeBase (0x1234, 0x0042);
byte[] cmd = node.CombineCmd_SetRFChannel (1, (CMD_ROUTE)0, 11);
Console.WriteLine ("command: " + Convert.ToHexString (cmd));

// play the node: it answers with the same header, CHACK as the command id, the channel and the checksum
byte[] reply = (byte[])cmd.Clone ();
reply[11] = (byte)CMD_ID_NODE.CMD_ID_NODE_CHACK;
reply[13] = node.CalculateCheckSum (reply, 13);
Console.WriteLine ("result: " + node.HandleData (reply, reply.Length) + ", channel now: " + node.GetchID ());
