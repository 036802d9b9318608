/*
 * Keeps a list of network RFID readers stored in the Tbl_Readers table, connects each one through
 * the native fetcp and feisc libraries on background threads, and polls it for tags. Each reader
 * gets its own MasterLink connection, which publishes tag in/out events and the Tbl_Data rows
 * stored for a tag, and also accepts commands that query and edit Tbl_Data. Window_Loaded loads
 * the readers and attaches their links. Create_RFID_Readers, run at load, after adding a reader
 * and on a 60 second timer, starts a ConnectThread for every reader whose PortHandle is negative.
 * A successful connect stores the handles and starts a ReaderThread. Reader fields are shared
 * between the UI thread and these threads, so handles, IP and port are mostly read and written
 * through the Dispatcher, and the StopRdrThread flag ends a polling loop before its handles are
 * released.
 */
using System;
using System.Data.SqlServerCe;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Threading;
using System.Net.NetworkInformation;

using ML_Connection.Net;
using iSObjects.Net;
using System.Linq;


namespace jalneLor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region 'FETCP.DLL' dll functions
        // Declare DLL functions//



        [DllImport("fetcp.dll", CharSet = CharSet.Ansi)]
        public static extern void FETCP_GetDLLVersion(
                 StringBuilder VersionNo);   //[out]结果（返回值类型是 int 的函数可以有返回结果）

        /// <summary>
        /// Returns a port handle for the host and port. The callers treat only a value greater than
        /// zero as a live connection and keep -1 as "not connected".
        /// </summary>
        [DllImport("fetcp.dll", CharSet = CharSet.Ansi)]
        public static extern int FETCP_Connect([MarshalAs(UnmanagedType.LPStr)]
                                               string ip,              //[in]主机地址
                                               int iPortNr);           //[in]端口号

        /// <summary>
        /// Closes a port handle from FETCP_Connect. Every caller first checks that the handle is
        /// positive.
        /// </summary>
        [DllImport("fetcp.dll", CharSet = CharSet.Ansi)]
        public static extern int FETCP_DisConnect(
                                 int iSocketHnd);    //[in]端口句柄

        [DllImport("fetcp.dll", CharSet = CharSet.Ansi)]
        public static extern int FETCP_Receive(
                                 int iSocketHnd,
                                 StringBuilder Data,    //[out]接收到的数据
                                 int iRecLen);

        //FEISC
        //===============================================================================
        //Reader management
        //===============================================================================
        [DllImport("feisc.dll", CharSet = CharSet.Ansi)]
        public static extern int FEISC_NewReader(
                                 int iPortHnd);  //[in]端口句柄（正值）

        /// <summary>
        /// Releases a reader handle created by FEISC_NewReader. The callers reset the stored handle
        /// to -1 afterwards, so it is never released twice through the same RFIDReader.
        /// </summary>
        [DllImport("feisc.dll", CharSet = CharSet.Ansi)]
        public static extern int FEISC_DeleteReader(
                                 int iReaderHnd);    //[in]读写器句柄（正值）

        //===============================================================================
        //Configuration interface
        //===============================================================================
        [DllImport("feisc.dll", CharSet = CharSet.Ansi)]
        public static extern int FEISC_GetReaderPara(
                                 int iReaderHnd, //[in]读写器句柄（正值）
                                 string cPara,        //[in]要读取的参数名称字符串
                                 StringBuilder cValue);     //[out]返回的参数值字符串

        [DllImport("feisc.dll", CharSet = CharSet.Ansi)]
        public static extern int FEISC_SetReaderPara(
                                 int iReaderHnd, //[in]读写器句柄（正值）
                                 string cPara,        //[in]要设置的参数名称字符串
                                 string cValue);     //[in]要设置的参数值字符串

        /// <summary>
        /// ReaderThread uses this to poll for a tag. The response text comes back in cRspData,
        /// which must be preallocated with enough capacity, and its length comes back in iRspLen.
        /// The return code decides which polling branch runs.
        /// </summary>
        [DllImport("feisc.dll", CharSet = CharSet.Ansi)]
        public static extern int FEISC_0xB0_ISOCmd(int iReaderHnd, byte cBusAdr,
                                                  string cReqData,
                                                  int iReqLen,
                                                  StringBuilder cRspData,
                                                  out int iRspLen,
                                                  int iDataFormat);
        #endregion

        #region DLL function_2

        /// <summary>
        /// Cdecl callback type stored in FEISC_EVENT_INIT. The struct's explicit offsets fix each
        /// field's byte position for the native side, and the delegate field is marshalled as a
        /// function pointer.
        /// </summary>
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public delegate void CALLBACK(string s, int i, int j);
        //! FEISC_AddEventHandler add the param
        [StructLayout(LayoutKind.Explicit)]
        public struct FEISC_EVENT_INIT
        {
            //! [out]用户数据，由用户预分配 -- 指向无格式内存块的指针
            [FieldOffset(0)]
            public IntPtr pAny;
            //! [out]用户数据，由用户预分配 -- 描述用指针所指内存块的使用状态
            [FieldOffset(4)]
            public UInt32 uiUse;
            //! [out]反馈提供的消息        -- 指定所关心的消息类型
            [FieldOffset(8)]
            public UInt32 uiMsg;
            //! [out]反馈提供的事件状态     -- 标识所发生事件的状态
            [FieldOffset(12)]
            public UInt32 uiFlag;
            //! [out]反馈接收函数的地址
            [FieldOffset(16)]
            public CALLBACK cbFct2;
        };

        [DllImport("fetcp.dll", CharSet = CharSet.Ansi)]
        public static extern int FETCP_Transceive(int iPortHnd,
                                         string cSendProt,
                                         int iSendLen,
                                         StringBuilder cRecProt,
                                         int iRecLen);
        [DllImport("feisc.dll", CharSet = CharSet.Ansi)]
        public static extern int FEISC_AddEventHandler(int iReaderHnd, ref FEISC_EVENT_INIT pInit);
        [DllImport("feisc.dll", CharSet = CharSet.Ansi)]
        public static extern int FEISC_0x80_ReadConfBlock(
                                int iReaderHnd,     //[in]读写器句柄（正值）
                                string cBusAdr,       //[in]通讯地址（0x00 ~ 0xFE，0xFF留给广播通讯）
                                string cConfAdr,   //[in]要请求的数据对象的配置区字节地址（0x00 - 0xFF）
                                StringBuilder cConfBlock, //[out]返回的数据对象的值
                                int iDataFormat);      //[in]通讯数据格式（0-HEX格式，1-ASCII格式）

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public delegate void FEISCCB2(int iMessage, int iStatus);
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public delegate void FEISCCB4(IntPtr p, string Msg, int i);
        #endregion
        #region MasterLink

        /// <summary>
        /// Subscribes all handlers inside the constructor path, so they are already wired when
        /// CreateMasterlink later calls AttachMasterlink.
        /// </summary>
        private MasterLink CreateML(string Name, string Type)
        {
            MasterLink ml = new MasterLink(Name, Type, 559, false);

            InitML(ml);
            return ml;
        }

        /// <summary>
        /// Subscribes the nine link events to this window's handlers. Several handlers run UI work
        /// through the Dispatcher because they may be raised off the UI thread.
        /// </summary>
        private void InitML(MasterLink Masterlink)
        {
            Masterlink.Registered += new EventHandler<MLEventArgs>(myML_Registered);
            Masterlink.Connected += new EventHandler<MLEventArgs>(myML_Connected);
            Masterlink.Disconnected += new EventHandler<MLEventArgs>(myML_Disconnected);
            Masterlink.NameChanged += new EventHandler<MLEventArgs>(myML_NameChanged);
            Masterlink.ConnectionClosed += new EventHandler(myML_ConnectionClosed);
            Masterlink.HostChanged += new EventHandler<MLEventArgs>(myML_HostChanged);
            Masterlink.DataReceived += new EventHandler<MLDataReceivedArgs>(myML_DataReceived);
            Masterlink.PresentationStarted += new EventHandler(myML_PresentationStarted);
            Masterlink.PresentationStopped += new EventHandler(myML_PresentationStopped);
        }
        /// <summary>
        /// Mirrors InitML. Removing freshly built delegates works because delegate removal matches
        /// on target object and method, not on the delegate instance.
        /// </summary>
        private void DeinitML(MasterLink Masterlink)
        {
            Masterlink.Registered -= new EventHandler<MLEventArgs>(myML_Registered);
            Masterlink.Connected -= new EventHandler<MLEventArgs>(myML_Connected);
            Masterlink.Disconnected -= new EventHandler<MLEventArgs>(myML_Disconnected);
            Masterlink.NameChanged -= new EventHandler<MLEventArgs>(myML_NameChanged);
            Masterlink.ConnectionClosed -= new EventHandler(myML_ConnectionClosed);
            Masterlink.HostChanged -= new EventHandler<MLEventArgs>(myML_HostChanged);
            Masterlink.DataReceived -= new EventHandler<MLDataReceivedArgs>(myML_DataReceived);
            Masterlink.PresentationStarted -= new EventHandler(myML_PresentationStarted);
            Masterlink.PresentationStopped -= new EventHandler(myML_PresentationStopped);
        }

        private void AppendTraffic(string s)
        {
        }

        /// <summary>
        /// Single outgoing path for every link event. It is called both from the UI thread (command
        /// handlers) and from ReaderThread instances.
        /// </summary>
        public void SendEvent(MasterLink ml, string Event)
        {
            AppendTraffic("<- " + Event);
            ml.SendEvent(Event);
        }
        /// <summary>
        /// Once the link has registered, it connects at once. The sender is the MasterLink that
        /// raised the event.
        /// </summary>
        private void myML_Registered(object sender, MLEventArgs e)
        {
            AppendTraffic("Registered");
            MasterLink ml = sender as MasterLink;
            ml.Connect();
        }

        /// <summary>
        /// DisplayMLConnection changes reader objects shown in ReaderListView, so the update is
        /// queued on the UI thread. A value of 1 marks the link as connected.
        /// </summary>
        private void myML_Connected(object sender, MLEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() => DisplayMLConnection(sender as MasterLink, 1)));
        }

        private void myML_Disconnected(object sender, MLEventArgs e)
        {
            // A disconnect and a closed connection both record -1 for the reader that owns this
            // link.
            Dispatcher.BeginInvoke(new Action(() => DisplayMLConnection(sender as MasterLink, -1)));
        }

        private void myML_ConnectionClosed(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() => DisplayMLConnection(sender as MasterLink, -1)));
        }
        private void myML_NameChanged(object sender, MLEventArgs e)
        {
            AppendTraffic("Name changed to " + e.Data);
        }

        private void myML_HostChanged(object sender, MLEventArgs e)
        {
            AppendTraffic("Host changed to " + e.Data);
        }
        private void myML_PresentationStarted(object sender, EventArgs e)
        {
            AppendTraffic("PresentationStarted");
            // A started presentation minimizes the window.
            Dispatcher.BeginInvoke(new Action(() => this.WindowState = System.Windows.WindowState.Minimized)); //non blocking!
        }

        private void myML_PresentationStopped(object sender, EventArgs e)
        {
            AppendTraffic("PresentationStopped");
        }
        private void myML_DataReceived(object sender, MLEventArgs e)
        {
            AppendTraffic("-> " + e.Data);
        }

        /// <summary>
        /// Declares the command and event syntax that clients can see. Each command is bound to a
        /// handler taking (MasterLink, MLCommandArgs) and returning int; the handlers below return
        /// 0 when they ran and 1 when they rejected the parameters. Parameters are read from
        /// Params[1] upward.
        /// </summary>
        private void MLAddDefaultSyntax(MasterLink ml)
        {
            ml.AddCommand(new MLCommand(null, "GetReaders", "",
            @"Returns all RFID readers with current status", GetReaders));
            ml.AddCommand(new MLCommand(null, "AddData", @"/[STRING]/[STRING]/[STRING]/[STRING]/[STRING]/[STRING]",
            @"Add Data to Table.[nr][STRING1] Use for the Tag ID[nr][STRING2-6] user Data", AddData));
            ml.AddCommand(new MLCommand(null, "UpdateData", @"/[STRING]/[STRING]/[STRING]/[STRING]/[STRING]/[STRING]",
            @"Prameters like ""AddData"". But if value of first parameter already exist the Row will be updated otherwise the Row will be added.", UpdateData));
            ml.AddCommand(new MLCommand(null, "UpdateDataField", @"/[STRING]/[STRING]/[STRING]/[STRING]/[STRING]",
            @"[STRING1] = Column name of the Field that should be replaced (Data1 to Data6)[nr][STRING2] = the new Field value[nr][STRING3] = Column name of a condition value (Data1 to Data6)[nr][STRING4] = Matching value (* will update all)[nr][STRING5] = isEqual, isNotEqual, contains[nr]", UpdateDataField));
            ml.AddCommand(new MLCommand(null, "GetAllDataRows", "",
            @"Gets all Data Rows", GetAllDataRows));
            ml.AddCommand(new MLCommand(null, "GetDataRows", @"/[STRING]/[STRING]/[STRING]",
            @"[STRING1] =  Data1 to Data6 (the Column Name)[nr][STRING2] = Matching value[nr][STRING3] = isEqual, isNotEqual, contains", GetDataRows));
            ml.AddCommand(new MLCommand(null, "ClearDataTable", "",
            "Nothing will be left!", ClearDataTable));
            ml.AddCommand(new MLCommand(null, "DeleteDataRow", "/[STRING]/[STRING]/[STRING]",
            @"[STRING1] = Date or Data1 to Data6 (the Column Name)[nr][STRING2] = Matching value[nr][STRING3] = isEqual, isNotEqual, contains[nr][nr]Example:[nr]DeleteDataRow/""Data2""/""Visitors""/""isEqual""[nr]will delete all Rows with the value ""Visitors"" in Column 2", DeleteDataRow));
            //add events
            ml.AddEvent(new MLEvent(null, "Tag", @"/[STRING]/[BOOL]",
            @"[STRING2] = RFID TAG ID[nr][BOOL] = Tag in/out[nr]This event will be fired when putting a RFID Tag next to a RFID reader"));
            // Sent by ReaderThread for each Tbl_Data row whose Data1 equals the tag that has just
            // arrived.
            ml.AddEvent(new MLEvent(null, "TagData", @"/[STRING]/[STRING]/[STRING]/[STRING]/[STRING]/[STRING]",
             @"[STRING1-6] contains all stored data according to the RFID Tag ID[nr]This event will be fired when putting a RFID Tag next to a RFID reader"));
            ml.AddEvent(new MLEvent(null, "Reader", @"/[STRING]/[STRING]/[STRING]/[BOOL]",
             @"[STRING1] = Name[nr][STRING2] = IP[nr][STRING3] = Port[nr][BOOL] = is connected"));
            ml.AddEvent(new MLEvent(null, "AllDataRows", @"/[INTEGER]/[STRING]/[STRING]/[STRING]/[STRING]/[STRING]/[STRING]/[STRING]",
             @"[INTEGER] = Number[nr][STRING1] = Date/Time of data creation[nr][STRING 2-6] = Data Fields"));
            ml.AddEvent(new MLEvent(null, "AllDataRowsDone", "",
             @"GetAllDataRows query finished"));
            ml.AddEvent(new MLEvent(null, "DataRows", @"/[STRING]/[STRING]/[STRING]/[STRING]/[STRING]/[STRING]/[STRING]",
             @"[STRING1] = Date/Time of data creation[nr][STRING 2-7] = Data Fields"));
            ml.AddEvent(new MLEvent(null, "DataRowsDone", "",
             @"End of DataRows"));
            // The Done events after write commands carry the row count that ExecuteNonQuery
            // returned, so 0 means nothing matched.
            ml.AddEvent(new MLEvent(null, "AddDataDone", "[INTEGER]",
             @"Count of Rows that have been added"));
            ml.AddEvent(new MLEvent(null, "UpdateDataDone", "[INTEGER]",
             @"Count of Rows that have been added"));
            ml.AddEvent(new MLEvent(null, "UpdateDataFieldDone", "[INTEGER]",
             @"Count of Rows that have been added"));
            ml.AddEvent(new MLEvent(null, "DeleteDataDone", "[INTEGER]",
             @"Count of Rows that have been deleted"));
            ml.AddEvent(new MLEvent(null, "Nack", @"/[STRING]/[STRING]",
             @"[STRING1] = Command name[nr][STRING2] = Error message"));
        }

        /// <summary>
        /// The reader collection, also the ItemsSource of ReaderListView. The button handlers rely
        /// on its order matching the list view's SelectedIndex. It is enumerated both on the UI
        /// thread and in GetReaders.
        /// </summary>
        RFIDReaderList RFIDReaders = new RFIDReaderList();
        #endregion

        /// <summary>
        /// Reconnect timer. It is started in Window_Loaded and paused while a reader is being
        /// added.
        /// </summary>
        DispatcherTimer ConnectionTimer;

        /// <summary>
        /// Whitelist of column names that may be concatenated into SQL text. Values themselves
        /// always go in as parameters.
        /// </summary>
        private static readonly string[] DataColumns = { "Date", "Data1", "Data2", "Data3", "Data4", "Data5", "Data6" };

        /// <summary>
        /// The timer is only configured here. It starts after Window_Loaded has filled RFIDReaders.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            ConnectionTimer = new DispatcherTimer();
            ConnectionTimer.Tick += ConnectionTimer_Tick;
            ConnectionTimer.Interval = new TimeSpan(0, 0, 60);
        }
        #region PureFunctions
        /// <summary>
        /// Sends one Reader event per configured reader and nothing else, with no Done event.
        /// Handle, IP and port are copied with a synchronous Dispatcher.Invoke because
        /// ConnectThread and ReaderThread write them on the UI thread. The connected flag is
        /// "FALSE" only for a negative handle, for example -1 after a failure or delete, and "TRUE"
        /// otherwise.
        /// </summary>
        private int GetReaders(MasterLink sender, MLCommandArgs Params)
        {
            foreach (RFIDReader rd in RFIDReaders)
            {
                string IsConnected = "TRUE";
                string ip = "";
                int ReaderHandle=0;
                int port = 0;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    ReaderHandle = rd.ReaderHandle;
                    ip = rd.IP;
                    port = rd.Port;
                }));
                if (ReaderHandle < 0)
                {
                    IsConnected = "FALSE";
                }
                SendEvent(sender, "Reader/" + Slash.QSlash(rd.MLName) + "/" + Slash.QSlash(ip) + "/" + Slash.QSlash(port.ToString()) + "/" + IsConnected);
            }
            return 0;
        }
        /// <summary>
        /// Deletes every Tbl_Data row. A Nack goes out only when ExecuteNonQuery returns a negative
        /// value, and no Done event is sent on success.
        /// </summary>
        private int ClearDataTable(MasterLink sender, MLCommandArgs Params)
        {
            using (SqlCeConnection conn = new SqlCeConnection(Properties.Settings.Default.jalneLor_DBConnectionString))
            {
                conn.Open();
                using (SqlCeCommand command = new SqlCeCommand("DELETE FROM Tbl_Data", conn))
                {
                    if (command.ExecuteNonQuery() < 0)
                    {
                        SendEvent(sender, "Nack/\"ClearDataTable\"/\"SQL error\"");
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// Case-insensitive check against DataColumns, so "data3" passes but "Data7" and null fail.
        /// "Date" is also accepted.
        /// </summary>
        private Boolean IsDataColumn(string column)
        {
            return column != null && DataColumns.Contains(column, StringComparer.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Maps a match keyword to an SQL operator and a wildcard affix, comparing
        /// case-insensitively after QDeSlash. For example, "contains" gives " LIKE " and "%", so a
        /// value "abc" is later sent as "%abc%", while "isNotEqual" gives "!=" and no affix. Any
        /// other text returns false and leaves "=" and "".
        /// </summary>
        private Boolean GetWhereComparer(string param, out string equal, out string like)
        {
            Boolean found = false;
            equal = "=";
            like = "";
            if (Slash.QDeSlash(param).ToLower() == "isequal")
            {
                equal = "=";
                found = true;
            }
            else
            if (Slash.QDeSlash(param).ToLower() == "isnotequal")
            {
                equal = "!=";
                found = true;
            }
            else
            if (Slash.QDeSlash(param).ToLower() == "contains")
            {
                equal = " LIKE ";
                found = true;
                like = "%";
            }
            return found;
        }
        private int DeleteDataRow(MasterLink sender, MLCommandArgs Params)
        {
            string equal;
            string like;
            if (!GetWhereComparer(Params[3], out equal, out like))
            {
                SendEvent(sender, "Nack/\"DeleteDataRow\"/\"wrong match string\"");
                return 1;
            }
            string column = Slash.QDeSlash(Params[1]);
            if (!IsDataColumn(column))
            {
                SendEvent(sender, "Nack/\"DeleteDataRow\"/\"wrong column name\"");
                return 1;
            }

            // Only the whitelisted column and the fixed operator are pasted into the text. The
            // user value stays in @Value.
            string query = "DELETE FROM Tbl_Data WHERE " + column + equal + "@Value";

            using (SqlCeConnection conn = new SqlCeConnection(Properties.Settings.Default.jalneLor_DBConnectionString))
            {
                conn.Open();
                using (SqlCeCommand command = new SqlCeCommand(query, conn))
                {
                    command.Parameters.AddWithValue("@Value", like + Slash.QDeSlash(Params[2]) + like);
                    int count = command.ExecuteNonQuery();
                    if (count < 0)
                    {
                        SendEvent(sender, "Nack/\"DeleteDataRow\"/\"can not delete\"");
                    }
                    else
                    {
                        SendEvent(sender, "DeleteDataDone/" + count);
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// Inserts one row with the current time in Date and Params[1] to Params[6] in Data1 to
        /// Data6. The row count is reported even if it is 0. UpdateData also calls this with its
        /// own parameters.
        /// </summary>
        private int AddData(MasterLink sender, MLCommandArgs Params)
        {
            using (SqlCeConnection conn = new SqlCeConnection(Properties.Settings.Default.jalneLor_DBConnectionString))
            {
                conn.Open();
                using (SqlCeCommand command = new SqlCeCommand("INSERT into Tbl_Data(Date, Data1, Data2, Data3, Data4, Data5, Data6) values (@Val0, @Val1, @Val2, @Val3, @Val4, @Val5, @Val6)", conn))
                {
                    command.Parameters.AddWithValue("@Val0", DateTime.Now);
                    command.Parameters.AddWithValue("@Val1", Slash.QDeSlash(Params[1]));
                    command.Parameters.AddWithValue("@Val2", Slash.QDeSlash(Params[2]));
                    command.Parameters.AddWithValue("@Val3", Slash.QDeSlash(Params[3]));
                    command.Parameters.AddWithValue("@Val4", Slash.QDeSlash(Params[4]));
                    command.Parameters.AddWithValue("@Val5", Slash.QDeSlash(Params[5]));
                    command.Parameters.AddWithValue("@Val6", Slash.QDeSlash(Params[6]));
                    command.CommandType = System.Data.CommandType.Text;
                    int count = command.ExecuteNonQuery();
                    SendEvent(sender, "AddDataDone/" + count.ToString());
                }
            }
            return 0;
        }
        /// <summary>
        /// Upsert keyed on Data1 = Params[1]. Every row with that Data1 gets the new Data2 to Data6
        /// and a fresh Date. When no row matches, the client first receives "UpdateDataDone/0" and
        /// then, from the fallback AddData call, "AddDataDone/1".
        /// </summary>
        private int UpdateData(MasterLink sender, MLCommandArgs Params)
        {

            using (SqlCeConnection conn = new SqlCeConnection(Properties.Settings.Default.jalneLor_DBConnectionString))
            {
                conn.Open();
                using (SqlCeCommand command = new SqlCeCommand("UPDATE Tbl_Data SET Date=@Val0, Data2=@Val2, Data3=@Val3, Data4=@Val4, Data5=@Val5, Data6=@Val6 WHERE Data1=@Val1", conn))
                {
                    command.Parameters.AddWithValue("@Val0", DateTime.Now);
                    command.Parameters.AddWithValue("@Val1", Slash.QDeSlash(Params[1]));
                    command.Parameters.AddWithValue("@Val2", Slash.QDeSlash(Params[2]));
                    command.Parameters.AddWithValue("@Val3", Slash.QDeSlash(Params[3]));
                    command.Parameters.AddWithValue("@Val4", Slash.QDeSlash(Params[4]));
                    command.Parameters.AddWithValue("@Val5", Slash.QDeSlash(Params[5]));
                    command.Parameters.AddWithValue("@Val6", Slash.QDeSlash(Params[6]));
                    command.CommandType = System.Data.CommandType.Text;
                    int count = command.ExecuteNonQuery();
                    SendEvent(sender, "UpdateDataDone/" + count.ToString());
                    if (count == 0)//Wenn nichts upgedated wurde -> add
                    {
                        AddData(sender, Params);
                    }
                }
            }
            return 0;
        }
        private int UpdateDataField(MasterLink sender, MLCommandArgs Params)
        {
            string equal = "";
            string like = "";
            string query;
            string column = Slash.QDeSlash(Params[1]);
            if (!IsDataColumn(column))
            {
                return 1;
            }

            if (Slash.QDeSlash(Params[4]) == "*")
            {
                query = "UPDATE Tbl_Data SET " + column + "=@NewValue";
            }
            else
            {
                if (!GetWhereComparer(Params[5], out equal, out like))
                {
                    return 1;
                }
                string conditionColumn = Slash.QDeSlash(Params[3]);
                if (!IsDataColumn(conditionColumn))
                {
                    return 1;
                }
                query = "UPDATE Tbl_Data SET " + column + "=@NewValue WHERE " + conditionColumn + equal + "@Value";
            }

            using (SqlCeConnection conn = new SqlCeConnection(Properties.Settings.Default.jalneLor_DBConnectionString))
            {
                conn.Open();
                using (SqlCeCommand command = new SqlCeCommand(query, conn))
                {
                    command.Parameters.AddWithValue("@NewValue", Slash.QDeSlash(Params[2]));
                    // @Value is bound only when the WHERE branch built the query. "@NewValue" does
                    // not contain the substring "@Value", so this check separates the two cases.
                    if (query.Contains("@Value"))
                    {
                        command.Parameters.AddWithValue("@Value", like + Slash.QDeSlash(Params[4]) + like);
                    }
                    int count = command.ExecuteNonQuery();
                    SendEvent(sender, "UpdateDataFieldDone/" + count.ToString());
                }
            }
            return 0;
        }
        /// <summary>
        /// Streams the whole table as AllDataRows events numbered from 1, then sends
        /// AllDataRowsDone, so an empty table produces only the Done event. Each field is converted
        /// with ToString and passed through Slash.QSlash before being joined with "/".
        /// </summary>
        private int GetAllDataRows(MasterLink sender, MLCommandArgs Params)
        {
            using (SqlCeConnection conn = new SqlCeConnection(Properties.Settings.Default.jalneLor_DBConnectionString))
            {
                conn.Open();
                using (SqlCeCommand command = new SqlCeCommand("SELECT * FROM Tbl_Data", conn))
                {
                    SqlCeDataReader dr = command.ExecuteReader();
                    int cnt = 0;
                    while (dr.Read())
                    {
                        SendEvent(sender, "AllDataRows/" + (++cnt).ToString() + "/" + Slash.QSlash(dr["Date"].ToString()) + "/" + Slash.QSlash(dr["Data1"].ToString()) + "/" + Slash.QSlash(dr["Data2"].ToString()) + "/" + Slash.QSlash(dr["Data3"].ToString()) + "/" + Slash.QSlash(dr["Data4"].ToString()) + "/" + Slash.QSlash(dr["Data5"].ToString()) + "/" + Slash.QSlash(dr["Data6"].ToString()));
                    }
                    SendEvent(sender, "AllDataRowsDone");
                    dr.Close();
                }
            }
            return 0;
        }

        /// <summary>
        /// Same validation and WHERE building as DeleteDataRow, but a bad keyword or column returns
        /// 1 without a Nack. Matching rows are sent as DataRows events without a running number,
        /// followed by DataRowsDone.
        /// </summary>
        private int GetDataRows(MasterLink sender, MLCommandArgs Params)
        {
            string equal;
            string like;
            if (!GetWhereComparer(Params[3], out equal, out like))
            {
                return 1;
            }
            string column = Slash.QDeSlash(Params[1]);
            if (!IsDataColumn(column))
            {
                return 1;
            }
            string query = "SELECT * FROM Tbl_Data WHERE " + column + equal + "@Value";

            using (SqlCeConnection conn = new SqlCeConnection(Properties.Settings.Default.jalneLor_DBConnectionString))
            {
                conn.Open();
                using (SqlCeCommand command = new SqlCeCommand(query, conn))
                {
                    command.Parameters.AddWithValue("@Value", like + Slash.QDeSlash(Params[2]) + like);
                    SqlCeDataReader dr = command.ExecuteReader();
                    while (dr.Read())
                    {
                        SendEvent(sender, "DataRows/" + Slash.QSlash(dr["Date"].ToString()) + "/" + Slash.QSlash(dr["Data1"].ToString()) + "/" + Slash.QSlash(dr["Data2"].ToString()) + "/" + Slash.QSlash(dr["Data3"].ToString()) + "/" + Slash.QSlash(dr["Data4"].ToString()) + "/" + Slash.QSlash(dr["Data5"].ToString()) + "/" + Slash.QSlash(dr["Data6"].ToString()));
                    }
                    dr.Close();
                    SendEvent(sender, "DataRowsDone");
                }
            }
            return 0;
        }

        private int SetButtonLED(MasterLink sender, MLCommandArgs Params)
        {
            return 0;
        }
        #endregion
        #region X-Window Handler 
        /// <summary>
        /// The delete button stays hidden until a row is selected. Readers are read from
        /// Tbl_Readers by column position: 1 is IP, 2 is port, 3 is the link name, matching the
        /// (IP, port, name) order used in B_AddReader_Click. Each reader gets its link before the
        /// list is bound. Connection attempts start right away rather than waiting for the first 60
        /// second tick.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            B_DeleteReader.Visibility = Visibility.Hidden;

            #region DataBase
            using (SqlCeConnection conn = new SqlCeConnection(Properties.Settings.Default.jalneLor_DBConnectionString))
            {
                conn.Open();
                using (SqlCeCommand command = new SqlCeCommand("SELECT * FROM Tbl_Readers", conn))
                {
                    SqlCeDataReader dr = command.ExecuteReader();
                    while (dr.Read())
                    {
                        RFIDReader rd = new RFIDReader(dr.GetString(1), dr.GetInt32(2), dr.GetString(3));
                        RFIDReaders.Add(rd);
                        CreateMasterlink(rd);
                    }
                }
                conn.Close();
            }

            #endregion
            ReaderListView.ItemsSource = RFIDReaders;

            this.Create_RFID_Readers();
            ConnectionTimer.Start();

        }
        /// <summary>
        /// Order matters: the link is created with its handlers subscribed, then given its command
        /// and event syntax, and only then attached.
        /// </summary>
        public void CreateMasterlink(RFIDReader rd)
        {
            rd.MLConnect = CreateML(rd.MLName, "jalneLor v1.0");
             MLAddDefaultSyntax(rd.MLConnect);
            rd.MLConnect.AttachMasterlink();
        }

        /// <summary>
        /// For each reader, the stop flag is set and the read thread joined, so polling has ended
        /// before its port and reader handles are released. The handles are then set to -1 and the
        /// link is detached.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            foreach (RFIDReader rd in RFIDReaders)
            {
                rd.StopRdrThread = true;
                if (rd.readThread != null)
                {
                    rd.readThread.Join();
                }
                if (rd.PortHandle > 0)
                {
                    FETCP_DisConnect(rd.PortHandle);
                }
                if (rd.ReaderHandle > 0)
                {
                    FEISC_DeleteReader(rd.ReaderHandle);
                }
                rd.ReaderHandle = -1;
                rd.PortHandle = -1;

                if (rd.MLConnect != null)
                {
                    rd.MLConnect.DetachMasterlink();
                }
            }
        }
        /// <summary>
        /// Every 60 seconds, retries any reader whose PortHandle is still negative.
        /// </summary>
        private void ConnectionTimer_Tick(object sender, EventArgs e)
        {
            this.Create_RFID_Readers();
        }
        #endregion
        /// <summary>
        /// A reader counts as disconnected while PortHandle &lt; 0. Each attempt runs on its own
        /// background thread, because FETCP_Connect is a blocking native call and background
        /// threads do not keep the process alive.
        /// </summary>
        private void Create_RFID_Readers()
        {
            foreach (RFIDReader rd in RFIDReaders)
            {
                if (rd.PortHandle < 0)
                {
                    rd.connectThread = new Thread(ConnectThread);
                    rd.connectThread.IsBackground = true;
                    rd.connectThread.Start(rd);
                }
            }
        }

        /// <summary>
        /// IP and port are copied on the UI thread first. The handles are stored only when both
        /// FETCP_Connect and FEISC_NewReader return positive values, so after any failure
        /// PortHandle stays negative and the next timer tick retries. On success the handles are
        /// stored synchronously before ReaderThread starts, so the new thread reads the fresh
        /// ReaderHandle.
        /// </summary>
        private void ConnectThread(object state)
        {
            RFIDReader rd = ((RFIDReader)state);
            int PortHandle = -1;
            int ReaderHandle = -1;
            string IP="";
            int Port=1;
            this.Dispatcher.Invoke(new Action(() =>
            {
                IP = rd.IP;
                Port=rd.Port;
            }));
            PortHandle = FETCP_Connect(IP, Port);
            if (PortHandle > 0)
            {
                // connection sucessfull
                ReaderHandle = FEISC_NewReader(PortHandle);

                if (ReaderHandle > 0)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // New reader handles received
                        rd.ReaderHandle = ReaderHandle;
                        rd.PortHandle = PortHandle;
                    }));
                    // The flag is cleared before the new loop starts, since an earlier error, a
                    // delete or shutdown may have left it true.
                    rd.StopRdrThread = false;
                    rd.readThread = new Thread(ReaderThread);
                    rd.readThread.Start(rd);
                }
            }
        }

        /// <summary>
        /// Poll loop for one reader. Example trace: a tag is read (code 0) while firstTag is true,
        /// so "Tag/id/TRUE" goes out, then one TagData event for each Tbl_Data row with Data1 equal
        /// to the id, and AskCounter resets to 0. Later code 1 responses raise AskCounter from 0 to
        /// 1 and from 1 to 2. The third consecutive 1 sees AskCounter 2 &gt; 1 and sends
        /// "Tag/id/FALSE", so a single missed read does not produce an out/in pair. A different tag
        /// read before that out event only replaces oldTAG, and no new TRUE event fires.
        /// </summary>
        private void ReaderThread(object state)
        {
            RFIDReader rd = ((RFIDReader)state);
            int ReaderHandle = 0;
            this.Dispatcher.Invoke(new Action(() =>
            {
                ReaderHandle = rd.ReaderHandle;
            }));
            string oldTAG = "";
            int AskCounter = 0;
            Boolean firstTag = true;
            while (!rd.StopRdrThread)
            {
                int RspLen;
                StringBuilder Tag = new StringBuilder(256);
                // The response buffer is rebuilt each pass with capacity 256. With code 0 its text
                // becomes the tag id.
                int retCode = FEISC_0xB0_ISOCmd(ReaderHandle, 0xFF, "0100", 4, Tag, out RspLen, 1);
                if (retCode == 1)
                {
                    // Tag gone

                    //damit der ML-Event nachkommt
                    if ((AskCounter > 1) && (!firstTag))
                    {
                        SendEvent(rd.MLConnect, "Tag/" + Slash.QSlash(oldTAG) + "/FALSE");
                        firstTag = true;
                    }
                    AskCounter++;
                }
                else
                {
                    if (retCode == 0)
                    {
                        // Non-blocking update of the last access time shown for this reader.
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // Received current card serial number
                            rd.AccessTime = DateTime.Now.ToLongTimeString();
                        }));
                        oldTAG = Tag.ToString();
                        if (firstTag)
                        {
                            SendEvent(rd.MLConnect, "Tag/" + Slash.QSlash(oldTAG) + "/TRUE");
                            firstTag = false;
                            using (SqlCeConnection conn = new SqlCeConnection(Properties.Settings.Default.jalneLor_DBConnectionString))
                            {
                                conn.Open();
                                using (SqlCeCommand command = new SqlCeCommand("SELECT * FROM Tbl_Data WHERE Data1=@Tag", conn))
                                {
                                    command.Parameters.AddWithValue("@Tag", oldTAG);
                                    SqlCeDataReader dr = command.ExecuteReader();                          
                                    // The row loop also stops when a stop is requested mid-query.
                                    // Events are skipped if the reader has no link.
                                    while (dr.Read() && !rd.StopRdrThread)
                                    {
                                        if (rd.MLConnect != null)
                                        {
                                            SendEvent(rd.MLConnect, "TagData/" + Slash.QSlash(dr["Data1"].ToString()) + "/" + Slash.QSlash(dr["Data2"].ToString()) + "/" + Slash.QSlash(dr["Data3"].ToString()) + "/" + Slash.QSlash(dr["Data4"].ToString()) + "/" + Slash.QSlash(dr["Data5"].ToString()) + "/" + Slash.QSlash(dr["Data6"].ToString()));
                                        }
                                    }
                                    dr.Close();
                                }
                            }
                        }
                        AskCounter = 0;
                    }
                    else
                    {
                        // On a negative code, cleanup is queued on the UI thread. It releases the
                        // handles only if rd.ReaderHandle is still the one this thread was started
                        // with, so a newer connection is left alone. The -1 values then let the
                        // timer reconnect.
                        if (retCode < 0)
                        {
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                if (rd.ReaderHandle == ReaderHandle)
                                {
                                    FEISC_DeleteReader(ReaderHandle);
                                    if (rd.PortHandle > 0)
                                    {
                                        FETCP_DisConnect(rd.PortHandle);
                                    }
                                    rd.ReaderHandle = -1;
                                    rd.PortHandle = -1;
                                }
                            }));
                            // Set on this thread so the loop ends right after this pass, without
                            // waiting for the queued cleanup.
                            rd.StopRdrThread = true;
                        }
                    }
                }
            }
        }

        private void B_Connect_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Checks run in this order: port 1 to 50000 (unparsable text leaves 0 and is rejected, as
        /// is "70000"), IP format, name characters, then a unique name and a unique IP using exact
        /// string matching. The timer is stopped so a tick cannot start connect threads while the
        /// reader is being inserted. The reader is added to the list and linked only if the INSERT
        /// affected a row, and a connect attempt then runs immediately.
        /// </summary>
        private void B_AddReader_Click(object sender, RoutedEventArgs e)
        {
            int Port = -1;
            int.TryParse(TB_Port.Text, out Port);
            if (Port < 1 || Port > 50000)
            {
                MessageBox.Show("Port must be a number bitween 1 and 50000");
                return;
            }
            if (!(IsIP(TB_IP.Text)))
            {
                MessageBox.Show(TB_IP.Text + " is not a valid IP Address.");
                return;
            }
            if (Validate.Has_Invalid_Char(TB_ID.Text)!=0)
            {
                MessageBox.Show(TB_ID.Text + " is not a valid Name\n\rDon't use Space and other special characters");
                return;
            }
            RFIDReader rd = (RFIDReader)RFIDReaders.FirstOrDefault(name => name.MLName == TB_ID.Text);
            if (rd != null)
            {
                MessageBox.Show("The Name - " + TB_ID.Text + " - is already in use");
                return;
            }
            rd = (RFIDReader)RFIDReaders.FirstOrDefault(name => name.IP == TB_IP.Text);
            if (rd != null)
            {
                MessageBox.Show("The IP address - " + TB_IP.Text + " - is already in use");
                return;
            }
            ConnectionTimer.Stop();
            using (SqlCeConnection conn = new SqlCeConnection(Properties.Settings.Default.jalneLor_DBConnectionString))
            {
                conn.Open();
                using (SqlCeCommand command = new SqlCeCommand("INSERT into Tbl_Readers(IP, Port, MLName) values (@Val1, @Val2, @Val3)", conn))
                {
                    command.Parameters.AddWithValue("@Val1", TB_IP.Text);
                    command.Parameters.AddWithValue("@Val2", TB_Port.Text);
                    command.Parameters.AddWithValue("@Val3", TB_ID.Text);
                    command.CommandType = System.Data.CommandType.Text;
                    if (command.ExecuteNonQuery()>0)
                    {
                        rd = new RFIDReader(TB_IP.Text,Port,TB_ID.Text);
                        RFIDReaders.Add(rd);
                        this.CreateMasterlink(rd);
                    }
                }
            }
            this.Create_RFID_Readers();
            ConnectionTimer.Start();
        }

        private Boolean IsIP(string IP)
        {
            return Regex.IsMatch(IP, @"\b((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$\b");
        }
        /// <summary>
        /// The selected index is used directly as an index into RFIDReaders. The reader is torn
        /// down in the same order as on window close (stop, join, release handles, detach) before
        /// its Tbl_Readers row is deleted by link name and the reader is removed from the list.
        /// </summary>
        private void B_DeleteReader_Click(object sender, RoutedEventArgs e)
        {
            if (ReaderListView.SelectedIndex < 0)
            {
                return;
            }
            RFIDReader rd = this.RFIDReaders[ReaderListView.SelectedIndex];
            rd.StopRdrThread = true;
            if (rd.readThread != null)
            {
                rd.readThread.Join();
            }
            if (rd.PortHandle > 0)
            {
                FETCP_DisConnect(rd.PortHandle);
            }
            if (rd.ReaderHandle > 0)
            {
                FEISC_DeleteReader(rd.ReaderHandle);
            }
            rd.ReaderHandle = -1;
            rd.PortHandle = -1;

            if (rd.MLConnect != null)
            {
                rd.MLConnect.DetachMasterlink();
            }
            using (SqlCeConnection conn = new SqlCeConnection(Properties.Settings.Default.jalneLor_DBConnectionString))
            {
                conn.Open();
                using (SqlCeCommand command = new SqlCeCommand("DELETE FROM Tbl_Readers WHERE MLName=@Name", conn))
                {
                    command.Parameters.AddWithValue("@Name", rd.MLName);
                    command.ExecuteNonQuery();
                }
            }
            RFIDReaders.Remove(rd);
        }

        /// <summary>
        /// A selection of -1, for example after a removal, returns early and leaves the text boxes
        /// as they were. Otherwise the selected reader's values are copied into the boxes and the
        /// delete button is shown.
        /// </summary>
        private void ReaderListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ReaderListView.SelectedIndex < 0)
            {
                return;
            }
            RFIDReader rd = this.RFIDReaders[ReaderListView.SelectedIndex];
            B_DeleteReader.Visibility = Visibility.Visible;
            TB_IP.Text = rd.IP;
            TB_Port.Text = rd.Port.ToString();
            TB_ID.Text = rd.MLName;
        }
        /// <summary>
        /// Finds the reader that owns this link by reference. A link that belongs to no reader is
        /// ignored. The connect value is stored as given: 1 from Connected, -1 from Disconnected or
        /// ConnectionClosed.
        /// </summary>
        public void DisplayMLConnection(MasterLink ml, int connect)
        {
            RFIDReader rd = (RFIDReader)RFIDReaders.FirstOrDefault(name => name.MLConnect == ml);
            if (rd != null)
            {
                rd.isConnected = connect;
            }
        }
    }
}
