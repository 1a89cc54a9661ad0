using System;
using System.Drawing;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;	// Process class
using System.Runtime.InteropServices;
using VAkos;
using Timer = System.Windows.Forms.Timer;



namespace mCamView
{
	public class mCamView : System.Windows.Forms.Form
	{

		#region  Constant Values
		/// <summary>
		/// Port handed to the native helper's Run at startup; LOCAL_PORT and GSSCM_PORT are aliases
		/// of it.
		/// </summary>
		public const int P2PC_LISTEN_PORT = 6037;
		private const int LOCAL_PORT = P2PC_LISTEN_PORT;
		private const int GSSCM_PORT = P2PC_LISTEN_PORT;
		private const int SETTINGS_WINDOW_NO = 2;

		/// <summary>
		/// One above the helper port, so 6038: the receive socket binds it on loopback, and
		/// SynAckP2pc reports PortCamViewListening, which starts at this value, to the helper.
		/// </summary>
		public const ushort LISTEN_PORT_FOR_P2PC = P2PC_LISTEN_PORT + 1;
		public ushort PortCamViewListening = LISTEN_PORT_FOR_P2PC;		// P2Pc port

		/// <summary>
		/// Debounce shared by ItemActivate and stop_mjpeg: within 2.5 seconds of the last launch,
		/// another activation is ignored and a checked STOP request is not sent.
		/// </summary>
		private const double WAIT_SECONDS_INTERVAL_SINCE_LAST_LAUNCH_PLAYER = 2.5;
		#endregion

		#region  Enums
		public enum ErrorCodeOfCamView{
			P2Pc_Not_Found = 557056,
			Local_Port_Listening_Failed = 626688,
		}

		/// <summary>
		/// Written only by the two-argument SendPacket, which also picks the reply deadline from
		/// the state passed in.
		/// </summary>
		public enum GSS_STATE
		{
			STATE_IDLE = 0,
			STATE_CONNECTING = 1,
			STATE_PLAYING = 2,
			STATE_PAUSING = 3,
			STATE_PAUSED = 4,
			STATE_RESUMING = 5,
			STATE_STOPPING = 6,
			STATE_GET_SETTINGS = 7,
			STATE_SET_SETTINGS = 8,
			STATE_AUTO_SEARCH = 9,
			STATE_CHANGE_PASSWORD = 10,
			STATE_UPDATE_CAMID_STATUS = 11,
			STATE_GET_IPCAM_TIME = 12,
			STATE_UPGRADE_IPCAM = 13,
			STATE_MD_RECORDING = 14,
			STATE_MOTOR_MOVING = 15,
			STATE_GET_IR_SETTINGS = 16,
			STATE_SET_IR_SETTINGS = 17,
		}

		/// <summary>
		/// Implicit values run 1, 2 and 3 for the three sizes.
		/// </summary>
		public enum Resolution: byte				// different from Resolution_X and Resolution_Y
		{
			Resolution_160x120 = 1,
			Resolution_320x240,
			Resolution_640x480,
		}

	    /// <summary>
	    /// One byte on the wire, at offset 5 of every datagram. Entries without an initializer
	    /// count up from the one before: the 3GPP group is 49 to 52, the mobile group 0xC0 to 0xC4
	    /// and the close group 240 to 244.
	    /// </summary>
	    public enum GSS_MSG_TYPE_E : byte
		{
			GSS_MSG_NONE = 0x00,

			// IPCAM->GSSm<-CMview
			GSS_MSG_SYN_REQ = 1,
			GSS_MSG_ACK_REP = 2,
			GSS_MSG_PLAY_REQ = 3,
			GSS_MSG_PLAY_REP = 4,
			GSS_MSG_PAUSE_REQ = 5,
			GSS_MSG_PAUSE_REP = 6,
			GSS_MSG_RESUME_REQ = 7,
			GSS_MSG_RESUME_REP = 8,
			GSS_MSG_STOP_REQ = 9,
			GSS_MSG_STOP_REP = 10,

			GSS_MSG_GET_SETTINGS_REQ = 11,
			GSS_MSG_GET_SETTINGS_REP = 12,
			GSS_MSG_SET_SETTINGS_REQ = 13,
			GSS_MSG_SET_SETTINGS_REP = 14,

			GSS_MSG_AUTO_SEARCH_REQ = 15,
			GSS_MSG_AUTO_SEARCH_REP = 16,

			GSS_MSG_CHANGE_PASSWD_REQ = 17,
			GSS_MSG_CHANGE_PASSWD_REP = 18,
			
			GSS_MSG_GET_CAMID_ONLINE_STATUS_REQ = 19,
			GSS_MSG_GET_CAMID_ONLINE_STATUS_REP = 20,

			GSS_MSG_GET_IPC_TIME_REQ = 21,
			GSS_MSG_GET_IPC_TIME_REP = 22,

			GSS_MSG_ADD_ONE_LOCAL_IPCAM_IND = 23,

			GSS_MSG_FRAME_RATE_REPORT = 24,

			GSS_MSG_UPGRADE_IPCAM_REQ = 25,
			GSS_MSG_UPGRADE_IPCAM_REP = 26,
			GSS_MSG_UPGRADE_STATUS_IND = 27,

			GSS_MSG_MD_RECORDING_SETTING_REQ = 28,
			GSS_MSG_MD_RECORDING_SETTING_REP = 29,
			GSS_MSG_MOTION_DETECTED_IND = 30,

			GSS_MSG_REMOTE_MOTOR_CONTROL_IND  = 31,

			GSS_MSG_MOTOR_MOVING_CONTROL_REQ = 32,
			GSS_MSG_MOTOR_PATROL_CONTROL_REQ = 33,
			GSS_MSG_MOTOR_PATROL_CONTROL_REP = 34,
			GSS_MSG_MOTOR_GET_PATROL_SETTINGS_REQ = 35,
			GSS_MSG_MOTOR_GET_PATROL_SETTINGS_REP = 36,

			GSS_MSG_AUTO_SEARCH_PLUS_REFRESH_NIC = 37,
			GSS_MSG_GET_CAMID_ONLINE_STATUS_PLUS_REFRESH_NIC = 38,
			
			GSS_MSG_GET_IR_SETTINGS_REQ = 39,
			GSS_MSG_GET_IR_SETTINGS_REP = 40,
			GSS_MSG_SET_IR_SETTINGS_REQ = 41,
			GSS_MSG_SET_IR_SETTINGS_REP = 42,

			GSS_MSG_GET_3GPP_SETTINGS_REQ = 49,
			GSS_MSG_GET_3GPP_SETTINGS_REP,
			GSS_MSG_SET_3GPP_SETTINGS_REQ,
			GSS_MSG_SET_3GPP_SETTINGS_REP,

			// Mobile
			GSS_MSG_AUTHENTICATE_REQ_OP = 0xC0,
			GSS_MSG_AUTHENTICATE_REP_OP,
			GSS_MSG_GET_IP_ADDR_INFO,
			GSS_MSG_LOCAL_IP_IND,
			GSS_MSG_WAN_IP_IND,

			GSS_MSG_CLOSE_REQ = 240,
			GSS_MSG_CLOSE_REP,
			GSS_MSG_CLOSE_CHANNEL_IND,
			GSS_MSG_CLOSE_CHANNEL_CONF,
			GSS_MSG_END
		}
        /// <summary>
        /// Type byte of each TLV entry. The mobile group counts up from 0xC0, so VAR_MOBILE_LAN_IP
        /// is 0xC4, VAR_MOBILE_WAN_IP is 0xC5 and VAR_NAT_TYPE is 0xC6. In every parser, VAR_END
        /// (0xFE) ends the walk over the variables.
        /// </summary>
        public enum Variable: byte
		{
			// Basic Variables
			VAR_WINDOW_NO = 0x01,
			VAR_IPC_ID = 0x02,
			VAR_IPC_PASSWD = 0x03,
			VAR_RESOLUTION_X = 0x04,
			VAR_RESOLUTION_Y = 0x05,
			VAR_BIT_RATE = 0x06,
			VAR_QUALITY = 0x07,
			VAR_PORT_NO = 0x08,
			VAR_RESPONSE_CODE = 0x09,
			VAR_FAILED_REASON = 0x0A,
			VAR_IPC_IP = 0x0B,
			VAR_IPCAM_FOUND = 0x0C,
			VAR_CMV_LISTEN_PORT = 0x0D,
			VAR_ADMIN_ACCOUNT = 0x0E,
			VAR_ADMIN_PASSWD = 0x0F,
			VAR_CAMID_ONLINE_STATUS = 0x10,
			VAR_IPC_CURRENT_TIME = 0x11,
			VAR_MIC_ENABLE = 0x12,
			VAR_AUTO_SELECT = 0x13,
			VAR_RECORDING_ON = 0x14,
			VAR_FRAME_COUNTS = 0x15,

			// Video Parameters
			VAR_INDOOR_MODE = 0x16,
			VAR_LIGHT_FREQ = 0x17,
			VAR_LED_MODE = 0x18,
			VAR_BRIGHTNESS = 0x19,
			
			// F/W Variables
			VAR_FTPSERVER = 0x1A,
			VAR_FTPUSER = 0x1B,
			VAR_FTPPASSWD = 0x1C,
			VAR_FTPFWNAME = 0x1D,
			VAR_UPGRADE_STATUS = 0x1E,
			VAR_UPGRADE_PERCENT =0x1F,
			
			// UPNP Variables
			VAR_HTTP_PROXY_ADDRESS = 0x20,
			VAR_HTTP_PROXY_PORT = 0x21,
			VAR_HTTP_PROXY_CREDENTIAL = 0x22,
			
			// DetectRecord Variable
			VAR_MD_RECORDING_ENABLE = 0x23,
			VAR_MD_SENSITIVITY = 0x24,	
			VAR_OSD = 0x25,		// OSD_CTL
			VAR_VIDEO_SYSTEM = 0x26,
			VAR_IPCAM_FW_VERSION = 0x27,
			VAR_IPCAM_MODEL_ID = 0x28,
			// Motion Variables
			VAR_MOVING_DIRECTION = 0x29,
			VAR_MOVING_SPEED = 0x2A,
			VAR_MOTOR_CONTROL_ON_CMV = 0x2B,
			// Patrol command from CMV
			VAR_PATROL_DWELLING_TIME = 44,
			VAR_PATROL_POS1_COORDINATE= 45,
			VAR_PATROL_POS2_COORDINATE= 46,
			VAR_PATROL_POS3_COORDINATE= 47,
			VAR_PATROL_POS4_COORDINATE= 48,
			VAR_PATROL_POS5_COORDINATE= 49,
			VAR_PATROL_COMMAND= 50,
			VAR_PATROL_POINTS = 51,

			VAR_PREFERENCE_SUPPORTED = 52,
			VAR_PREFERENCE = 53,

			// IR settings
			VAR_IR_MODE = 54,
			VAR_IR_SCHEDULE_START_HOUR = 55,
			VAR_IR_SCHEDULE_START_MIN = 56,
			VAR_IR_SCHEDULE_STOP_HOUR = 57,
			VAR_IR_SCHEDULE_STOP_MIN = 58,
			VAR_IR_MANUAL_IR_ON = 59,
			VAR_IR_CURRENT_STATE = 60,

			VAR_IMAGE_REVERSE_SUPPORTED = 61,			//1 : support 
			VAR_IMAGE_REVERSE_VALUE = 62,				//0 :normal (default) ,1: rotate 180 degree
			VAR_LOW_LIGHT_SUPPORTED = 63,				//1 : support 
			VAR_LOW_LIGHT_SENSITIVITY = 64,			//0 : high sensitivity, 1: regular (default) ,2 :low sensitivity
			VAR_BLACK_AND_WHITE= 65,				//0(default) : disable 1: enable

			/// <summary>
			/// 0x45 is 69, placed after the decimal entries that end at 65.
			/// </summary>
			VAR_TGPP_DISABLE = 0x45,
			// Mobile
			VAR_MOBILE_AUTH_CODE = 0xC0,
			VAR_MOBILE_DEVICE_ID,
			VAR_MOBILE_MAKER,
			VAR_MOBILE_MODEL,
			VAR_MOBILE_LAN_IP,
			VAR_MOBILE_WAN_IP,
			VAR_NAT_TYPE,

			VAR_MORE_PACKETS = 0xD0,	// Bit1~0, 00: more packets, 01: the last packet

			VAR_END = 0xFE,
		}

        /// <summary>
        /// Each numeric value equals the byte width it names (1, 2 and 4); CreateVariable switches
        /// on it to decide how many bytes to write.
        /// </summary>
        public enum TypeVTL:byte	// Type  Of Variables
		{
			unsigned_char = 0x1,
			unsigned_short,
			unsigned_int = 0x04,
			string_ = 0x08,
		}

		public enum IPCAM_RUNNING_MODE : byte
		{
			NORMAL_MODE = 0x00,
			BACKUP_MODE,
			FAKE_IP_MODE,
		}

		public enum CAM_IR_MODE_E : byte
		{
			IR_AUTO_MODE = 0,
			IR_SCHEDULE_MODE = 1,
			IR_MANUAL_MODE = 2,
		}

		public enum CAM_MODEL_ID_E: byte
		{
			IC202w_MODEL_ID = 0x01, 
			IC202_MODEL_ID, 
			IC212w_MODEL_ID,
			IC212_MODEL_ID, 
			IC502w_MODEL_ID, 
			IC502_MODEL_ID,
			VS316_MODEL_ID, 
			BACKUP_MODEL_ID,
			RELAYSERVER_MODEL_ID = 0x09, 
			VS316_ALL_MODEL_ID = 0x0A,
			MODEL_ID_END
		}	
		
		public enum UpdateTreeviewRequestTYPE:byte
		{
			ADD_CAMID = 1,
			REMOVE_CAMID,
			UPDATE_ONLINE_STATUS,
			UPDATE_IPADDRESS,
		}

		public enum UPGRADE_STATUS_E :byte 
		{
			UPGRADE_IDLE = 0,
			UPGRADE_DOWNLOADING = 1,
			UPGRADE_ERASING_MEMORY = 2,
			UPGRADE_WRITING_FLASH = 3, 
			UPGRADE_FINISHED= 4,
			UPGRADE_FAILED = 5, 
			UPGRADE_FILE_ERROR = 6,
			UPGRADE_MODEL_ERROR = 7, 
			UPGRADE_FLASH_ERROR = 8,
			UPGRADE_DOWNLOAD_ERROR = 9, 
			UPGRADE_MEMORY_ERROR =10,
			// For App layer
			UPGRADE_UNREACHABLE = unchecked((byte)-32),
			UPGRADE_TIME_OUT = unchecked((byte)-31),
		}

		public enum SCHE_RECORDING_CONFLICTS : byte
		{
			GIVEUP = 0x00,
			RECORD_AS_SCHEDULED 
		}	
		public enum SCHE_RECORDING_DAY_MODE : byte
		{
			EVERYDAY = 0x00,
			WEEKDAY 
		}
		public enum SCHE_RECORDING_MODE : byte
		{
			Disabled = 0x00,
			Play_Only = 0x01,
			CONTINUOUS_RECORDING = 0x02,	// recordingAsScheduled
			PERIODIC_RECORDING = 0x03,
		}	
		public enum SCHE_RECORDING_TIME_PERIOD : byte
		{
			FOREVER = 0x00,
			DURING 
		}

		public enum CAM_PLACE_E : byte 
		{
			OUTDOOR = 0,
			INDOOR,
			INDOOR_AND_OUTDOOR,
		}

		public enum LOW_LIGHT_LEVEL_E : byte 
		{
			HIGH = 0,
			NORMAL,
			VERY_HIGH,
		}
		
		public enum CAM_VIDEO_SYSTEM_E : byte
		{
			DIGITAL = 0,
			NTSC,
			PAL,
			VIDEO_SYSTEM_END,
		}	
		public enum MAC_RESULT_CODE : byte
		{
			SUCCESS = 0x01,	
			FAILED = 0xA0,				// Unknown operation
			AUTH_CODE_NONEXIST = 0xA1,	// Password Error
			DEVICE_ID_MISMATCH = 0xA2,	// Reject : Can't handle this request(MAC_ID not match)
			MAC_RESULT_CODE_END = 0xFE,
		}
		public enum PATROL_CMD_E: byte
		{
			PCMD_SET_ONE_COORDINATE = 1,
			PCMD_START_PATROL = 2,
			PCMD_STOP_PATROL = 3,
			PCMD_SET_PATROL_POINTS = 4,
			PCMD_PAN_SCAN = 5,
			PCMD_TILT_SCAN = 6,
			PCMD_GOTO_COORDINATE = 7,
			PCMD_GET_ALL_COORDINATE = 0xA0,
		}

		/// <summary>
		/// Signature the receive thread uses to run ParseReceivedPacket on the UI thread through
		/// Invoke.
		/// </summary>
		private delegate void ParseReceivedPacketDelegate(byte[] packet);
		/// <summary>
		/// Matches update3GPPSettingsForm, so that method can re-post itself and the settings
		/// parser can post to it.
		/// </summary>
		public delegate void update3GPPSettingsFormDelegate(Control control_item, string camID, byte disabled_3gpp, int bandwidth_indx, byte auto_select_enabled, int frame_rate, int resolutionX, int resolutionY, byte mic_enabled);
		#endregion

		#region  Structures

		/// <summary>
		/// Mirrors the 16-byte IPv4 socket address for the native calls below: a 2-byte family, a
		/// 2-byte port in network order, 4 address bytes and 8 bytes of padding.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct in_addr
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=4)] public byte[] sin_addr;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct sockaddr_in
		{
			public short sin_family;
			public ushort sin_port;
			public in_addr sin_addr;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=8)] public byte[] sin_zero;
		}   
		#endregion

		#region  Global Variables
		/// <summary>
		/// Created in the constructor. It is held around each change of state_is_in_process that is
		/// paired with adding or removing the ItemActivate handler.
		/// </summary>
		private static Mutex stateMutex = null;

		/// <summary>
		/// Threads started by this form; ExitMenuItem_Click aborts each one on shutdown.
		/// </summary>
		public List<System.Threading.Thread> localThreadList;

		/// <summary>
		/// The receive thread creates and binds this socket, and SendPacket also sends every
		/// request through it, so replies come back to the bound port.
		/// </summary>
		System.Net.Sockets.Socket listenSocket;
		/// <summary>
		/// state, check_timeout and connectingTimeout are written only by the two-argument
		/// SendPacket, when it arms a reply deadline.
		/// </summary>
		public GSS_STATE state;
		public bool check_timeout;
		DateTime connectingTimeout;

		public static IntPtr mCamView_handle = IntPtr.Zero;

		/// <summary>
		/// Destination of every request; SynAckP2pc sets it to loopback at the port that the
		/// message packet class exposes.
		/// </summary>
		public System.Net.EndPoint gssc_ep;

		readonly string myVersion = "1.2.4";
		/// <summary>
		/// Both addresses stay Unknown and ipMode stays -1 until ParseIpAddressIndication stores
		/// values sent by the helper.
		/// </summary>
		string wanIPAddress = "Unknown";
		string localIPAddress = "Unknown";
		int ipMode = -1;

		/// <summary>
		/// Size of the single receive buffer that is reused for every datagram.
		/// </summary>
		const int UDP_RECEIVE_BUFF_SIZE = 1554;

		private ImageList smallIconList;
		private ImageList largeIconList;
		private Xmlconfig xmlconfig;
		private ConfigSetting selectedCamEntry;
		private string camID;
		private string camPassword;
		/// <summary>
		/// Indexed by a reply's failed reason minus one: reason 1 maps to the first entry and
		/// reason 10 to the last.
		/// </summary>
		private string[,] errorMessages = new string[10, 1]
		{
			{ "Password Error" },
			{ "Reject" },
			{ "Failed" },
			{ "Failed to change settings" },
			{ "Failed to get settings" },
			{ "Failed to change password" },
			{ "Reject" },
			{ "Error" },
			{ "Internet unavailable" },
			{ "Not found" },
		};
		/// <summary>
		/// Enabled at the end of the constructor and never stopped; each tick checks
		/// state_is_in_process against process_time.
		/// </summary>
		private Timer process_timer;
		private DateTime process_time;
		private bool state_is_in_process;
		private HookKeys motorKeyboardController;
		private _3GPP_settings my3gppSettingsForm;
		/// <summary>
		/// Seconds before an unanswered play request is given up with a Failed! box; the settings
		/// variant below serves the get-settings request.
		/// </summary>
		private readonly int ENABLE_INPUT_IN_TIMER = 35;
		private readonly int ENABLE_INPUT_IN_TIMER_FOR_SETTINGS = 15;
		private Timer CameraIconTimer;
		/// <summary>
		/// disable_input_timer is the give-up deadline, and waiting_timer is the earliest moment a
		/// received reply may unlock the list; Process_state_is_in_process_Timer_Tick reads both.
		/// </summary>
		private DateTime disable_input_timer;
		private DateTime waiting_timer;
		/// <summary>
		/// Set by a play reply, a get-settings reply or a close indication, and cleared when a
		/// request starts; it tells the timer tick that an answer has arrived.
		/// </summary>
		private bool state_is_discontinuous;
		/// <summary>
		/// CamID of the last settings request. The settings parser does not read a CamID from the
		/// reply, so this value is what reaches the dialog.
		/// </summary>
		private string UpdatingCamID = "";

		private System.ComponentModel.IContainer components;
		private MainMenu mainMenu1;
		private MenuItem optionsMenuItem;
		private MenuItem addMenuItem;
		private MenuItem editMenuItem;
		private MenuItem deleteMenuItem;
		private MenuItem exitMenuItem;
		private ListView mlistView;
		private ContextMenu itemContextMenu;
		private MenuItem editContextMenuItem;
		private MenuItem playContextMenuItem;
		private MenuItem separatorMenuItem4;
		private MenuItem deleteContextMenuItem;
		private ContextMenu emptyContextMenu;
		private MenuItem addContextMenuItem;
		private MenuItem separatorMenuItem3;
		private MenuItem viewIconsMenuItem;
		private MenuItem viewListMenuItem;
		private StatusBar statusBar1;
		private MenuItem videoSettingsMenuItem;
		private MenuItem separatorMenuItem5;
		private MenuItem aboutMenuItem;
		private MenuItem separatorMenuItem1;
		private MenuItem othersMenuItem;
		private MenuItem ipAddressMenuItem;
		private MenuItem separatorMenuItem2;
		private MenuItem deleteAllMenuItem;

		#endregion

		#region  Managed dll
		[DllImport("wsock32.dll")]
		private static extern int getsockname(IntPtr s, ref sockaddr_in name,
			ref int namelen);

		[DllImport("wsock32.dll")]
		private static extern int getpeername(IntPtr s, ref sockaddr_in name,
			ref int namelen);

		[DllImport("ws2_32.dll")]
		private static extern IntPtr inet_ntoa(in_addr a);

		[DllImport("ws2_32.dll")]
		private static extern ushort ntohs(ushort netshort);

		/// <summary>
		/// Entry point of the native helper; the constructor calls it once with port 6037, before
		/// the receive thread starts.
		/// </summary>
		[DllImport("Gsscm.dll")]
		private static extern int Run(ushort port);

		/// <summary>
		/// The imports from here on use the device's coredll: file attributes, the device ID, and
		/// the foreground window and its title.
		/// </summary>
		[DllImport("coredll.dll")]
		extern static bool SetFileAttributes(string lpFileName, uint dwFileAttributes);

		[DllImport("coredll.dll")]
		static extern int GetDeviceUniqueID(
			[In, Out] byte[] appdata, int cbApplictionData, int dwDeviceIDVersion,
			[In, Out] byte[] deviceIDOuput, out uint pcbDeviceIDOutput);

		[DllImport("coredll.dll")]
		private static extern IntPtr GetForegroundWindow();

		[DllImport("coredll.dll")]
		private static extern int GetWindowText(IntPtr hWnd, System.Text.StringBuilder text, int count);
		#endregion
		/// <summary>
		/// Receive loop on a background thread. It binds UDP to loopback port 6038 (helper port +
		/// 1) and parses every datagram in place. The single 1554-byte buffer is reused, so parsers
		/// must trust the header length, not the buffer size. A socket error while receiving is
		/// logged and the loop goes on; one from the bind ends it.
		/// </summary>
		public void StartReceiveFrom()
		{
			try
			{
				listenSocket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork,
					System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);

				// Loopback only, so this socket receives datagrams from this device alone.
				System.Net.IPEndPoint myIPEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, LISTEN_PORT_FOR_P2PC);
				listenSocket.Bind(myIPEndPoint);	// Be bound
				
				Byte[] udpReceiveBuffer = new Byte[UDP_RECEIVE_BUFF_SIZE];

				// Placeholder endpoint; each ReceiveFrom overwrites it with the sender's address.
				System.Net.EndPoint senderep = new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, LISTEN_PORT_FOR_P2PC);			//for Client

				// The loop exits only when an exception reaches the outer handlers, such as the
				// abort issued at shutdown, which is logged there.
				while(true)
				{
					try
					{
						listenSocket.ReceiveFrom(udpReceiveBuffer, ref senderep);
					}
					catch (System.Net.Sockets.SocketException socketerr)
					{
						// Such as a reset reported after a send to an unlistened port: log it and
						// keep receiving.
						Log2File(string.Format("socket err = {0}", socketerr.ToString()));
						continue;
					}
					// Invoke blocks until ParseReceivedPacket returns on the UI thread, so the
					// next datagram cannot overwrite the shared buffer while it is being parsed.
					Invoke(new ParseReceivedPacketDelegate(ParseReceivedPacket), new Object[] { udpReceiveBuffer });
				}
			}
			catch (System.Net.Sockets.SocketException socketerr) 
			{
				Log2File(string.Format("socket err = {0}", socketerr.ToString()));
			}
			catch (System.Exception err)
			{
				Log2File(string.Format("Exception err = {0}", err.ToString()));
			}
		}


		
		public bool SendDataAndWaitForResponseThruUdp(string serverName, string whatEver,
			byte [] DataToBeSent, int DataToBeSentLength,
			int PortRemote, int TimeOutArgument,
			byte window_no, GSS_MSG_TYPE_E txOP, string camID)
		{
			return false;
		}

		private void ParseReceivedDataFromHelper(byte [] DataReceived)
		{
			// Pins the array so its address stays fixed while the bytes are marshalled into the
			// packet struct; the pin is released right after the copy.
			GCHandle var=GCHandle.Alloc(DataReceived, GCHandleType.Pinned);
			mCamviewInternalMessagePacket TmPacket= (mCamviewInternalMessagePacket) Marshal.PtrToStructure(var.AddrOfPinnedObject(),typeof(mCamviewInternalMessagePacket));
			var.Free();
		}

		public void localCallbackFunction(Object CamviewInternalMessagePacketInstance)
		{
		}

		/// <summary>
		/// Runs StartReceiveFrom on a background thread, so the thread does not keep the process
		/// alive, and records it for the abort on exit. localThreadList must already exist when
		/// this runs.
		/// </summary>
		public void startMainThread()
		{
			try
			{
				Thread sendingThread = new Thread(new ThreadStart(StartReceiveFrom));
				sendingThread.IsBackground = true;
				sendingThread.Name = "mainThread";
				localThreadList.Add(sendingThread);
				sendingThread.Start();
			}
			catch(Exception err)
			{
				MessageBox.Show(err.ToString());
			}
		}

		public void forListeningDaemon(mCamviewInternalMessagePacket CamviewInternalMessagePacketIncoming)
		{
		}
		public void forListeningDaemon(mCamviewInternalMessagePacket CamviewInternalMessagePacketIncoming, bool IfUseThread)
		{
		}

		public void ExitThread()
		{
		}
		public void ListenDaemonToGetDisconnectionMsg()
		{
		}

        public void SynAckP2pc()
        {
            // Opens the link with the helper: gssc_ep is pointed at the helper's loopback port,
            // then a SYN request goes out with one VAR_PORT_NO variable holding the port this form
            // listens on.
            gssc_ep = new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, mCamviewInternalMessagePacket.Metadata_Port_Static);
            try
            {
                mCamviewInternalMessageVariableInsidePacket var = new mCamviewInternalMessageVariableInsidePacket();
                var.Type = (byte)Variable.VAR_PORT_NO; 
                var.Length = sizeof(ushort); 
                // BitConverter writes host byte order, unlike CreateVariable's big-endian shorts:
                // on a little-endian device, 6038 (0x1796) goes out as 96 17.
                byte[] p2pcPort = BitConverter.GetBytes(PortCamViewListening);
                foreach (byte tmpByteForPort in p2pcPort)
                {
                    var.Value.Add(tmpByteForPort);
                }
                mCamviewInternalMessagePacket TmPacket = new mCamviewInternalMessagePacket();
                TmPacket.Version = 1;
                TmPacket.MessageType = (byte)GSS_MSG_TYPE_E.GSS_MSG_SYN_REQ;
                TmPacket.LengthTotal = 8;
                TmPacket.VariableList.Add(var);
                SendPacket(TmPacket);
                var = null;
                TmPacket = null;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Arms the reply deadline before sending. connectingTimeout becomes now plus 50 seconds
        /// for STATE_CONNECTING, plus 20 for the four get and set settings states, and plus 10 for
        /// any other state. A GET_SETTINGS request therefore times out 20 seconds after it is sent.
        /// The packet then goes through the one-argument overload.
        /// </summary>
        public void SendPacket(Object CamviewInternalMessagePacketInstance, GSS_STATE gstate)
        {
            int nTimeoutSeconds = 10;
            state = gstate;
            check_timeout = true;

            if (state == GSS_STATE.STATE_CONNECTING)
            {	// timeout will be modified according to specific OP
                nTimeoutSeconds = 50; 
            }
            else if ((GSS_STATE.STATE_SET_IR_SETTINGS == gstate) || (GSS_STATE.STATE_GET_IR_SETTINGS == gstate)
                || (GSS_STATE.STATE_SET_SETTINGS == gstate) || (GSS_STATE.STATE_GET_SETTINGS == gstate))
            {		// Timeout for getting/setting parameters is  20s
                nTimeoutSeconds = 20; 
            }
            connectingTimeout = (DateTime.Now).AddSeconds(nTimeoutSeconds);

            SendPacket(CamviewInternalMessagePacketInstance);
        }

		/// <summary>
		/// Frames one datagram: key A0 0A, a 2-byte big-endian length, version 1, the OP, the TLV
		/// bytes of each variable in list order, then the packet's EndOfData byte. The length field
		/// is computed here and counts version, OP, TLVs and the end byte; the packet's LengthTotal
		/// is not read. Example: STOP with two one-byte variables has 6 TLV bytes, so the field is
		/// 2 + 6 + 1 = 9 and the datagram is 13 bytes.
		/// </summary>
		public void SendPacket(Object CamviewInternalMessagePacketInstance)
		{
			mCamviewInternalMessagePacket TmPacket=(mCamviewInternalMessagePacket)CamviewInternalMessagePacketInstance;

			byte[] data=null;
			string tmpCamID = "";	// ID of IPCam

			byte[] key = new byte[2];
			key[0] = 0xA0;
			key[1] = 0x0A;

			byte[] len = new byte[2];
			byte[] ver = new byte[1];
			ver[0] = 1;
			byte[] cmd = new byte[1];
			cmd[0] = TmPacket.MessageType;
			GSS_MSG_TYPE_E txOP = (GSS_MSG_TYPE_E)TmPacket.MessageType;

			// Each variable becomes its Type byte, its Length byte and then every byte of Value.
			// The Length byte is written as given and not compared with the Value count.
			List<byte> VariableByteList=new List<byte>();
			if(TmPacket.VariableList.Count != 0)
			{
				TmPacket.VariableList.ForEach(
					delegate(mCamviewInternalMessageVariableInsidePacket var){
						VariableByteList.Add(var.Type);
						VariableByteList.Add(var.Length);
						var.Value.ForEach(
							delegate(byte theByte){
								VariableByteList.Add(theByte);
								// For an upgrade request, the CamID variable's bytes are also
								// gathered into tmpCamID as characters; each zero byte is skipped
								// and the walk goes on.
								if((txOP == GSS_MSG_TYPE_E.GSS_MSG_UPGRADE_IPCAM_REQ)
									&&  (byte)Variable.VAR_IPC_ID == var.Type)
								{
									if(!theByte.Equals((byte)0))	// if null, stop copying	
									{
										tmpCamID += Convert.ToChar(theByte).ToString();
									}
								}
								return;
							}
							);
						return;
					}
					);
			}

			byte[] endChar = new byte[1];
			endChar[0] = TmPacket.EndOfData;

			// 6 header bytes, then the TLVs, then 1 end byte.
			int dataLen= 6 + VariableByteList.Count + 1;
			data = new Byte[dataLen];

			// Preparing data to be sent in byte array by serializing and copying structured variables into data 
			byte[] tmpData = VariableByteList.ToArray();
			
			// Calculating length of message to be sent in network order
			len = BitConverter.GetBytes((ushort)(2 + tmpData.Length + 1));
			// GetBytes gives host order, so reversing on a little-endian host puts the high byte
			// first, which matches the reader's packet[2] * 256 + packet[3].
			if(BitConverter.IsLittleEndian)
			{
				Array.Reverse(len);
			}

			int counter = 0;
			Array.Copy(key, 0, data, counter, key.Length);		// Key
			counter += key.Length;
			Array.Copy(len, 0, data, counter, len.Length);		// Length
			counter += len.Length;
			Array.Copy(ver, 0, data, counter, ver.Length);		// Version
			counter += ver.Length;
			Array.Copy(cmd, 0, data, counter, cmd.Length);		// OP
			counter += cmd.Length;

			if(TmPacket.VariableList.Count != 0)				
			{
				Array.Copy(tmpData, 0, data, counter, tmpData.Length);	// TLV
				counter += tmpData.Length;
			}

			Array.Copy(endChar, 0, data, counter, endChar.Length);		// EOM
			counter += endChar.Length;
			
			try
			{
				// Sent from the bound receive socket, so the helper's reply arrives on port 6038;
				// a short send is only written to the console.
				int nBytesSent = listenSocket.SendTo(data, counter, System.Net.Sockets.SocketFlags.None, gssc_ep);
				if (nBytesSent != counter)
				{
					System.Console .Write(String.Format("nBytesSent({0}) != len({1})", nBytesSent, counter));
				}	
			}
			catch(Exception err)
			{
				System.Windows.Forms.MessageBox.Show(err.ToString());
			}
		}

		/// <summary>
		/// Starts the native helper on port 6037. Any exception from the call, such as a
		/// DllNotFoundException, is shown in a message box and the constructor continues.
		/// </summary>
		public void loadGSScm()
		{
			try
			{
				Run(GSSCM_PORT);
			}
			catch(Exception err)
			{
				System.Windows.Forms.MessageBox.Show(err.ToString());
			}
		}

		/// <summary>
		/// Handle of the window recognized as the player. TopForegroundWindowIsPlayer fills it and
		/// PlayItem clears it, so each launch looks for the player again.
		/// </summary>
		private IntPtr ForegroundWindowHandle=System.IntPtr.Zero;
		private bool app_activated=false;
		/// <summary>
		/// state_is_failed stays true from a play request until its reply, so a close indication
		/// that arrives in between shows Failed.
		/// </summary>
		private bool state_is_failed=false;
		private bool stream_is_playing=false;
		/// <summary>
		/// CamID of the launch awaiting a reply; "0" means none, and ParsePlayReply resets it to
		/// "0" after each decision.
		/// </summary>
		private string launching_camID="0";
		/// <summary>
		/// Initialized at construction, so an activation in the first 2.5 seconds after startup is
		/// also ignored.
		/// </summary>
		private DateTime last_launch_time=DateTime.Now;

		public mCamView()
		{
			// Order matters here: the thread list is created before startMainThread adds to it,
			// and the receive thread is started before the short sleep and the SYN request that
			// uses its socket.
			InitializeComponent();

			mCamView_handle = this.Handle;

			my3gppSettingsForm=new _3GPP_settings(this);
			stateMutex = new Mutex();

			process_time=DateTime.Now;
			process_timer = new Timer();
			process_timer.Interval = 1000;
			process_timer.Tick += new EventHandler(process_timer_Tick);
			/* NOTE: It's application's responsibility to
				handle the threads it creates
			*/
			localThreadList=new List<Thread>();
			loadGSScm();
			startMainThread();

			smallIconList = new ImageList();
			smallIconList.ImageSize = new Size(16, 16);
			smallIconList.Images.Add(global::mCamView.Properties.Resources.mCamViewSmall);

			largeIconList = new ImageList();
			largeIconList.ImageSize = new Size(32, 32);
			largeIconList.Images.Add(global::mCamView.Properties.Resources.mCamViewLarge);

			mlistView.LargeImageList = largeIconList;
			mlistView.SmallImageList = smallIconList;
			try
			{
				// When a saved config exists, it is copied to the backup name and the copy is
				// loaded, so mCamView.xml is written only by the explicit Save calls. When none
				// exists, a stale backup is deleted and a new config is created under the backup
				// name.
				if( System.IO.File.Exists("mCamView.xml") == true )
				{
					System.IO.File.Copy("mCamView.xml", "mCamView.bkp.xml", true);
					xmlconfig = new Xmlconfig("mCamView.bkp.xml", false);
				}
				else
				{
					if(System.IO.File.Exists("mCamView.bkp.xml")==true)
					{
						System.IO.File.Delete("mCamView.bkp.xml");
					}
					try
					{
						xmlconfig = new Xmlconfig("mCamView.bkp.xml", true);
					}
					catch
					{
						Log2File("Failed to create mCamView.bkp.xml");
					}
				}

				// Both files are hidden after loading; a failure in the native calls is shown in a
				// message box.
				SetFileAttributes("mCamView.xml", (uint)System.IO.FileAttributes.Hidden);
				SetFileAttributes("mCamView.bkp.xml", (uint)System.IO.FileAttributes.Hidden);
			}
			catch (Exception err)
			{
				System.Windows.Forms.MessageBox.Show(err.ToString());
			}


			// SendPacket sends through listenSocket, which the receive thread creates; this pause
			// gives that thread time to create and bind the socket before the SYN request goes
			// out.
			System.Threading.Thread.Sleep(200);
			SynAckP2pc();

			FillOutListView();

			// A ViewStyle of large selects icons and any other value selects the list; the menu
			// item for the active style is disabled.
			if(xmlconfig != null)
			{
				string viewStyle = xmlconfig.Settings["mCamView"]["ViewStyle"].Value;
				if(viewStyle.Equals("large") == true)
				{
					mlistView.View = View.LargeIcon;
					viewIconsMenuItem.Enabled = false;
					viewListMenuItem.Enabled = true;
				}
				else // list
				{
					mlistView.View = View.List;
					viewIconsMenuItem.Enabled = true;
					viewListMenuItem.Enabled = false;
				}
			}

			// The keyboard hook is installed before the timer starts and before app_activated is
			// set.
			HookUpKbdEvent();

			process_timer.Enabled=true;

			app_activated=true;
		}

		/// <summary>
		/// Copies each character of the request string into one byte, keeping only its low 8 bits.
		/// It then asks the device for its unique ID in version 1 form, writing into a 20-byte
		/// buffer, and returns that buffer as the call left it.
		/// </summary>
		private byte[] GetDeviceID(string szApplicationData) 
		{ 
			// Create a char array of the request string and send length. 
			byte[] szInputData = new byte[szApplicationData.Length]; 
			int iNdx;

			for (iNdx=0; iNdx < szApplicationData.Length; iNdx++) 
				szInputData[iNdx] = (byte)szApplicationData[iNdx]; 

			int iAppDataLen = szInputData.Length; 

			// Create the device ID output buffer. 
			byte[] szDeviceIDOutput = new byte[20]; 
			uint outLen = 20; 

			// Call GetDeviceUniqueID. 
			GetDeviceUniqueID(szInputData, iAppDataLen, 1, szDeviceIDOutput, out outLen); 

			return szDeviceIDOutput;
		} 

		/// <summary>
		/// Installs the keyboard hook once; while the controller exists, a second call returns
		/// without doing anything.
		/// </summary>
		private void HookUpKbdEvent()
		{
			if(motorKeyboardController!=null)
			{
				return;
			}
			motorKeyboardController=new HookKeys();
			motorKeyboardController.HookEvent += new HookKeys.HookEventHandler(OnHookEvent); 
			motorKeyboardController.Start(); 
		}
		/// <summary>
		/// Stops the hook but keeps the instance, so a later HookUpKbdEvent call returns without
		/// hooking again.
		/// </summary>
		private void ReleaseKbdEvent()
		{
			if(motorKeyboardController!=null)
			{
				motorKeyboardController.Stop();
			}
		}

		/// <summary>
		/// While the player window is in front, arrow keys and the digit keys 2, 8, 4 and 6 each
		/// send a one-step motor move, and the method returns HOOK_KEY_TAKEN for them. Other keys
		/// return 0. When another window is in front, the fixed value 153 is returned before any
		/// key is read.
		/// </summary>
		private int OnHookEvent(HookEventArgs e, KeyBoardInfo keyInfoData)
		{
			if(this.TopForegroundWindowIsPlayer()==false)
			{
				return 153;
			}
			int MotorDirection=0;

			// direction for the motor to move
			int MotorDirectionUP=6;
			int MotorDirectionDN=7;
			int MotorDirectionLF=8;
			int MotorDirectionRT=9;

			// Up or 2 gives direction 6, Down or 8 gives 7, Left or 4 gives 8, and Right or 6
			// gives 9. The digits 3, 5 and 7 set no direction, so they return 0 like any unlisted
			// key.
			switch((Keys)keyInfoData.vkCode)
			{
				case Keys.Up:
				case Keys.D2:
					MotorDirection=MotorDirectionUP;
					break;
				case Keys.Down:
				case Keys.D8:
					MotorDirection=MotorDirectionDN;
					break;
				case Keys.Left:
				case Keys.D4:
					MotorDirection=MotorDirectionLF;
					break;
				case Keys.Right:
				case Keys.D6:
					MotorDirection=MotorDirectionRT;
					break;
				case Keys.D3:
				case Keys.D5:
				case Keys.D7:
					break;
			}
			if(MotorDirection>0)
			{
				motorMovingRequest(1,(byte)MotorDirection);	// pace=1
				return HookKeys.HOOK_KEY_TAKEN;
			}

			return 0;
		}

		/// <summary>
		/// Returns the foreground window's title, or null when the title is empty or cannot be
		/// read; the 256-character buffer holds at most 255 characters plus the terminator.
		/// </summary>
		public string GetActiveWindow()
		{
			const int nChars = 256;
			StringBuilder Buff = new StringBuilder(nChars);
			IntPtr handle = GetForegroundWindow();

			if (GetWindowText(handle, Buff, nChars) > 0)
			{
				return Buff.ToString();
			}
			Buff = null;
			return null;
		}
		/// <summary>
		/// The first foreground window whose title contains player in any letter case, or a second
		/// fixed title fragment, is cached. From then on only that exact handle counts, whatever
		/// its title; a window whose title cannot be read never counts.
		/// </summary>
		private bool TopForegroundWindowIsPlayer()
		{
			const int nChars = 256;
			StringBuilder Buff = new StringBuilder(nChars);
			IntPtr handle = GetForegroundWindow();

			if (GetWindowText(handle, Buff, nChars) > 0)
			{
				if(IntPtr.Zero == ForegroundWindowHandle)
				{
					string title=Buff.ToString();
					bool retry=true;
					int pos=title.IndexOf("player", StringComparison.CurrentCultureIgnoreCase);
					// The loop runs at most twice: once with the first search and once with the
					// fallback search, after which retry is false and the loop ends.
					while(true)
					{
						if(pos>=0) // found
						{
							ForegroundWindowHandle=handle;
							return true;
						}
						else
						{
							if(retry==false)
							{
								break;
							}
							retry=false;
							pos=title.IndexOf("ｦ・y");
						}
					}
				}
				else if(ForegroundWindowHandle==handle)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Runs once a second. It releases a launched play still held in the tick that reaches
		/// process_time.
		/// </summary>
		private void process_timer_Tick(object sender, System.EventArgs e)
		{
			TimeSpan sinceProcessTime = DateTime.Now.Subtract(process_time);
			if(state_is_in_process && sinceProcessTime >= TimeSpan.Zero && sinceProcessTime.TotalMilliseconds < process_timer.Interval)
			{
				// Adding the handler and clearing the flag happen together under stateMutex, the
				// same lock PlayItem takes when it removes the handler.
				stateMutex.WaitOne();
				mlistView.ItemActivate += new EventHandler(ItemActivate);
				state_is_in_process = false;
				stateMutex.ReleaseMutex();
			}
		}
		#region  Windows Form Designer generated code

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout: the list starts with the empty-area context menu, which
		/// mlistView_SelectedIndexChanged swaps for the item menu when a row is selected, and Edit
		/// and Delete start disabled.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.optionsMenuItem = new System.Windows.Forms.MenuItem();
			this.addMenuItem = new System.Windows.Forms.MenuItem();
			this.editMenuItem = new System.Windows.Forms.MenuItem();
			this.deleteMenuItem = new System.Windows.Forms.MenuItem();
			this.separatorMenuItem1 = new System.Windows.Forms.MenuItem();
			this.othersMenuItem = new System.Windows.Forms.MenuItem();
			this.ipAddressMenuItem = new System.Windows.Forms.MenuItem();
			this.separatorMenuItem2 = new System.Windows.Forms.MenuItem();
			this.aboutMenuItem = new System.Windows.Forms.MenuItem();
			this.exitMenuItem = new System.Windows.Forms.MenuItem();
			this.mlistView = new System.Windows.Forms.ListView();
			this.emptyContextMenu = new System.Windows.Forms.ContextMenu();
			this.addContextMenuItem = new System.Windows.Forms.MenuItem();
			this.separatorMenuItem3 = new System.Windows.Forms.MenuItem();
			this.viewIconsMenuItem = new System.Windows.Forms.MenuItem();
			this.viewListMenuItem = new System.Windows.Forms.MenuItem();
			this.itemContextMenu = new System.Windows.Forms.ContextMenu();
			this.playContextMenuItem = new System.Windows.Forms.MenuItem();
			this.separatorMenuItem4 = new System.Windows.Forms.MenuItem();
			this.editContextMenuItem = new System.Windows.Forms.MenuItem();
			this.videoSettingsMenuItem = new System.Windows.Forms.MenuItem();
			this.separatorMenuItem5 = new System.Windows.Forms.MenuItem();
			this.deleteContextMenuItem = new System.Windows.Forms.MenuItem();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.deleteAllMenuItem = new System.Windows.Forms.MenuItem();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.optionsMenuItem);
			this.mainMenu1.MenuItems.Add(this.exitMenuItem);
			// 
			// optionsMenuItem
			// 
			this.optionsMenuItem.MenuItems.Add(this.addMenuItem);
			this.optionsMenuItem.MenuItems.Add(this.editMenuItem);
			this.optionsMenuItem.MenuItems.Add(this.deleteMenuItem);
			this.optionsMenuItem.MenuItems.Add(this.separatorMenuItem1);
			this.optionsMenuItem.MenuItems.Add(this.othersMenuItem);
			this.optionsMenuItem.MenuItems.Add(this.separatorMenuItem2);
			this.optionsMenuItem.MenuItems.Add(this.aboutMenuItem);
			this.optionsMenuItem.Text = "Options";
			// 
			// addMenuItem
			// 
			this.addMenuItem.Text = "Add";
			this.addMenuItem.Click += new System.EventHandler(this.InsertItemMenuItem_Click);
			// 
			// editMenuItem
			// 
			this.editMenuItem.Enabled = false;
			this.editMenuItem.Text = "Edit";
			this.editMenuItem.Click += new System.EventHandler(this.editMenuItem_Click);
			// 
			// deleteMenuItem
			// 
			this.deleteMenuItem.Enabled = false;
			this.deleteMenuItem.Text = "Delete";
			this.deleteMenuItem.Click += new System.EventHandler(this.deleteMenuItem_Click);
			// 
			// separatorMenuItem1
			// 
			this.separatorMenuItem1.Text = "-";
			// 
			// othersMenuItem
			// 
			this.othersMenuItem.MenuItems.Add(this.ipAddressMenuItem);
			this.othersMenuItem.MenuItems.Add(this.deleteAllMenuItem);
			this.othersMenuItem.Text = "Others";
			// 
			// ipAddressMenuItem
			// 
			this.ipAddressMenuItem.Text = "IP address";
			this.ipAddressMenuItem.Click += new System.EventHandler(this.ipAddressMenuItem_Click);
			// 
			// separatorMenuItem2
			// 
			this.separatorMenuItem2.Text = "-";
			// 
			// aboutMenuItem
			// 
			this.aboutMenuItem.Text = "About";
			this.aboutMenuItem.Click += new System.EventHandler(this.aboutMenuItem_Click);
			// 
			// exitMenuItem
			// 
			this.exitMenuItem.Text = "Exit";
			this.exitMenuItem.Click += new System.EventHandler(this.ExitMenuItem_Click);
			// 
			// mlistView
			// 
			this.mlistView.ContextMenu = this.emptyContextMenu;
			this.mlistView.Location = new System.Drawing.Point(0, 0);
			this.mlistView.Name = "mlistView";
			this.mlistView.Size = new System.Drawing.Size(240, 268);
			this.mlistView.TabIndex = 1;
			this.mlistView.ItemActivate += new System.EventHandler(this.ItemActivate);
			this.mlistView.SelectedIndexChanged += new System.EventHandler(this.mlistView_SelectedIndexChanged);
			// 
			// emptyContextMenu
			// 
			this.emptyContextMenu.MenuItems.Add(this.addContextMenuItem);
			this.emptyContextMenu.MenuItems.Add(this.separatorMenuItem3);
			this.emptyContextMenu.MenuItems.Add(this.viewIconsMenuItem);
			this.emptyContextMenu.MenuItems.Add(this.viewListMenuItem);
			// 
			// addContextMenuItem
			// 
			this.addContextMenuItem.Text = "Add";
			this.addContextMenuItem.Click += new System.EventHandler(this.InsertItemMenuItem_Click);
			// 
			// separatorMenuItem3
			// 
			this.separatorMenuItem3.Text = "-";
			// 
			// viewIconsMenuItem
			// 
			this.viewIconsMenuItem.Text = "Icons";
			this.viewIconsMenuItem.Click += new System.EventHandler(this.viewStyleMenuItem_Click);
			// 
			// viewListMenuItem
			// 
			this.viewListMenuItem.Text = "List";
			this.viewListMenuItem.Click += new System.EventHandler(this.viewStyleMenuItem_Click);
			// 
			// itemContextMenu
			// 
			this.itemContextMenu.MenuItems.Add(this.playContextMenuItem);
			this.itemContextMenu.MenuItems.Add(this.separatorMenuItem4);
			this.itemContextMenu.MenuItems.Add(this.editContextMenuItem);
			this.itemContextMenu.MenuItems.Add(this.videoSettingsMenuItem);
			this.itemContextMenu.MenuItems.Add(this.separatorMenuItem5);
			this.itemContextMenu.MenuItems.Add(this.deleteContextMenuItem);
			// 
			// playContextMenuItem
			// 
			this.playContextMenuItem.Text = "Play";
			this.playContextMenuItem.Click += new System.EventHandler(this.playContextMenuItem_Click);
			// 
			// separatorMenuItem4
			// 
			this.separatorMenuItem4.Text = "-";
			// 
			// editContextMenuItem
			// 
			this.editContextMenuItem.Text = "ID / Password";
			this.editContextMenuItem.Click += new System.EventHandler(this.editMenuItem_Click);
			// 
			// videoSettingsMenuItem
			// 
			this.videoSettingsMenuItem.Text = "Video settings";
			this.videoSettingsMenuItem.Click += new System.EventHandler(this.videoSettingsMenuItem_Click);
			// 
			// separatorMenuItem5
			// 
			this.separatorMenuItem5.Text = "-";
			// 
			// deleteContextMenuItem
			// 
			this.deleteContextMenuItem.Text = "Delete";
			this.deleteContextMenuItem.Click += new System.EventHandler(this.deleteMenuItem_Click);
			// 
			// statusBar1
			// 
			this.statusBar1.Location = new System.Drawing.Point(0, 0);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Text = "statusBar1";
			// 
			// deleteAllMenuItem
			// 
			this.deleteAllMenuItem.Text = "Del all CamID";
			this.deleteAllMenuItem.Click += new System.EventHandler(this.deleteAllMenuItem_Click);
			// 
			// mCamView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.mlistView);
			this.Menu = this.mainMenu1;
			this.Name = "mCamView";
			this.Text = "mCamView";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.mCamViewClosing);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Rebuilds the list from the Item children of the mCamView section. Each row shows the
		/// entry's CamName and keeps the entry itself as Tag, where the play, edit, delete and
		/// settings handlers read CamID and Password. A null list returns early; any exception,
		/// including a config that failed to load, ends the fill quietly and keeps the rows added
		/// so far.
		/// </summary>
		private void FillOutListView() 
		{
			try
			{
				if(mlistView != null)
				{
					mlistView.Items.Clear();
				}
				else 
				{
					return;
				}
				ConfigSetting OneCamEntry = xmlconfig.Settings["mCamView"];
				for(int i=0; i < OneCamEntry.ChildCount(false); i++)
				{
					if(OneCamEntry.Children()[i].Name == "Item")
					{
						ConfigSetting child = OneCamEntry.Children()[i];
						ListViewItem listItem = new ListViewItem();

						listItem.Tag = child;
						listItem.Text = child["CamName"].Value;
						mlistView.Items.Add( listItem );
						mlistView.Items[mlistView.Items.Count-1].ImageIndex = 0;
					}
				}
			}
			catch
			{
			}
		}

		private void InsertItemMenuItem_Click(object sender, System.EventArgs e)
		{
			// The dialog receives the list and the config and is disposed once it closes; this
			// handler does not save the config itself.
			CamIDInfo camIDInfo = new CamIDInfo(mlistView, xmlconfig);
			camIDInfo.ShowDialog();
			camIDInfo.Dispose();
		}

		/// <summary>
		/// app_activated is set only at the end of the constructor, so closing before then does
		/// nothing; it is cleared here, so the Closing that Close raises does nothing either.
		/// Shutdown order: save the config, unhook the keyboard, ask the helper to close,
		/// abort this app's threads, then close the form.
		/// </summary>
		private void ExitMenuItem_Click(object sender, System.EventArgs e)
		{
			if(app_activated == false)
			{
				return;
			}
			app_activated = false;
			if(xmlconfig != null)
			{
				// Writes the in-memory config, which was loaded from the backup copy, to the main
				// file.
				xmlconfig.Save("mCamView.xml");
			}

			try
			{
				SetFileAttributes("mCamView.xml", (uint)System.IO.FileAttributes.Hidden);
				SetFileAttributes("mCamView.bkp.xml", (uint)System.IO.FileAttributes.Hidden);
			}
			catch (Exception err)
			{
				System.Windows.Forms.MessageBox.Show(err.ToString());
			}


			ReleaseKbdEvent();

			// Asks the helper to close with a CLOSE_REQ before the receive thread is aborted.
			Exit2CloseStream();
			foreach(System.Threading.Thread thrd in localThreadList)
			{
				thrd.Abort(); //exit 
			}
			Close();
		}

		/// <summary>
		/// Runs on double-tap or Enter on a row. Within 2.5 seconds of the previous launch the
		/// activation is ignored; otherwise the launch time is stamped before PlayItem runs, so a
		/// repeat inside that window does nothing.
		/// </summary>
		private void ItemActivate(object sender, System.EventArgs e)
		{
			TimeSpan totalTime = (DateTime.Now).Subtract(last_launch_time);
			if(totalTime.TotalSeconds < WAIT_SECONDS_INTERVAL_SINCE_LAST_LAUNCH_PLAYER)
			{
				return;
			}
			last_launch_time=DateTime.Now;
			PlayItem();
		}
		/// <summary>
		/// Acts only when exactly one row is selected. The dialog edits that row's config entry,
		/// and after it closes the config is saved and hidden whatever the dialog's result.
		/// </summary>
		private void editMenuItem_Click(object sender, System.EventArgs e)
		{
			// get the selected item.
			ListView.SelectedIndexCollection selItems = mlistView.SelectedIndices;
			if(selItems.Count == 1)
			{
				foreach (int i in selItems)
				{
					ConfigSetting camEntry = (ConfigSetting)mlistView.Items[i].Tag;

					CamIDInfo camIDInfo = new CamIDInfo(mlistView, xmlconfig, camEntry);
					camIDInfo.ShowDialog();
					camIDInfo.Dispose();
					xmlconfig.Save("mCamView.xml");
					try
					{
						SetFileAttributes("mCamView.xml", (uint)System.IO.FileAttributes.Hidden);
					}
					catch (Exception err)
					{
						System.Windows.Forms.MessageBox.Show(err.ToString());
					}
					break;
				}
			}
		}
		/// <summary>
		/// Uses the entry remembered by mlistView_SelectedIndexChanged for the prompt and the
		/// removal, and the selected index for the row. The config is saved after the prompt
		/// whether or not the user confirmed.
		/// </summary>
		private void deleteMenuItem_Click(object sender, System.EventArgs e)
		{
			if(selectedCamEntry != null)
			{
				// get the selected item.
				ListView.SelectedIndexCollection selItems = mlistView.SelectedIndices;
				if(selItems.Count == 1)
				{
					foreach (int i in selItems)
					{
						String str = string.Format("Are you sure to delete {0}/{1} ?", selectedCamEntry["CamName"].Value, selectedCamEntry["CamID"].Value);
						DialogResult result = MessageBox.Show(str, "Delete",MessageBoxButtons.YesNo, 
							MessageBoxIcon.Question,MessageBoxDefaultButton.Button2);
						if(result!=DialogResult.Yes)
						{
							break;
						}

						selectedCamEntry.Remove();
						mlistView.Items.RemoveAt(i);
						break;
					}

					xmlconfig.Save("mCamView.xml");
					try
					{
						SetFileAttributes("mCamView.xml", (uint)System.IO.FileAttributes.Hidden);
					}
					catch (Exception err)
					{
						System.Windows.Forms.MessageBox.Show(err.ToString());
					}
				}
			}
		}
		/// <summary>
		/// The clicked item decides the style. The choice is written only to the config in memory
		/// and reaches the file on the next save.
		/// </summary>
		private void viewStyleMenuItem_Click(object sender, System.EventArgs e)
		{
			MenuItem viewStyle = (MenuItem) sender;

			string viewStyleStr = "large";
			if(viewStyle.Equals(viewIconsMenuItem))
			{	// icons
				mlistView.View = View.LargeIcon;
				viewIconsMenuItem.Enabled = false;
				viewListMenuItem.Enabled = true;
			}
			else
			{
				mlistView.View = View.List;
				viewStyleStr = "list";
				viewIconsMenuItem.Enabled = true;
				viewListMenuItem.Enabled = false;
			}
			xmlconfig.Settings["mCamView"]["ViewStyle"].Value = viewStyleStr;
		}

		/// <summary>
		/// Keeps the context menu, the Edit and Delete items and selectedCamEntry in step with the
		/// selection; when several rows are selected, only the first is remembered.
		/// </summary>
		private void mlistView_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// get the selected item.
			ListView.SelectedIndexCollection selItems = mlistView.SelectedIndices;
			if(selItems.Count > 0)
			{
				mlistView.ContextMenu = itemContextMenu;
				foreach (int i in selItems)
				{
					// get the cursor from the row
					selectedCamEntry = (ConfigSetting)mlistView.Items[i].Tag;
					break;
				}

				editMenuItem.Enabled = true;
				deleteMenuItem.Enabled = true;

			}
			else
			{
				mlistView.ContextMenu = emptyContextMenu;
				selectedCamEntry = null;
				editMenuItem.Enabled = false;
				deleteMenuItem.Enabled = false;
			}
		}

		private void playContextMenuItem_Click(object sender, System.EventArgs e)
		{
			// get the selected item.
			PlayItem();
		}
		/// <summary>
		/// Appends one line, opening and closing the file on each call, so the receive thread and
		/// the UI thread can both call it without a shared writer.
		/// </summary>
		public static void Log2File(string data)
		{
			System.IO.StreamWriter objStreamWriter = new System.IO.StreamWriter("\\Program Files\\gg.txt", true);
			objStreamWriter.WriteLine(data);
			objStreamWriter.Close();
		}

		/// <summary>
		/// Ticks once a second while a play or settings request waits. After waiting_timer, if a
		/// reply has arrived and the wait cursor is still shown, the list is released early. Once
		/// disable_input_timer passes without a release, it shows Failed!, clears the flags and
		/// adds ItemActivate back. Both paths stop this timer.
		/// </summary>
		private void Process_state_is_in_process_Timer_Tick(object sender, System.EventArgs e)
		{
			DateTime actualTime=DateTime.Now;
			if(actualTime.CompareTo(waiting_timer) > 0)
			{	// Wait about 3 seconds.
				if(System.Windows.Forms.Cursor.Current == System.Windows.Forms.Cursors.WaitCursor && state_is_discontinuous == true)
				{
					System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
					System.Windows.Forms.Cursor.Hide();
					state_is_discontinuous=false;
					CameraIconTimer.Enabled=false;
					state_is_in_process = false;
					mlistView.ItemActivate += new EventHandler(ItemActivate);
					return;
				}
			}
			if(System.DateTime.Now.CompareTo(disable_input_timer) > 0)
			{
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
				System.Windows.Forms.Cursor.Hide();
				state_is_discontinuous=false;
				state_is_failed = false;
				CameraIconTimer.Enabled=false;

				state_is_in_process = false;
				MessageBox.Show("Failed!");
				mlistView.ItemActivate += new EventHandler(ItemActivate);
			}
		}

		/// <summary>
		/// Starts a play for the first selected row. Under stateMutex it returns if a launch is
		/// already in process. Otherwise it marks one in process, sets state_is_failed until the
		/// reply, and removes ItemActivate so that the list ignores activations until a reply, a
		/// close indication or a timer adds it back.
		/// </summary>
		public void PlayItem()
		{
			stateMutex.WaitOne();
			if(state_is_in_process == true)
			{	//only function in each time
				stateMutex.ReleaseMutex();
				return;
			}
			// Stops any current stream first; stop_mjpeg skips the request when the last launch
			// was under 2.5 seconds ago.
			stop_mjpeg(true);
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
			System.Windows.Forms.Cursor.Show();
			state_is_failed = true;
			state_is_discontinuous = false;
			state_is_in_process = true;
			mlistView.ItemActivate -= new EventHandler(ItemActivate);
			stateMutex.ReleaseMutex();
			// Forget the cached player window so TopForegroundWindowIsPlayer finds the new player.
			ForegroundWindowHandle=System.IntPtr.Zero;
			// One timer is created on first use and shared with Get3GPPSettings; it is disabled
			// here and enabled again only when a request is sent below.
			if(CameraIconTimer != null )
			{
				CameraIconTimer.Enabled = false;
			}
			else
			{
				CameraIconTimer = new Timer();
				CameraIconTimer.Interval = 1000;
				CameraIconTimer.Tick += new EventHandler(Process_state_is_in_process_Timer_Tick);
			}

			ListView.SelectedIndexCollection selItems = mlistView.SelectedIndices;
			foreach (int i in selItems)
			{
				ConfigSetting camEntry = (ConfigSetting)mlistView.Items[i].Tag;
				// camID and camPassword are kept for the rtsp URL that ParsePlayReply builds when
				// the reply arrives; launching_camID lets that parser match the reply.
				camID = camEntry["CamID"].Value;
				camPassword = camEntry["Password"].Value;
				launching_camID = camEntry["CamID"].Value;
				CameraIconTimer.Enabled = true;
				send_Play_Request(launching_camID, camEntry["Password"].Value);
				// A reply can release the list 3 seconds after sending at the earliest; if nothing
				// releases it, the attempt is reported as failed 35 seconds after sending.
				waiting_timer=DateTime.Now.AddSeconds(3);
				disable_input_timer=DateTime.Now.AddSeconds(ENABLE_INPUT_IN_TIMER);
				break; // only first selected items
			}
		}

		private void mCamViewClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Closing from the window frame goes through the same shutdown as the Exit menu item.
			ExitMenuItem_Click(null,null);
		}

		private void videoSettingsMenuItem_Click(object sender, System.EventArgs e)
		{
			// Requests settings for the first selected row; an exception is written to the log
			// instead of being shown.
			ListView.SelectedIndexCollection selItems = mlistView.SelectedIndices;
			try
			{
				foreach (int i in selItems)
				{
					ConfigSetting camEntry = (ConfigSetting)mlistView.Items[i].Tag;

					Get3GPPSettings(camEntry["CamID"].Value);
					break;
				}
			}
			catch(Exception err)
			{
				Log2File(err.ToString());
			}
		}

		private void aboutMenuItem_Click(object sender, System.EventArgs e)
		{
			MessageBox.Show(string.Format("Product: mCamView\r\nVersion: {0}\r\nAll rights reserved", myVersion),"About mCamView"); 
		}

		/// <summary>
		/// Runs when a settings reply arrives; called from another thread, it posts itself to the
		/// control's UI thread before touching the form, so the caller is not held while the dialog is open.
		/// </summary>
		public void update3GPPSettingsForm(Control control_item, string camID, byte disabled_3gpp, int bandwidth_indx, byte auto_select_enabled, int frame_rate, int resolutionX, int resolutionY, byte mic_enabled)
		{
			if (control_item.InvokeRequired)
			{
				// It's on a different thread, so use BeginInvoke. 
				update3GPPSettingsFormDelegate d = new
					update3GPPSettingsFormDelegate(update3GPPSettingsForm);

				// You can pass all the arguments this way. 
				Object[] arguments = { control_item, camID, disabled_3gpp, bandwidth_indx, auto_select_enabled, frame_rate, resolutionX, resolutionY, mic_enabled };
				control_item.BeginInvoke(d, arguments);
			}
			else 
			{
				// Stores the CamID on the dialog, then copies each reply value into its control;
				// the index mappings are the reverse of those in Set3GPPSettings.
				my3gppSettingsForm.camID_str = camID;

				// set 3gpp_disable checkbox
				if(disabled_3gpp == 0)
				{
					my3gppSettingsForm._3gpp_disable_btn.Checked = false;
				}
				else
				{
					my3gppSettingsForm._3gpp_disable_btn.Checked = true;
				}

				// Bandwidth
				if(bandwidth_indx < 5)
					my3gppSettingsForm._3gpp_bandwidth_comboBox.SelectedIndex = bandwidth_indx;
				else
					MessageBox.Show("Bandwidth error");


				// VIDEO_AUTO_SELECT	
				if(1 == auto_select_enabled)	//"Auto-Select by CamView"
				{
					// Auto-select on gives index 1 and disables frame rate and resolution; off
					// gives index 0, and those controls are enabled only when 3GPP is not
					// disabled.
					my3gppSettingsForm._3gpp_auto_select_comboBox.SelectedIndex = 1;
					my3gppSettingsForm._3gpp_frame_rate_label.Enabled = false;
					my3gppSettingsForm._3gpp_frame_rate_comboBox.Enabled = false;
					my3gppSettingsForm._3gpp_resolution_label.Enabled = false;
					my3gppSettingsForm._3gpp_resolution_comboBox.Enabled = false;
				}
				else	//disable
				{
					my3gppSettingsForm._3gpp_auto_select_comboBox.SelectedIndex = 0;
					// Enable framerate and resolution
					if(disabled_3gpp == 0)
					{
						my3gppSettingsForm._3gpp_frame_rate_label.Enabled = true;
						my3gppSettingsForm._3gpp_frame_rate_comboBox.Enabled = true;
						my3gppSettingsForm._3gpp_resolution_label.Enabled = true;
						my3gppSettingsForm._3gpp_resolution_comboBox.Enabled = true;
					}
				}
				
				// Frame Rate
				if((frame_rate < 5) && (frame_rate > 0))
					my3gppSettingsForm._3gpp_frame_rate_comboBox.SelectedIndex = frame_rate-1;
				else if(frame_rate >= 5)
					my3gppSettingsForm._3gpp_frame_rate_comboBox.SelectedIndex = (frame_rate / 5) + 3;
				else
				{
					// Reached for a rate of 0 or less. The branches above map rates 1 to 4 to
					// indexes 0 to 3 and multiples of 5 to rate / 5 + 3, so 5 gives 4, 10 gives 5
					// and 15 gives 6.
					MessageBox.Show("Frame rate error");
				}

				// Resolution
				switch(resolutionX)
				{
					// Widths 176 and 352 set vs316_model, and the height picks video_system 1 (120
					// or 240 lines) or 2 (144 or 288 lines); widths 160 and 320 leave both fields
					// as they were.
					case 176:	//VS316
						my3gppSettingsForm.vs316_model = true;
						if(120 == resolutionY)
						{
							my3gppSettingsForm.video_system = 1;
						}
						else if(144 == resolutionY)
						{
							my3gppSettingsForm.video_system = 2;
						}
						break;
					case 352:	//VS316
						my3gppSettingsForm.vs316_model = true;
						if(240 == resolutionY)
						{
							my3gppSettingsForm.video_system = 1;
						}
						else if(288 == resolutionY)
						{
							my3gppSettingsForm.video_system = 2;
						}
						break;
					case 160:	// IC
						break;
					case 320:	// IC
						break;			
				}
				// VS316
				if(my3gppSettingsForm.vs316_model && (my3gppSettingsForm.video_system != 0))
				{
					// For that model the resolution list is rebuilt with the two sizes of its
					// video system, small size first, so indexes 0 and 1 line up with the
					// selection below.
					my3gppSettingsForm._3gpp_resolution_comboBox.Items.Clear();
					if(1 == my3gppSettingsForm.video_system)
					{
						my3gppSettingsForm._3gpp_resolution_comboBox.Items.Add("176 x 120");
						my3gppSettingsForm._3gpp_resolution_comboBox.Items.Add("352 x 240");
					}
					else if(2 == my3gppSettingsForm.video_system)
					{
						my3gppSettingsForm._3gpp_resolution_comboBox.Items.Add("176 x 144");
						my3gppSettingsForm._3gpp_resolution_comboBox.Items.Add("352 x 288");
					}
					else
					{
						MessageBox.Show("Resolution error1!");
					}
				}

				// Width 160 or 176 selects index 0 and 320 or 352 selects index 1; any other
				// width, including the 255 default for a missing variable, shows an error.
				if((160 == resolutionX) || (176 == resolutionX))
				{
					my3gppSettingsForm._3gpp_resolution_comboBox.SelectedIndex = 0;
				}
				else if((320 == resolutionX) || (352 == resolutionX))
				{
					my3gppSettingsForm._3gpp_resolution_comboBox.SelectedIndex = 1;
				}
				else
				{
					MessageBox.Show("Resolution error2");
				}

				// microphone listen
				if((255 == mic_enabled) && my3gppSettingsForm.vs316_model && (my3gppSettingsForm.video_system != 0))
				{
					// A mic value of 255 on that model hides the mic controls. Otherwise the
					// controls are enabled when 3GPP is on, and show Enable for 1 and Disable for
					// anything else, including the parser's default of 240.
					my3gppSettingsForm.mic_visible = false;
					my3gppSettingsForm._3gpp_mic_comboBox.Visible = false;
					my3gppSettingsForm._3gpp_mic_label.Visible = false;
				}
				else	// IC
				{
					if(disabled_3gpp == 0)
					{
						my3gppSettingsForm._3gpp_mic_comboBox.Enabled = true;
						my3gppSettingsForm._3gpp_mic_label.Enabled = true;
					}
					if(1 == mic_enabled)
					{
						my3gppSettingsForm._3gpp_mic_comboBox.SelectedIndex = 1;		//"Enable"
					}
					else
					{
						my3gppSettingsForm._3gpp_mic_comboBox.SelectedIndex = 0;		//"Disable"
					}
				}

				// Modal, so this call returns only when the dialog closes; it runs on the UI
				// thread that the post moved it to.
				my3gppSettingsForm.ShowDialog();
			}
		}

		/// <summary>
		/// Returns the player path only when the player's registry key exists, after making that
		/// player the handler for rtsp URLs and writing its network values; otherwise it returns
		/// null, and ParsePlayReply gives up.
		/// </summary>
		private string callExternalPlayer()
		{
			if(rtsp_config_is_streaming_enabled())
			{
				rtsp2_reg_set_default_player("\"\\Program Files\\Philips\\Platform4PocketPlayer.exe\" %1");
				rtsp_config_enable_streaming();
				return "\\Program Files\\Philips\\Platform4PocketPlayer.exe";
			}
			return null;
		}

		private bool rtsp_config_is_streaming_enabled()
		{
			// The player counts as installed when its key exists under the current user; the key
			// is opened read-only and closed at once.
			Microsoft.Win32.RegistryKey key=Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Philips\\Platform4PocketPlayer", false);
			if(key!=null)
			{
				key.Close();
				return true;
			}
			return false;
		}

		private void rtsp_config_enable_streaming()
		{
			// Writes three numeric values into the player's key; when the key is missing, this is
			// skipped without notice.
			Microsoft.Win32.RegistryKey key=Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Philips\\Platform4PocketPlayer", true);
			if(key!=null)
			{
				key.SetValue("NetworkBufferSize", 5);
				key.SetValue("NetworkTimeOutData", 8);
				key.SetValue("NetworkTimeOutConnection", 5);
				key.Close();
			}
		}

		/// <summary>
		/// Sets the default value of the rtsp shell open command under HKEY_CLASSES_ROOT and
		/// creates the key when it is absent. Returns false for a null or empty command, or when
		/// the key can be neither opened nor created.
		/// </summary>
		private bool rtsp2_reg_set_default_player(string name)
		{
			if(name==null || name.Length<=0)
			{
				return false;
			}
			Microsoft.Win32.RegistryKey key=Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("rtsp\\Shell\\Open\\Command", true);
			if(key==null)
			{
				key = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey("rtsp\\Shell\\Open\\Command");
			}
			if(key!=null)
			{
				key.SetValue("", name);
				key.Close();
			}
			else
			{
				Log2File("Error, failed to set default rtsp player");
				return false;
			}
			return true;
		}

		private void ipAddressMenuItem_Click(object sender, System.EventArgs e)
		{
			// When any value is still unknown, a lookup request is sent, but the box opens at once
			// with the values already stored; ParseIpAddressIndication updates them for a later
			// click.
			if(wanIPAddress.Equals("Unknown")==true
				|| localIPAddress.Equals("Unknown")==true
				|| -1==ipMode)
			{
				try_lookup_all_ip_addresses();
			}
			string msg=string.Format("Local IP Address: {0}\n\nWAN IP Address: {1}\n\nMode: {2}", localIPAddress, wanIPAddress,ipMode);
			MessageBox.Show(msg);
		}

		private void deleteAllMenuItem_Click(object sender, System.EventArgs e)
		{
			DialogResult delAllDialogResult;

			delAllDialogResult = MessageBox.Show("Are you sure to delete all CamID?","Del all CamID",MessageBoxButtons.YesNo, 
				MessageBoxIcon.Question,MessageBoxDefaultButton.Button2);
			// After confirmation, it clears the list, removes every child of the config root,
			// writes the saved ViewStyle back and saves; any exception is swallowed.
			if(delAllDialogResult == DialogResult.Yes)
			{
				string viewStyle="";
				try
				{
					if( mlistView != null )
					{
						mlistView.Items.Clear();
					}
					viewStyle = xmlconfig.Settings["mCamView"]["ViewStyle"].Value;
					xmlconfig.Settings.RemoveChildren();
					xmlconfig.Settings["mCamView"]["ViewStyle"].Value = viewStyle;
					xmlconfig.Save("mCamView.xml");
				}
				catch
				{
				}
			}
		}

	#endregion
	
		#region  Application functions
		/// <summary>
		/// String variable: each character is cut to one byte and a zero is appended, so Value
		/// holds text length + 1 bytes while Length comes from the caller. Callers pass text length
		/// + 1, for example 10 for a 9-character CamID.
		/// </summary>
		private mCamviewInternalMessageVariableInsidePacket CreateVariable(Variable type, TypeVTL valueType, int length, string value)
		{
			mCamviewInternalMessageVariableInsidePacket var = new mCamviewInternalMessageVariableInsidePacket();
			var.Type = (byte)type;
			var.Length = (byte)length;
			for (int index = 0; index < value.Length; index++)
			{
				var.Value.Add((byte)value[index]);
			}
			var.Value.Add(0);	// null terminated
			return var;
		}

		/// <summary>
		/// Copies the bytes and appends a zero, so Value is one byte longer than the array.
		/// </summary>
		private mCamviewInternalMessageVariableInsidePacket CreateVariable(Variable type, TypeVTL valueType, int length, byte[] value)
		{
			mCamviewInternalMessageVariableInsidePacket var = new mCamviewInternalMessageVariableInsidePacket();
			var.Type = (byte)type;
			var.Length = (byte)length;
			foreach (byte theByte in value)
			{
				var.Value.Add(theByte);
			}
			var.Value.Add(0);
			return var;
		}

		/// <summary>
		/// Numeric variable written high byte first, by inserting each lower byte at the front. As
		/// unsigned_short, 320 (0x0140) becomes 01 40, and unsigned_int gives four bytes the same
		/// way. For string_ no branch matches and Value stays empty.
		/// </summary>
		private mCamviewInternalMessageVariableInsidePacket CreateVariable(Variable type, TypeVTL valueType, int length, uint value)
		{
			mCamviewInternalMessageVariableInsidePacket var = new mCamviewInternalMessageVariableInsidePacket();
			var.Type = (byte)type;
			var.Length = (byte)length;
			// network order
			switch (valueType)
			{
				case TypeVTL.unsigned_char:
					var.Value.Add((byte)value);
					break;
				case TypeVTL.unsigned_short:
					var.Value.Insert(0, (byte)(value & 0xFF));
					value >>= 8;
					var.Value.Insert(0, (byte)value);
					break;
				case TypeVTL.unsigned_int:
					var.Value.Insert(0, (byte)(value & 0xFF));
					value >>= 8;
					var.Value.Insert(0, (byte)(value & 0xFF));
					value >>= 8;
					var.Value.Insert(0, (byte)(value & 0xFF));
					value >>= 8;
					var.Value.Insert(0, (byte)value);
					break;
			}
			return var;
		}

		private void Exit2CloseStream()
		{
			// Tells the helper this form is closing; the only variable is VAR_END, which goes out
			// as FE 01 00.
			mCamviewInternalMessagePacket TmPacket=new mCamviewInternalMessagePacket();
			TmPacket.MessageType = (byte)GSS_MSG_TYPE_E.GSS_MSG_CLOSE_REQ;	// 240
			TmPacket.VariableList.Add(CreateVariable(Variable.VAR_END, TypeVTL.unsigned_char, sizeof(byte), 0u));
			TmPacket.LengthTotal = 5;
			SendPacket(TmPacket);
			TmPacket=null;
		}

		public void MotorPatrolControlRequest(int playerID, GSS_MSG_TYPE_E msgType, PATROL_CMD_E command)
		{
		}

		public void MotorPatrolControlRequest(int playerID, GSS_MSG_TYPE_E msgType, PATROL_CMD_E command, byte pos, int dwelling_time)
		{
		}

		/// <summary>
		/// Requests the settings of one 9-character CamID on window 2, remembers that CamID for the
		/// reply, shows the wait cursor, and restarts the shared timer with a 15-second give-up
		/// deadline.
		/// </summary>
		private void Get3GPPSettings(string camID)
		{
			if(camID.Length != 9)
			{
				MessageBox.Show("CamID is not 9 digit-long!");
				return;
			}
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
			System.Windows.Forms.Cursor.Show();
			state_is_discontinuous = false;

			UpdatingCamID=camID;

			mCamviewInternalMessagePacket TmPacket=new mCamviewInternalMessagePacket();
			ushort lenTotal = 2;
			TmPacket.MessageType = (byte)GSS_MSG_TYPE_E.GSS_MSG_GET_3GPP_SETTINGS_REQ;	// 49
			// Window 2 (SETTINGS_WINDOW_NO) marks a settings exchange; play, stop and motor
			// requests use window 0.
			TmPacket.VariableList.Add(CreateVariable(Variable.VAR_WINDOW_NO, TypeVTL.unsigned_char, sizeof(byte), SETTINGS_WINDOW_NO));
			lenTotal += 4;	//3 + sizeof(byte)
			TmPacket.VariableList.Add(CreateVariable(Variable.VAR_IPC_ID, TypeVTL.string_, 9+1, camID));
			lenTotal += 3 + 9+1;
			TmPacket.LengthTotal = lenTotal;
			SendPacket(TmPacket);
			TmPacket=null;

			if(CameraIconTimer == null)
			{
				CameraIconTimer = new Timer();
				CameraIconTimer.Interval = 1000;
				CameraIconTimer.Tick += new EventHandler(Process_state_is_in_process_Timer_Tick);
			}
			// Disabling and then enabling restarts the one-second interval from now.
			CameraIconTimer.Enabled = false;
			CameraIconTimer.Enabled = true;
			disable_input_timer=DateTime.Now.AddSeconds(ENABLE_INPUT_IN_TIMER_FOR_SETTINGS);
		}
		
		/// <summary>
		/// Sends the dialog's choices as one SET request, whose reply ParseSet3gppSettingsReply
		/// handles; the CamID must be 9 characters long.
		/// </summary>
		public void Set3GPPSettings(string camID, string username, string password, byte disable_3gpp, byte bandwidth_indx, 
			byte auto_select_enable, byte resolution_indx, byte video_system, byte frame_rate_indx, byte mic_enable)
		{
			if(camID.Length != 9)
			{
				MessageBox.Show("Set video setgings, camID is not 9 digit-long " + camID);
				return;
			}

			mCamviewInternalMessagePacket TmPacket=new mCamviewInternalMessagePacket();
			ushort lenTotal = 2;
			TmPacket.MessageType = (byte)GSS_MSG_TYPE_E.GSS_MSG_SET_3GPP_SETTINGS_REQ;	// 51
			
			TmPacket.VariableList.Add(CreateVariable(Variable.VAR_WINDOW_NO, TypeVTL.unsigned_char, sizeof(byte), SETTINGS_WINDOW_NO));
			lenTotal += 4;	//3 + sizeof(byte)
			TmPacket.VariableList.Add(CreateVariable(Variable.VAR_IPC_ID, TypeVTL.string_, 9+1, camID));
			lenTotal += 3 + 9+1;
			// The credentials go out as zero-terminated strings whose Length byte counts the
			// terminator.
			TmPacket.VariableList.Add(CreateVariable(Variable.VAR_ADMIN_ACCOUNT, TypeVTL.string_, username.Length + 1, username));
			lenTotal += (ushort)(3 + username.Length + 1);
			TmPacket.VariableList.Add(CreateVariable(Variable.VAR_ADMIN_PASSWD, TypeVTL.string_, password.Length + 1, password));
			lenTotal += (ushort)(3 + password.Length + 1);
			TmPacket.VariableList.Add(CreateVariable(Variable.VAR_TGPP_DISABLE, TypeVTL.unsigned_char, sizeof(byte), disable_3gpp));
			lenTotal += 4;	//3 + sizeof(byte)
			TmPacket.VariableList.Add(CreateVariable(Variable.VAR_BIT_RATE, TypeVTL.unsigned_char, sizeof(byte), bandwidth_indx));
			lenTotal += 4;	//3 + sizeof(byte)
			TmPacket.VariableList.Add(CreateVariable(Variable.VAR_AUTO_SELECT, TypeVTL.unsigned_char, sizeof(byte), auto_select_enable));
			lenTotal += 4;	//3 + sizeof(byte)

			uint tmpResolutionX = 320;
			uint tmpResolutionY = 240;
			byte tmpFrameRate = 5;
			// video_system and resolution_indx pick the size: 0 gives 160x120 or 320x240, 1 gives
			// 176x120 or 352x240, and 2 gives 176x144 or 352x288, with index 0 choosing the small
			// one. Any other system shows an error and keeps 320x240.
			switch(video_system)
			{
				case 0:		//ic camview
               		if(resolution_indx == 0)
					{
						tmpResolutionX = 160;
						tmpResolutionY = 120;
					}
					else
					{
						tmpResolutionX = 320;
						tmpResolutionY = 240;
					}
					break;
				case 1:
					if(resolution_indx == 0)
					{
						tmpResolutionX = 176;
						tmpResolutionY = 120;
					}
					else
					{
						tmpResolutionX = 352;
						tmpResolutionY = 240;
					}
					break;
				case 2:
					if(resolution_indx == 0)
					{
						tmpResolutionX = 176;
						tmpResolutionY = 144;
					}
					else
					{
						tmpResolutionX = 352;
						tmpResolutionY = 288;
					}
					break;
				default:
					MessageBox.Show("Resolution error3!");
					break;
			}
			TmPacket.VariableList.Add(CreateVariable(Variable.VAR_RESOLUTION_X, TypeVTL.unsigned_short, sizeof(ushort), tmpResolutionX));
			lenTotal += 5;	//3 + sizeof(short)
			TmPacket.VariableList.Add(CreateVariable(Variable.VAR_RESOLUTION_Y, TypeVTL.unsigned_short, sizeof(ushort), tmpResolutionY));
			lenTotal += 5;	//3 + sizeof(short)
			// Frame-rate index to rate: indexes 0 to 3 give 1 to 4, and 4 and up give (index - 4)
			// * 5 + 5, so 4 gives 5, 5 gives 10 and 6 gives 15; the rate goes out as VAR_QUALITY.
			if(frame_rate_indx < 4)
			{
				tmpFrameRate = (byte)(frame_rate_indx + 1);
			}
			else
			{
				tmpFrameRate = (byte)((frame_rate_indx - 4) * 5 + 5);
			}
			TmPacket.VariableList.Add(CreateVariable(Variable.VAR_QUALITY, TypeVTL.unsigned_char, sizeof(byte), tmpFrameRate));
			lenTotal += 4;	//3 + sizeof(byte)
			TmPacket.VariableList.Add(CreateVariable(Variable.VAR_MIC_ENABLE, TypeVTL.unsigned_char, sizeof(byte), mic_enable));
			lenTotal += 4;	//3 + sizeof(byte)

			TmPacket.LengthTotal = lenTotal;
			SendPacket(TmPacket);
			TmPacket=null;
		}

		private void try_lookup_all_ip_addresses()
		{
			// Asks the helper for the local and WAN addresses; ParseIpAddressIndication reads the
			// results when LOCAL_IP or WAN_IP indications arrive.
			mCamviewInternalMessagePacket TmPacket=new mCamviewInternalMessagePacket();
			ushort lenTotal = 2;
			TmPacket.MessageType = (byte)GSS_MSG_TYPE_E.GSS_MSG_GET_IP_ADDR_INFO;	// 194
			TmPacket.VariableList.Add(CreateVariable(Variable.VAR_WINDOW_NO, TypeVTL.unsigned_char, sizeof(byte), 0u));
			lenTotal += 4;	//3 + sizeof(byte)
			TmPacket.VariableList.Add(CreateVariable(Variable.VAR_END, TypeVTL.unsigned_char, sizeof(byte), 0u));
			lenTotal += 4;	//3 + sizeof(byte)
			TmPacket.LengthTotal = lenTotal;
			SendPacket(TmPacket);
			TmPacket=null;
		}

		private void send_Play_Request(string camID, string ipcamPassword)
		{
			// Sends PLAY for window 0 with the CamID and password, and sends nothing for a CamID
			// that is not 9 characters. With a 4-character password the TLVs take 3 + 12 + 7 = 22
			// bytes, so SendPacket writes a length of 25 and sends a 29-byte datagram.
			if(camID.Length != 9)
			{
				return;
			}
			mCamviewInternalMessagePacket TmPacket=new mCamviewInternalMessagePacket();
			ushort lenTotal = 2;
			TmPacket.MessageType = (byte)GSS_MSG_TYPE_E.GSS_MSG_PLAY_REQ;	// 3
			TmPacket.VariableList.Add(CreateVariable(Variable.VAR_WINDOW_NO, TypeVTL.unsigned_char, sizeof(byte), 0u));
			lenTotal += 4;	//3 + sizeof(byte)
			TmPacket.VariableList.Add(CreateVariable(Variable.VAR_IPC_ID, TypeVTL.string_, 9+1, camID));
			lenTotal += 3 + 9+1;
			TmPacket.VariableList.Add(CreateVariable(Variable.VAR_IPC_PASSWD, TypeVTL.string_, ipcamPassword.Length + 1, ipcamPassword));
			lenTotal += (ushort)(3 + ipcamPassword.Length + 1);
			TmPacket.LengthTotal = lenTotal;

			SendPacket(TmPacket);
			TmPacket=null;
		}

		private void stop_mjpeg(bool checkLaunchInterval)
		{
			// Sends STOP for window 0 unless checkLaunchInterval is set and the last launch was
			// under 2.5 seconds ago; ParsePlayReply passes false, so a failed launch always sends
			// the stop.
			if(checkLaunchInterval)
			{
				TimeSpan totalTime = DateTime.Now.Subtract(last_launch_time);
				if(totalTime.TotalSeconds < WAIT_SECONDS_INTERVAL_SINCE_LAST_LAUNCH_PLAYER)
				{
					return;
				}
			}
			mCamviewInternalMessagePacket TmPacket=new mCamviewInternalMessagePacket();
			TmPacket.MessageType = (byte)GSS_MSG_TYPE_E.GSS_MSG_STOP_REQ;	// 9
			TmPacket.VariableList.Add(CreateVariable(Variable.VAR_WINDOW_NO, TypeVTL.unsigned_char, sizeof(byte), 0u));
			TmPacket.VariableList.Add(CreateVariable(Variable.VAR_END, TypeVTL.unsigned_char, sizeof(byte), 0u));
			SendPacket(TmPacket);
			TmPacket=null;
		}

		public void motorMovingRequest(byte pace, byte moving_direction)
		{
			// One-step motor move for window 0: speed and direction each go out as a single byte,
			// so the Up key sends speed 1 and direction 6.
			mCamviewInternalMessagePacket TmPacket=new mCamviewInternalMessagePacket();
			ushort lenTotal = 2;
			TmPacket.MessageType = (byte)GSS_MSG_TYPE_E.GSS_MSG_MOTOR_MOVING_CONTROL_REQ;	// 32
			TmPacket.VariableList.Add(CreateVariable(Variable.VAR_WINDOW_NO, TypeVTL.unsigned_char, sizeof(byte), 0u));
			lenTotal += 4;	//3 + sizeof(byte)
			TmPacket.VariableList.Add(CreateVariable(Variable.VAR_MOVING_SPEED, TypeVTL.unsigned_char, sizeof(byte), pace));
			lenTotal += 4;	//3 + sizeof(byte)
			TmPacket.VariableList.Add(CreateVariable(Variable.VAR_MOVING_DIRECTION, TypeVTL.unsigned_char, sizeof(byte), moving_direction));
			lenTotal += 4;	//3 + sizeof(byte)
			TmPacket.LengthTotal = lenTotal;
			SendPacket(TmPacket);
			TmPacket=null;
		}
		public void motorMovingRequestOLD(int playerID, byte pace, byte moving_direction)
		{}

		#endregion

		#region  MessageHandling
		/// <summary>
		/// Every datagram from the helper comes through here on the UI thread. It rejects
		/// anything that does not start with A0 0A, reads the big-endian length, and drops versions
		/// other than 1. Only the listed OPs are handled; all others are ignored silently.
		/// </summary>
		private void ParseReceivedPacket(byte[] packet)
		{
			try
			{
				if (packet[0] != 0xA0 || packet[1] != 0x0A)
				{
					Log2File("Magic ID error");
					return;
				}
				// Big-endian, matching how SendPacket writes it. The length counts from byte 4, so the
				// packet ends 4 bytes further on; the parsers walk up to that end.
				ushort packetLength = (ushort)(packet[2] * 256 + packet[3] + 4);
				if (!packet[4].Equals((byte)1))	// version
				{
					return;
				}
				// packet[5] is the OP, and the TLVs start at byte 6.
				switch ((GSS_MSG_TYPE_E)packet[5])
				{
					// state_is_discontinuous is set before parsing so that the timer tick can
					// release the list once the reply is in; state_is_failed is cleared
					// afterwards, so a later close indication shows no failure.
					case GSS_MSG_TYPE_E.GSS_MSG_PLAY_REP:
						state_is_discontinuous = true;
						ParsePlayReply(packet, packetLength);
						state_is_failed = false;
						break;
					case GSS_MSG_TYPE_E.GSS_MSG_GET_3GPP_SETTINGS_REP:
						state_is_discontinuous = true;
						Parse3gppSettingsReply(packet, packetLength);
						break;
					case GSS_MSG_TYPE_E.GSS_MSG_SET_3GPP_SETTINGS_REP:
						ParseSet3gppSettingsReply(packet, packetLength);
						break;
					case GSS_MSG_TYPE_E.GSS_MSG_AUTHENTICATE_REP_OP:
						ParseAuthenticateReply(packet, packetLength);
						break;
					case GSS_MSG_TYPE_E.GSS_MSG_LOCAL_IP_IND:
					case GSS_MSG_TYPE_E.GSS_MSG_WAN_IP_IND:
						ParseIpAddressIndication(packet, packetLength);
						break;
					case GSS_MSG_TYPE_E.GSS_MSG_CLOSE_CHANNEL_IND:
					{
						// A close indication that arrives while a play request is pending and no
						// reply has come since that request counts as a failed launch.
						bool showFailed = false;
						if (!state_is_discontinuous && state_is_failed)
						{
							showFailed = true;
						}
						state_is_discontinuous = true;
						state_is_failed = false;
						stream_is_playing = false;
						if (showFailed)
						{
							MessageBox.Show("Failed");
						}
						// ItemActivate is added back only when a launch held it off, so this path
						// does not subscribe the handler a second time.
						stateMutex.WaitOne();
						if (state_is_in_process)
						{
							mlistView.ItemActivate += new EventHandler(ItemActivate);
						}
						state_is_in_process = false;
						stateMutex.ReleaseMutex();
						ParseCloseChannelIndication(packet, packetLength);
						break;
					}
				}
			}
			catch (Exception err)
			{
				// A failure anywhere in dispatch or parsing is logged with the OP byte, and the
				// receive loop goes on.
				Log2File(string.Format("ParseReceivedPacket, msg[5] = {0}, err = {1}", packet[5].ToString(), err.ToString()));
			}
		}

		private bool ParseAuthenticateReply(byte[] packet, ushort packetLength)
		{
			return true;
		}

		/// <summary>
		/// TLV walk starting after the 6-byte header. Each step skips 2 + the length byte. The walk
		/// stops at VAR_END or at the end of the packet that the header length gives. String values stop at
		/// their first zero byte.
		/// </summary>
		private bool ParseIpAddressIndication(byte[] packet, ushort packetLength)
		{
			string localIp = "";
			string wanIp = "";
			byte natType = 255;
			int count = 0;
			int dataIndex = 0;
			int index = 6;
			while (index < packetLength)
			{
				try
				{
					if (packet[index] == (byte)Variable.VAR_END)
					{
						break;
					}
					switch ((Variable)packet[index])
					{
						case Variable.VAR_MOBILE_LAN_IP:
							dataIndex = index + 2;
							for (count = 0; count < packet[index + 1]; count++)
							{
								if (packet[dataIndex] == 0)
								{
									break;
								}
								localIp += (char)packet[dataIndex];
								dataIndex++;
							}
							break;
						case Variable.VAR_MOBILE_WAN_IP:
							dataIndex = index + 2;
							for (count = 0; count < packet[index + 1]; count++)
							{
								if (packet[dataIndex] == 0)
								{
									break;
								}
								wanIp += (char)packet[dataIndex];
								dataIndex++;
							}
							break;
						case Variable.VAR_NAT_TYPE:
							natType = packet[index + 2];
							break;
					}
					index += 2 + packet[index + 1];
				}
				catch
				{
				}
			}
			if (localIp.Length > 0 && localIp.Length < 16)
			{
				localIPAddress = localIp;
			}
			if (wanIp.Length > 0 && wanIp.Length < 16)
			{
				wanIPAddress = wanIp;
			}
			if (255 != natType)
			{
				ipMode = natType;
			}
			return true;
		}

		private bool ParseSet3gppSettingsReply(byte[] packet, ushort packetLength)
		{
			// Walks the reply's TLVs for the response code, window number and failed reason. A
			// missing window number, a missing response code, or a response code of 1 counts as
			// failure. Reasons 9 and 10 then show their errorMessages entries, and any other
			// reason shows Update failed!.
			byte failedReason = 0;
			int responseCode = 255;
			int windowNo = 255;
			int index = 6;
			while (index < packetLength)
			{
				try
				{
					if (packet[index] == (byte)Variable.VAR_END)
					{
						break;
					}
					switch ((Variable)packet[index])
					{
						case Variable.VAR_RESPONSE_CODE:
							responseCode = packet[index + 2];
							break;
						case Variable.VAR_WINDOW_NO:
							windowNo = packet[index + 2];
							break;
						case Variable.VAR_FAILED_REASON:
							failedReason = packet[index + 2];
							break;
					}
					index += 2 + packet[index + 1];
				}
				catch
				{
				}
			}
			if (windowNo == 255 || responseCode == 255 || responseCode == 1)
			{
				if (9 == failedReason || 10 == failedReason)
				{
					MessageBox.Show(errorMessages[failedReason - 1, 0]);
				}
				else
				{
					MessageBox.Show("Update failed!");
				}
				return false;
			}
			MessageBox.Show("Update OK!");
			return true;
		}

		private bool Parse3gppSettingsReply(byte[] packet, ushort packetLength)
		{
			// Collects every settings variable; each defaults to 255 when absent, except
			// micEnabled, which defaults to 240. The same failure test as the set reply is then
			// applied.
			byte failedReason = 0;
			int responseCode = 255;
			int windowNo = 255;
			int resolutionX = 255;
			int resolutionY = 255;
			byte frameRate = 255;
			byte disabled3gpp = 255;
			byte micEnabled = 240;
			byte autoSelect = 255;
			ushort bandwidth = 255;
			int index = 6;
			while (index < packetLength)
			{
				try
				{
					if (packet[index] == (byte)Variable.VAR_END)
					{
						break;
					}
					switch ((Variable)packet[index])
					{
						case Variable.VAR_RESPONSE_CODE:
							responseCode = packet[index + 2];
							break;
						case Variable.VAR_WINDOW_NO:
							windowNo = packet[index + 2];
							break;
						case Variable.VAR_RESOLUTION_X:
							// Resolution bytes are combined low byte first, so 40 01 gives 0x40 +
							// 0x01 * 256 = 320. The bit rate below is read high byte first, so 00
							// 03 gives 3.
							resolutionX = packet[index + 2] + packet[index + 3] * 256;
							break;
						case Variable.VAR_BIT_RATE:
							bandwidth = (ushort)(packet[index + 2] * 256 + packet[index + 3]);
							break;
						case Variable.VAR_RESOLUTION_Y:
							resolutionY = packet[index + 2] + packet[index + 3] * 256;
							break;
						case Variable.VAR_QUALITY:
							frameRate = packet[index + 2];
							break;
						case Variable.VAR_TGPP_DISABLE:
							disabled3gpp = packet[index + 2];
							break;
						case Variable.VAR_MIC_ENABLE:
							micEnabled = packet[index + 2];
							break;
						case Variable.VAR_AUTO_SELECT:
							autoSelect = packet[index + 2];
							break;
						case Variable.VAR_FAILED_REASON:
							failedReason = packet[index + 2];
							break;
					}
					index += 2 + packet[index + 1];
				}
				catch
				{
				}
			}
			if (windowNo == 255 || responseCode == 255 || responseCode == 1)
			{
				if (9 == failedReason || 10 == failedReason)
				{
					MessageBox.Show(errorMessages[failedReason - 1, 0]);
				}
				else
				{
					MessageBox.Show("Failed to get settings!");
				}
				return false;
			}
			// UpdatingCamID was stored by Get3GPPSettings, because this reply is matched to
			// the last request rather than read from the packet. The dialog is posted, so the receive
			// thread goes on reading replies while it is open.
			BeginInvoke(new update3GPPSettingsFormDelegate(update3GPPSettingsForm), new Object[] { this, UpdatingCamID, disabled3gpp, bandwidth, autoSelect, frameRate, resolutionX, resolutionY, micEnabled });
			return true;
		}

		private bool ParsePlayReply(byte[] packet, ushort packetLength)
		{
			// Reads the window number, the response code, the CamID text up to its first zero
			// byte, and the failed reason from the reply.
			byte windowNo = 255;
			byte responseCode = 255;
			string replyCamID = "";
			byte failedReason = 0;
			int index = 6;
			int count, dataIndex;
			while (index < packetLength)
			{
				try
				{
					if (packet[index] == (byte)Variable.VAR_END)
					{
						break;
					}
					// The tests form one chain, so each entry fills at most one field, and entries
					// of other types are passed over by the length step.
					if (packet[index] == (byte)Variable.VAR_RESPONSE_CODE)
					{
						responseCode = packet[index + 2];
					}
					else if (packet[index] == (byte)Variable.VAR_WINDOW_NO)
					{
						windowNo = packet[index + 2];
					}
					else if (packet[index] == (byte)Variable.VAR_IPC_ID)
					{
						dataIndex = index + 2;
						for (count = 0; count < packet[index + 1]; count++)
						{
							if (packet[dataIndex] == 0)
							{
								break;
							}
							replyCamID += (char)packet[dataIndex];
							dataIndex++;
						}
					}
					else if (packet[index] == (byte)Variable.VAR_FAILED_REASON)
					{
						failedReason = packet[index + 2];
					}
					index += 2 + packet[index + 1];
				}
				catch
				{
				}
			}
			// On failure the reply is ignored, and the UI stays locked for the pending attempt,
			// unless its CamID matches the one being launched, equals "001001001", or the reason
			// is 9 or 10. launching_camID is reset to "0" so a later stray reply cannot
			// match.
			if (windowNo == 255 || responseCode == 255 || responseCode == 1)
			{
				if (10 != failedReason && 9 != failedReason && !launching_camID.Equals(replyCamID) && !replyCamID.Equals("001001001"))
				{
					launching_camID = "0";
					return false;
				}
				// errorMessages is indexed by failedReason - 1, for reasons 1 to 10. A reply
				// without a reason shows no text.
				if (windowNo != 255 && failedReason != 0)
				{
					MessageBox.Show(errorMessages[failedReason - 1, 0]);
				}
				stateMutex.WaitOne();
				mlistView.ItemActivate += new EventHandler(ItemActivate);
				state_is_in_process = false;
				stateMutex.ReleaseMutex();
				return false;
			}

			// On success the launch stays in process and process_time is set 10 seconds ahead, so
			// process_timer_Tick adds ItemActivate back then, unless
			// Process_state_is_in_process_Timer_Tick has already done so.
			stateMutex.WaitOne();
			state_is_in_process = true;
			process_time = DateTime.Now.AddSeconds(10);
			stateMutex.ReleaseMutex();
			launching_camID = "0";

			string playUrl = string.Format("rtsp://127.0.0.1/{0}.{1}", camID, camPassword);
			try
			{
				// Process.Start on a URL hands it to the shell's registered rtsp handler.
				Process.Start(playUrl);
			}
			catch (Exception)
			{
				// Fallbacks: register the player and open the URL again, then start the player
				// directly with the URL as its argument. If both fail, the stream is stopped
				// without the 2.5-second check and an error is shown; process_timer_Tick still
				// releases the list 10 seconds later.
				string playerPath = callExternalPlayer();
				if (playerPath != null)
				{
					try
					{
						Process.Start(playUrl);
						return true;
					}
					catch
					{
						try
						{
							Process player = new Process();
							player.StartInfo.FileName = playerPath;
							player.StartInfo.Arguments = playUrl;
							player.Start();
							return true;
						}
						catch
						{
						}
					}
				}
				stop_mjpeg(false);
				stream_is_playing = false;
				MessageBox.Show("Streaming player not found!");
				return false;
			}
			return true;
		}

		private bool ParseCloseChannelIndication(byte[] packet, ushort packetLength)
		{
			// Answers a close indication with CLOSE_CHANNEL_CONF only when the indication carries
			// a window number; that number is not sent back.
			byte windowNo = 255;
			int index = 6;
			while (index < packetLength)
			{
				try
				{
					if (packet[index] == (byte)Variable.VAR_END)
					{
						break;
					}
					if (packet[index] == (byte)Variable.VAR_WINDOW_NO)
					{
						windowNo = packet[index + 2];
					}
					index += 2 + packet[index + 1];
				}
				catch
				{
				}
			}
			if (windowNo == 255)
			{
				return false;
			}
			mCamviewInternalMessagePacket TmPacket = new mCamviewInternalMessagePacket();
			TmPacket.MessageType = (byte)GSS_MSG_TYPE_E.GSS_MSG_CLOSE_CHANNEL_CONF;	// 243
			TmPacket.VariableList.Add(CreateVariable(Variable.VAR_END, TypeVTL.unsigned_char, sizeof(byte), 0u));
			TmPacket.LengthTotal = 5;
			SendPacket(TmPacket);
			TmPacket = null;
			return true;
		}
		#endregion
	}
}
