using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using QueueCallerClient;
using Xunit;

namespace QueueCallerClient.Tests
{
    public class Form1Tests
    {
        /// <summary>
        /// Throws if no non-public instance method has that name. Exceptions raised inside the
        /// method arrive wrapped in TargetInvocationException.
        /// </summary>
        private static object Call(Form1 form, string method, params object[] args)
        {
            return typeof(Form1).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
        }

        private static T Field<T>(Form1 form, string field)
        {
            return (T)typeof(Form1).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private static bool Logged(string text)
        {
            // ToArray takes a snapshot, so other threads can keep logging. Matching on a space
            // plus the text ignores whatever each entry carries before it.
            return Form1.infoList.ToArray().Any(line => line.EndsWith(" " + text));
        }

        [Fact]
        public void StartReadsIniSectionConnectsAndSendsHeartbeat()
        {
            using (ClientRun run = new ClientRun())
            {
                Assert.True(run.WaitFor(ClientRun.Heartbeat, 5));
                // The log must also hold the client's line for a successful connection.
                Assert.True(Logged("成功连接到服务器"));
            }
        }

        [Fact]
        public void IniSectionKeepsEachCommentWithItsKeyAndSetsByPosition()
        {
            IniStruct section = new IniStruct();
            section.Add("wsServer", "ws://127.0.0.1:8080/", "server");
            section.Add("macAddress", "00-00-00-00-00-01", "mac");
            // Each key keeps the comment it was added with.
            Assert.Equal("server", section.GetComment("wsServer"));
            section[0] = "00-00-00-00-00-02";
            // A write through the integer indexer must be visible when read back by the key
            // macAddress.
            Assert.Equal("00-00-00-00-00-02", section["macAddress"]);
        }

        [Fact]
        public void HeartbeatReachesRestartedServer()
        {
            using (ClientRun run = new ClientRun())
            {
                Assert.True(run.WaitFor(ClientRun.Heartbeat, 5));
                run.Server.Stop();
                // Gives the client time to notice that the connection dropped.
                Thread.Sleep(500);
                // As on the timer's thread, where an exception would end the program.
                run.Form.heartBeat();
                // Output before this point is skipped, so only a heartbeat that reached the
                // restarted server counts.
                int from = run.Seen().Length;
                run.StartServer();
                // Allows up to 50 seconds for the client to reconnect on its own and send a
                // heartbeat.
                Assert.True(run.WaitFor(ClientRun.Heartbeat, 50, from));
                Assert.True(Logged("正尝试重连服务器...."));
            }
        }

        [Fact]
        public void CallIsSpokenOnlyWithSerialNoAndWindowNum()
        {
            using (ClientRun run = new ClientRun())
            {
                Assert.True(run.WaitFor(ClientRun.Heartbeat, 5));
                // This call has no windowNum, so it must not be spoken.
                run.Send("{\"message\":\"call\",\"serialNo\":\"B-7\"}");
                // Text that is not JSON must not stop the later call from being handled.
                run.Send("not json");
                run.Send("{\"message\":\"call\",\"serialNo\":\"A-012\",\"windowNum\":\"3\"}");
                // Traced: serialNo A-012 and windowNum 3 become "请A012号，到3号窗口办理业务", spoken at rate
                // -3 with the hyphen dropped.
                Assert.True(run.WaitFor("speak (rate -3): 请A012号，到3号窗口办理业务", 5));
                // B7 is the hyphen-free form the first call would have been spoken as.
                Assert.DoesNotContain("B7", run.Seen());
            }
        }

        [Fact]
        public void CardRequestForThisMacIsAnsweredOnceWithTheCard()
        {
            using (ClientRun run = new ClientRun())
            {
                Assert.True(run.WaitFor(ClientRun.Heartbeat, 5));
                run.Send("{\"message\":\"read-id-card-request\",\"macAddress\":\"" + ClientRun.Mac + "\",\"rand\":\"r0\"}");
                // The second request comes while the first read is searching the reader.
                Thread.Sleep(300);
                run.Send("{\"message\":\"read-id-card-request\",\"macAddress\":\"" + ClientRun.Mac + "\",\"rand\":\"r1\"}");
                Thread.Sleep(500);
                File.WriteAllText("card.tmp", "IDCardNo=110101199001011234\nName=张三\nAddress=北京市东城区\nUserLifeBegin=20200101\nUserLifeEnd=20300101\n");
                // Writing a temporary file and renaming it means the reader never sees half of
                // idcard.txt.
                File.Move("card.tmp", "idcard.txt");
                // The single reply must carry the latest rand r1 and the fields in exactly this
                // order.
                Assert.True(run.WaitFor("{\"message\":\"read-id-card-response\",\"rand\":\"r1\",\"macAddress\":\"" + ClientRun.Mac
                    + "\",\"IDCardNo\":\"110101199001011234\",\"Name\":\"张三\",\"Address\":\"北京市东城区\",\"UserLifeBegin\":\"20200101\",\"UserLifeEnd\":\"20300101\"}", 10));
                run.Send("{\"message\":\"read-id-card-request\",\"macAddress\":\"OTHER\",\"rand\":\"r2\"}");
                // Leaves time for any wrong reply to show up in the output.
                Thread.Sleep(1000);
                Assert.True(Logged("收到读卡请求 rand r2 mac OTHER"));
                // Only one reply is sent, so the earlier request r0 is never answered.
                Assert.DoesNotContain("\"rand\":\"r0\"", run.Seen());
                // A request for another MAC address is logged but not answered.
                Assert.DoesNotContain("\"rand\":\"r2\"", run.Seen());
            }
        }

        [Fact]
        public void LeftClickTogglesLogWindowThatKeepsNewest200Lines()
        {
            using (ClientRun run = new ClientRun())
            {
                MouseEventArgs left = new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0);
                run.Form.Show();
                Application.DoEvents();
                // The form hides itself when shown, so only the tray icon is left.
                Assert.False(run.Form.Visible);
                Call(run.Form, "notifyIcon1_MouseClick", null, left);
                Assert.True(run.Form.Visible);
                Rectangle area = Screen.PrimaryScreen.WorkingArea;
                // The window opens in the bottom-right corner of the primary screen's working
                // area.
                Assert.Equal(new Point(area.Width - run.Form.Width, area.Height - run.Form.Height), run.Form.DesktopLocation);
                Call(run.Form, "notifyIcon1_MouseClick", null, left);
                Assert.False(run.Form.Visible);

                Assert.True(run.WaitFor(ClientRun.Heartbeat, 5));
                // Socket, timer and card threads log at the same time.
                Form1.infoList = new ConcurrentQueue<string>();
                Parallel.For(0, 20000, i => Call(run.Form, "writeInfo", "w"));
                // Every one of the 20000 concurrent writes must reach the log.
                Assert.Equal(20000, Form1.infoList.Count(line => line.EndsWith(" w")));

                Form1.infoList = new ConcurrentQueue<string>();
                for (int i = 0; i < 200; i++)
                {
                    // The leading newline puts each entry on its own line in the box.
                    Form1.infoList.Enqueue("\nline " + i);
                    // The first tick takes 198 entries and the second takes the last 2, so both
                    // batches must join into exactly 200 lines.
                    if (i == 197) Call(run.Form, "timer1_Tick_1", null, EventArgs.Empty);
                }
                Call(run.Form, "timer1_Tick_1", null, EventArgs.Empty);
                string[] lines = Field<RichTextBox>(run.Form, "richTextBox1").Lines;
                Assert.Equal(200, lines.Length);
                Assert.Equal("line 199", lines.Last());
            }
        }

        [Fact]
        public void CloseButtonHidesToTrayAndExitEndsProgram()
        {
            using (ClientRun run = new ClientRun())
            {
                run.Form.Show();
                run.Form.Close();
                // Closing hides the window instead of disposing it.
                Assert.False(run.Form.IsDisposed);
                Assert.False(run.Form.Visible);
                Field<ToolStripMenuItem>(run.Form, "退出ToolStripMenuItem").PerformClick();
                // The exit menu item disposes the form.
                Assert.True(run.Form.IsDisposed);
            }
        }

        [Fact]
        public void HashMd5Gives32HexCharacters()
        {
            // These are the MD5 digest of "abc" in hex: upper case by default, lower case when the
            // second argument is false.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Form1.Hash_MD5_32("abc"));
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Form1.Hash_MD5_32("abc", false));
        }
    }
}
