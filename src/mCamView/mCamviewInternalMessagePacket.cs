using System;
using System.Collections.Generic;

namespace mCamView
{
	/// <summary>
	/// One message between this viewer and the helper (Gsscm). SendPacket serialises it as
	/// A0 0A | length | Version | MessageType | VariableList | EndOfData.
	/// </summary>
	public class mCamviewInternalMessagePacket
	{
		/// <summary>
		/// The helper's port, where SynAckP2pc and every later SendPacket go.
		/// </summary>
		public static int Metadata_Port_Static = mCamView.P2PC_LISTEN_PORT;

		public byte Version = 1;
		public byte MessageType;
		public ushort LengthTotal;
		public byte EndOfData = (byte)mCamView.Variable.VAR_END;
		public List<mCamviewInternalMessageVariableInsidePacket> VariableList = new List<mCamviewInternalMessageVariableInsidePacket>();
	}

	/// <summary>
	/// One TLV variable of a message: type byte, length byte, value bytes.
	/// </summary>
	public class mCamviewInternalMessageVariableInsidePacket
	{
		public byte Type;
		public byte Length;
		public List<byte> Value = new List<byte>();
	}
}
