/*
 * Keeps a WebSocket link to the queue server, speaks each call announcement, and on a matching
 * request polls an ID card reader and sends the card data back. The constructor reads the server
 * address, area and MAC from an ini file and calls connect, which wires the socket events and a
 * heartbeat timer. Incoming messages pass through messageDeal to either speech or readIdCardTask.
 * Background threads never touch the window: writeInfo queues log lines that a 500 ms UI timer
 * drains into the text box. lastHeartBeat is the shared liveness clock, refreshed by every
 * received message and checked by heartBeat to choose between sending and reconnecting.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using WebSocketSharp;
using Newtonsoft.Json.Linq;
using System.Speech.Synthesis;

namespace QueueCallerClient
{
    /// <summary>
    /// Tray window that owns the socket, the heartbeat timer and the card-reading task; it starts
    /// hidden and only shows the log when the tray icon is left-clicked.
    /// </summary>
    public class Form1 : Form
    {
        /// <summary>
        /// Static, so it is shared by every instance; readIdCardTask cancels the running card read
        /// through it before starting a new one.
        /// </summary>
        private static CancellationTokenSource tokenSource = null;
        /// <summary>
        /// Log hand-off between threads: writeInfo enqueues from socket, timer and task threads,
        /// and timer1_Tick_1 dequeues on the UI thread.
        /// </summary>
        public static ConcurrentQueue<string> infoList = new ConcurrentQueue<string>();

        /// <summary>
        /// Sent in every heartbeat so the server can tell which area this client serves.
        /// </summary>
        private string windowArea = "";
        private string wsServer = "";
        /// <summary>
        /// Compared with the macAddress of each read-id-card-request, and echoed in every
        /// read-id-card-response.
        /// </summary>
        private string mac = "";

        private WebSocket ws = null;

        /// <summary>
        /// Fires heartBeat on a thread-pool thread, not the UI thread.
        /// </summary>
        public System.Threading.Timer heartTimer;

        /// <summary>
        /// Seconds between heartbeats; three intervals (30000 ms at the value 10) without any
        /// message count as a lost connection.
        /// </summary>
        private int heartInterval = 10;

        private List<Task> tasks = new List<Task>();
        /// <summary>
        /// Set on open and on every received message; heartBeat and the OnError handler measure
        /// silence from it.
        /// </summary>
        private DateTime lastHeartBeat = DateTime.Now;

        private IContainer components = null;
        private NotifyIcon notifyIcon1;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem 退出ToolStripMenuItem;
        private RichTextBox richTextBox1;
        private System.Windows.Forms.Timer timer1;

        public Form1() {
            InitializeComponent();            
            // The path is built from the process's current directory, so the ini file has to sit
            // in whatever directory the client is started from.
            string iniFile = System.IO.Directory.GetCurrentDirectory() + @"\callerClient.ini";
            INIUtil ini = new INIUtil(iniFile);
            windowArea = ini.ReadValue("windowArea", "大厅系统");
            wsServer = ini.ReadValue("wsServer", "大厅系统");
            mac = ini.ReadValue("macAddress", "大厅系统");

            // Runs before the form is shown, so the socket may already be open when the window
            // first appears.
            connect();

        }


        private void timer1_Tick(object sender, EventArgs e)
        {
        }

        private void Form1_Load(object sender, EventArgs e)
        {
        }

        private void connect()
        {
            // initial websocket
            ws = new WebSocket(wsServer+ "voice");            
            // First tick after 10000 ms, then every heartInterval * 1000 = 10000 ms.
            heartTimer = new System.Threading.Timer((obj) => heartBeat(), null, 10000, heartInterval * 1000); 
            // Resets the liveness clock and moves the next heartbeat to 1 ms from now, so a fresh
            // or reopened connection announces the client at once.
            ws.OnOpen += (obj, evt) => {
                
                writeInfo("成功连接到服务器");
                lastHeartBeat = DateTime.Now;
                heartTimer.Change(1, heartInterval * 1000);
            };

            ws.OnMessage += (obj, evt) =>
            {
                // Any message counts as proof of life, including the server's heartbeat replies.
                lastHeartBeat = DateTime.Now;
                try
                {
                    // Messages that are not valid JSON throw here and are dropped by the catch
                    // below.
                    JObject json = JObject.Parse(evt.Data);
                    string type = json.GetValue("type") == null ? "" : json.GetValue("type").ToString();
                    // Heartbeat replies have already refreshed lastHeartBeat, so nothing else is
                    // done with them.
                    if (type.Equals("heartBeat")) return;
                    messageDeal(json);
                }
                catch (Exception ex)
                {
                }               
            };
            ws.OnError += (object sender, ErrorEventArgs e) =>
            {
                // DateDiff returns milliseconds, so this compares milliseconds with 10 * 1000 * 3
                // = 30000; after that much silence the error is not logged, as heartBeat is
                // already reconnecting.
                double milliseconds = DateDiff(lastHeartBeat, DateTime.Now);
                if (milliseconds > (heartInterval*1000 * 3))
                {
                   
                    return;
                }
             
                writeInfo("网络连接故障....");
            };

            // Every handler is attached before this call, so none misses the opening or the first
            // messages.
            ws.Connect();
        }
        /// <summary>
        /// Dispatches on the "message" field: "call" is spoken, "read-id-card-request" may start a
        /// card read, and every other value, including read-id-card-response, is ignored.
        /// </summary>
        private void messageDeal(JObject msg)
        {
            string tag = msg.GetValue("message") == null ? "" : msg.GetValue("message").ToString();
            switch (tag) {
                case "call":
                    try {
                        string serialNo = msg.GetValue("serialNo") == null ? "" : msg.GetValue("serialNo").ToString();
                        string windowNum = msg.GetValue("windowNum") == null ? "" : msg.GetValue("windowNum").ToString();
                        // Hyphens are removed before speaking, e.g. "A-012" becomes "A012".
                        serialNo = serialNo.Replace("-", "");
                        string txt = "请" + serialNo + "号，到" + windowNum + "号窗口办理业务";
                        // The sentence is built first, but nothing is spoken unless both the
                        // number and the counter are present.
                        if (String.IsNullOrEmpty(serialNo) || String.IsNullOrEmpty(windowNum)) return;
                        SpeechSynthesizer synth = new SpeechSynthesizer();
                        // A rate of -3 on the synthesizer's -10 to 10 scale speaks slower than the
                        // default of 0.
                        synth.Rate = -3;
                        // Speak is synchronous, so this handler does not return until the whole
                        // sentence has been spoken.
                        synth.Speak(txt);
                        synth.Dispose();
                    }
                    catch (Exception err) {

                    }
                    break;
                case "read-id-card-request":
                    // This local mac comes from the request and hides the field; this.mac below is
                    // the configured value.
                    string mac = msg.GetValue("macAddress") == null ? "" : msg.GetValue("macAddress").ToString(); 
                    string rand = msg.GetValue("rand") == null ? "" : msg.GetValue("rand").ToString();
                    writeInfo("收到读卡请求 rand " + rand + " mac " + mac);
                    // Only the client whose configured MAC matches the request's MAC reads a card;
                    // every other client just logs the request.
                    if (mac.Equals(this.mac))
                    {
                        readIdCardTask(rand);
                    }

                    break;
                case "read-id-card-response":
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Starts one background read of up to 120000 ms on reader port 1001 and replaces any read
        /// already running, so at most one task polls the reader at a time. The rand value is
        /// echoed in the reply so the server can match it to its request.
        /// </summary>
        private void readIdCardTask(string random)
        {
            // Cancels the previous read and waits until it has ended and closed the port before
            // the new token source replaces the old one.
            if (tasks.Count > 0) {
                tokenSource.Cancel();
                Task.WaitAny(tasks.ToArray());
                tasks.Clear();
            }

            tokenSource = new CancellationTokenSource();

            CancellationToken token = tokenSource.Token;
            
            tasks.Add(Task.Factory.StartNew(() =>
            {
                SynjonesReader.IDCardData idData = new SynjonesReader.IDCardData();   
                int iDevice=0;
                // findCardReader reports ports above 1000 as USB, so this fixed port lies in the
                // USB range.
                int iPort = 1001;
                byte[] pucIIN = new byte[4];
                byte[] pucSN = new byte[8];
                idData.IDCardNo = "";
                byte[] fileName = new byte[255];
                SynjonesReader.ReadCardAPI.Syn_SetPhotoPath(1, ref fileName);
                setupDataFormat(1);
                // A return of 0 means the port opened; on any other value the task ends without
                // sending anything.
                iDevice = SynjonesReader.ReadCardAPI.Syn_OpenPort(iPort);
                if (iDevice == 0)
                {
                    DateTime startTime = DateTime.Now;
                    int elapsed = (int)(DateTime.Now - startTime).TotalMilliseconds;
                    while (elapsed < 120000)
                    {

                        // Checked once per pass: the port is closed first, then
                        // ThrowIfCancellationRequested ends the task with an
                        // OperationCanceledException.
                        if (token.IsCancellationRequested)
                        {
                            SynjonesReader.ReadCardAPI.Syn_ClosePort(iPort);
                            token.ThrowIfCancellationRequested();
                        }
                        // elapsed is refreshed at the top of each pass, so the 120000 ms check uses
                        // the time of the previous pass.
                        elapsed = (int)(DateTime.Now - startTime).TotalMilliseconds;
                        
                        iDevice = SynjonesReader.ReadCardAPI.Syn_StartFindIDCard(iPort, ref pucIIN, 0);
                        if (iDevice == 0)
                        {
                            iDevice = SynjonesReader.ReadCardAPI.Syn_SelectIDCard(iPort, ref pucSN, 0);
                        }
                        else
                        {
                            // When no card is found, continue skips the 20 ms pause, so the reader
                            // is polled back to back until a card appears or time runs out.
                            continue;
                        }
                        Thread.Sleep(20);
                        if (iDevice == 0)
                        {
                            iDevice = SynjonesReader.ReadCardAPI.Syn_ReadMsg(iPort, 0, ref idData);
                            // Both 0 and 1 from Syn_ReadMsg are taken as a successful read.
                            if ((iDevice == 0) || (iDevice == 1))
                            {
                                elapsed = (int)(DateTime.Now - startTime).TotalMilliseconds;
                                string tmp = "读取身份证信息成功，" + idData.IDCardNo + " "+elapsed.ToString()+"ms";
                                // A reply goes out only when a card number was read; the buffer
                                // reads and the break below happen either way.
                                if (!String.IsNullOrEmpty(idData.IDCardNo))
                                {
                                    // Same rand and macAddress as the request, plus the card
                                    // fields read into idData.
                                    string idcardMsg = new JObject(
                                        new JProperty("message", "read-id-card-response"),
                                        new JProperty("rand", random),
                                        new JProperty("macAddress", mac),
                                        new JProperty("IDCardNo", idData.IDCardNo),
                                        new JProperty("Name", idData.Name),
                                        new JProperty("Address", idData.Address),
                                        new JProperty("UserLifeBegin", idData.UserLifeBegin),
                                        new JProperty("UserLifeEnd", idData.UserLifeEnd)
                                    ).ToString();
                                    ws.Send(idcardMsg);
                                }

                                // 清空缓冲
                                SynjonesReader.IDCardData discarded = new SynjonesReader.IDCardData();
                                // Cancellation is also checked during these ten extra reads, again
                                // closing the port before the task ends.
                                for(int i = 0; i < 10; i++)
                                {
                                    SynjonesReader.ReadCardAPI.Syn_ReadMsg(iPort, 0, ref discarded);
                                    if (token.IsCancellationRequested)
                                    {
                                        SynjonesReader.ReadCardAPI.Syn_ClosePort(iPort);
                                        token.ThrowIfCancellationRequested();
                                    }
                                }
                                
                                // One successful read ends the loop, so each request yields at
                                // most one response.
                                break;
                            }
                        }
                    }
                    // Reached when the loop times out or after a read; cancelled runs closed the
                    // port before throwing.
                    SynjonesReader.ReadCardAPI.Syn_ClosePort(iPort);
                }

            },token));
        }
        /// <summary>
        /// Same cancel-and-replace scheme as readIdCardTask, without the wait for the old read.
        /// The task sends a read-id-card-response with a fixed IDCardNo of zeros and empty fields
        /// every 5000 ms.
        /// </summary>
        private void sendDummyIdCardTask(string random)
        {
            string idcardMsg;
            if (tasks.Count > 0)
            {
                tokenSource.Cancel();
                tasks.Clear();
            }

            tokenSource = new CancellationTokenSource();

            CancellationToken token = tokenSource.Token;

            tasks.Add(Task.Factory.StartNew(() =>
            {
                DateTime startTime = DateTime.Now;
                int elapsed = (int)(DateTime.Now - startTime).TotalMilliseconds;
                // elapsed is never updated inside the loop, so the only way out of it is
                // cancellation.
                while (elapsed < 60000)
                {
                    if (token.IsCancellationRequested)
                    {
                        // Logs the rand of the stopped request before the cancellation exception
                        // ends the task.
                        writeInfo("退出任务 "+random);
                        token.ThrowIfCancellationRequested();
                    }
                    idcardMsg = new JObject(
                        new JProperty("message", "read-id-card-response"),
                        new JProperty("rand", random),
                        new JProperty("macAddress", mac),
                        new JProperty("IDCardNo", "000000000000000000"),
                        new JProperty("Name", ""),
                        new JProperty("Address", ""),
                        new JProperty("UserLifeBegin", ""),
                        new JProperty("UserLifeEnd", "")
                    ).ToString();
                    ws.Send(idcardMsg);
                    Thread.Sleep(5000);
                }
                idcardMsg = new JObject(
                    new JProperty("message", "read-id-card-response"),
                    new JProperty("rand", random),
                    new JProperty("macAddress", mac),
                    new JProperty("IDCardNo", "000000000000000000"),
                    new JProperty("Name", ""),
                    new JProperty("Address", ""),
                    new JProperty("UserLifeBegin", ""),
                    new JProperty("UserLifeEnd", "")
                ).ToString();
                ws.Send(idcardMsg);
            },token));
        }
        /// <summary>
        /// Returns the MD5 of the UTF-8 bytes of word as 32 hex characters, uppercase unless
        /// toUpper is false.
        /// </summary>
        public static string Hash_MD5_32(string word, bool toUpper = true)
        {
            try
            {
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                byte[] bytes = Encoding.UTF8.GetBytes(word);
                byte[] hashValue = md5.ComputeHash(bytes);
                md5.Clear();
                string result = "";
                string tmp = "";
                for (int i = 0; i < hashValue.Length; i++)
                {
                    long value;
                    // convert first
                    value = Convert.ToInt64(hashValue[i]) / 16;

                    // Digits 10 to 15 map to 'A' to 'F' (65 is 'A'), 0 to 9 map to '0' to '9' (48
                    // is '0'); for 0xAF the pair is "A" then "F" from 175 % 16 = 15.
                    if (value > 9)
                    {
                        tmp = ((char)(value - 10 + 65)).ToString();
                    }
                    else
                    {
                        tmp = ((char)(value + 48)).ToString();
                    }
                    value = Convert.ToInt64(hashValue[i]) % 16;
                    if (value > 9)
                    {
                        tmp += ((char)(value - 10 + 65)).ToString();
                    }
                    else
                    {
                        tmp += ((char)(value + 48)).ToString();
                    }
                    result = result + tmp;
                }
                if (toUpper)
                {
                    return result;
                }
                return result.ToLower();
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception carrying the original message.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// The window close button only hides the form to the tray; Application.Exit closes with a
        /// different CloseReason, so the exit menu item still ends the program.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.ShowInTaskbar = false;
                this.notifyIcon1.Icon = this.Icon;
                this.Hide();
            }
        }

        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {

        }

        private void notifyIcon1_MouseDoubleClick(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// Right click opens the exit menu; left click toggles the log window.
        /// </summary>
        private void notifyIcon1_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                //隐藏窗体程序的右击事件  
                this.contextMenuStrip1.Show();
            }
            if (e.Button == MouseButtons.Left)
            {
                if (this.Visible)
                {
                    this.Visible = false;
                }
                else
                {
                    this.Visible = true;
                    this.WindowState = FormWindowState.Normal;
                    // Puts the window in the bottom-right corner of the primary screen's working
                    // area, e.g. a 1920×1040 area and a 590×300 window give (1330, 740).
                    int maxWidth = Screen.PrimaryScreen.WorkingArea.Size.Width - this.Width;
                    int maxHeight = Screen.PrimaryScreen.WorkingArea.Size.Height - this.Height;
                    this.SetDesktopLocation(maxWidth, maxHeight);
                }
            }
        }

        /// <summary>
        /// Hides the window as soon as it is first shown, so the program starts in the tray.
        /// </summary>
        private void Form1_Shown(object sender, EventArgs e)
        {
            ShowInTaskbar = false;
            notifyIcon1.Icon = this.Icon;
            this.Hide();
        }

        private void ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        /// <summary>
        /// Close then Connect on the same WebSocket object; failures of either are swallowed, and
        /// success shows up through OnOpen, which resets lastHeartBeat.
        /// </summary>
        private void reconnect()
        {
            try
            {
                ws.Close();
            }
            catch (Exception e)
            {

            }
            try
            {
                ws.Connect();
            }
            catch (Exception)
            {
                
            }
            finally
            {

            }
        }
        /// <summary>
        /// If more than 30000 ms have passed since the last received message, it reconnects instead
        /// of sending. Since reconnect does not touch lastHeartBeat, every tick keeps reconnecting
        /// until OnOpen fires or a message arrives, e.g. last message at 12:00:00 and a tick at
        /// 12:00:31 give 31000 &gt; 30000.
        /// </summary>
        public void heartBeat()
        {
            double milliseconds = DateDiff(lastHeartBeat, DateTime.Now);
            if (milliseconds > (heartInterval * 1000 * 3))
            {
                writeInfo("正尝试重连服务器....");
                reconnect();
                return;
            }
            string msg = new JObject(
            new JProperty("type", "heartBeat"),
            new JProperty("windowArea", windowArea),
            new JProperty("clientType", "PingjiaPad")
                ).ToString();
            // This send runs on the timer thread, not the UI thread; a failed send is swallowed
            // like a failed reconnect, so a later tick can reconnect.
            try
            {
                ws.Send(msg);
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Absolute difference in milliseconds; because of Duration() the order of the two
        /// arguments does not matter.
        /// </summary>
        public static double DateDiff(DateTime dateBegin, DateTime dateEnd)
        {
            TimeSpan ts1 = new TimeSpan(dateBegin.Ticks);
            TimeSpan ts2 = new TimeSpan(dateEnd.Ticks);
            TimeSpan ts3 = ts1.Subtract(ts2).Duration();
            return ts3.TotalMilliseconds;
        }
        private void writeInfo(string info)
        {
            string dateTime;
            DateTime date = DateTime.Now;
            date = date.ToLocalTime();
            dateTime = date.ToString("HH:mm:ss");
            // Each entry begins with a newline and an HH:mm:ss stamp, so every log line starts
            // fresh in the text box.
            infoList.Enqueue("\n"+dateTime+" "+info);
        }

        private void richTextBox1_TextChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Runs every 500 ms on the UI thread and moves all queued log lines into the text box,
        /// capping it at about 200 lines.
        /// </summary>
        private void timer1_Tick_1(object sender, EventArgs e)
        {
            // Line count taken once, before anything is appended in this tick.
            int counts = richTextBox1.Lines.Length;
            while (infoList.TryDequeue(out string line)) {
                richTextBox1.AppendText(line);
                // Above 200 lines the oldest line is dropped, e.g. 201 lines become 200 after
                // Skip(1) and Take(200).
                if (richTextBox1.Lines.Length > 200)
                    richTextBox1.Lines = richTextBox1.Lines.Skip(1).Take(200).ToArray();
            }
            // Putting the caret at the end and scrolling keeps the newest entry in view.
            richTextBox1.Select(richTextBox1.TextLength, 0);
            //光标定位到文本最后
            richTextBox1.ScrollToCaret();
        }
        /// <summary>
        /// Applies the same translateType to every field format setting; both card-read paths call
        /// this with 1 before opening the port.
        /// </summary>
        private static void setupDataFormat(int translateType)
        {
            SynjonesReader.ReadCardAPI.Syn_SetPhotoName(3);
            SynjonesReader.ReadCardAPI.Syn_SetNationType(translateType);
            SynjonesReader.ReadCardAPI.Syn_SetSexType(translateType);
            SynjonesReader.ReadCardAPI.Syn_SetBornType(translateType);
            SynjonesReader.ReadCardAPI.Syn_SetUserLifeBType(translateType);
            SynjonesReader.ReadCardAPI.Syn_SetUserLifeEType(translateType, 0);
        }
        /// <summary>
        /// Returns the reader's port: 0 when none is found, above 1000 for USB, otherwise a serial
        /// port. Only the not-found case is written to the log.
        /// </summary>
        private int findCardReader()
        {
            DateTime startTime = DateTime.Now;
            int iPort = SynjonesReader.ReadCardAPI.Syn_FindReader();
            double ptime = (DateTime.Now - startTime).TotalMilliseconds;
            string txt;
            if (iPort == 0)
            {
                txt = "没有找到读卡器";
                writeInfo(txt);
            }
            else
            {
               
                if (iPort > 1000)
                {
                    txt = "读卡器连接在USB端口 " + iPort + "，"+ptime.ToString()+"ms";
                   
                }
                else
                {
                    // For a serial reader it waits 200 ms before querying the SAM baud rate.
                    System.Threading.Thread.Sleep(200);
                    int iCbr = 0;
                    int iSts = SynjonesReader.ReadCardAPI.Syn_GetCOMBaud(iPort, ref iCbr);
                    txt = "读卡器连接在串口 " + iPort + "，当前SAM波特率为 " + iCbr + "，" + ptime.ToString() + "ms";
                }
            }
            return iPort;
        }
        /// <summary>
        /// Blocking version of the read loop: up to 30000 ms, no cancellation, and six buffer reads
        /// instead of ten after a successful read.
        /// </summary>
        private SynjonesReader.IDCardData IDCReadLoop(int iPort)
        {
            int iDevice = 0;
            byte[] pucIIN = new byte[4];
            byte[] pucSN = new byte[8];
            SynjonesReader.IDCardData idData;      //struct of id card data
            idData = new SynjonesReader.IDCardData();
            string txt;
            idData.IDCardNo = "";
            byte[] fileName = new byte[255];
            SynjonesReader.ReadCardAPI.Syn_SetPhotoPath(1, ref fileName);
            setupDataFormat(1);
            iDevice = SynjonesReader.ReadCardAPI.Syn_OpenPort(iPort);
            if (iDevice == 0)
            {
                
                DateTime startTime = DateTime.Now;
                int elapsed = (int)(DateTime.Now - startTime).TotalMilliseconds;
                int printed = 0;
                // Here the 10 ms pause comes before the found check, so a missing card does not
                // make the loop poll back to back.
                while (elapsed < 30000)
                {
                    elapsed = (int)(DateTime.Now - startTime).TotalMilliseconds;
                    iDevice = SynjonesReader.ReadCardAPI.Syn_StartFindIDCard(iPort, ref pucIIN, 0);

                    Thread.Sleep(10);
                    if (iDevice == 0)
                    {
                        iDevice = SynjonesReader.ReadCardAPI.Syn_SelectIDCard(iPort, ref pucSN, 0);
                    }
                    else
                    {
                        continue;
                    }

                    Thread.Sleep(20);
                    if (iDevice == 0)
                    {
                        iDevice = SynjonesReader.ReadCardAPI.Syn_ReadMsg(iPort, 0, ref idData);
                        if ((iDevice == 0) || (iDevice == 1))
                        {
                            
                            elapsed = (int)(DateTime.Now - startTime).TotalMilliseconds;
                            txt = "读取身份证信息成功，" + idData.IDCardNo + " " + elapsed.ToString() + "ms";
                    
                            // 清空缓冲
                            SynjonesReader.IDCardData discarded = new SynjonesReader.IDCardData(); 
                            for (int i = 0; i < 6; i++)
                            {
                                SynjonesReader.ReadCardAPI.Syn_ReadMsg(iPort, 0, ref discarded);
                            }
                            break;
                        }
                    }
                }
                SynjonesReader.ReadCardAPI.Syn_ClosePort(iPort);
            }
            else
            {
                txt = "打开端口错误";
                writeInfo(txt);
            }
            // Returns the struct as last filled by Syn_ReadMsg; if the port failed to open,
            // IDCardNo is the empty string set above.
            return idData;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the tray icon and its one-item exit menu, the log text box, and timer1, which is
        /// enabled at a 500 ms interval and drives timer1_Tick_1. It also hooks FormClosing and
        /// Shown, which keep the window hidden in the tray.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.notifyIcon1 = new NotifyIcon(this.components);
            this.contextMenuStrip1 = new ContextMenuStrip(this.components);
            this.退出ToolStripMenuItem = new ToolStripMenuItem();
            this.richTextBox1 = new RichTextBox();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
            this.notifyIcon1.Text = "排队叫号";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.MouseClick += new MouseEventHandler(this.notifyIcon1_MouseClick);
            this.notifyIcon1.MouseDoubleClick += new MouseEventHandler(this.notifyIcon1_MouseDoubleClick);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.ImageScalingSize = new Size(20, 20);
            this.contextMenuStrip1.Items.AddRange(new ToolStripItem[] {
            this.退出ToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new Size(109, 28);
            this.contextMenuStrip1.Opening += new CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // 退出ToolStripMenuItem
            // 
            this.退出ToolStripMenuItem.Name = "退出ToolStripMenuItem";
            this.退出ToolStripMenuItem.Size = new Size(108, 24);
            this.退出ToolStripMenuItem.Text = "退出";
            this.退出ToolStripMenuItem.Click += new EventHandler(this.ToolStripMenuItem_Click);
            // 
            // richTextBox1
            // 
            this.richTextBox1.Location = new Point(2, 7);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.Size = new Size(567, 240);
            this.richTextBox1.TabIndex = 1;
            this.richTextBox1.Text = "";
            this.richTextBox1.TextChanged += new EventHandler(this.richTextBox1_TextChanged);
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 500;
            this.timer1.Tick += new EventHandler(this.timer1_Tick_1);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new SizeF(8F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(572, 259);
            this.Controls.Add(this.richTextBox1);
            this.Name = "Form1";
            this.Text = "排队叫号客户端";
            this.FormClosing += new FormClosingEventHandler(this.Form1_FormClosing);
            this.Shown += new EventHandler(this.Form1_Shown);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
