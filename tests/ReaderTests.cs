using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Iso14443aReader.Tests
{
    // 对 stubs/ 中的读写器替身运行；所有测试共用一个串口和一个标签，各用各的块
    public class ReaderTests
    {
        const string Uid = "78563412500104E0";

        /// <summary>
        /// The port is opened once for all tests. Timeout and mode are reset on every test because
        /// earlier tests change them: the timeout to infinite, the mode to 2.
        /// </summary>
        public ReaderTests()
        {
            if (!Form1._serialPort.IsOpen)
            {
                Form1._serialPort.PortName = Environment.GetEnvironmentVariable("READER_PORT");
                Form1._serialPort.BaudRate = 115200;
                Form1._serialPort.Open();
            }
            Form1._serialPort.ReadTimeout = 3000;
            Form1.mode = 1;
            Assert.True(Run("ResetRF"));
        }

        /// <summary>
        /// Filled by each Run; tests read it right after the call that filled it.
        /// </summary>
        static byte[] resive;

        static bool Run(string line)
        {
            return Iso15693Commands.Execute_command_15693(line, ref resive);
        }

        static string Hex(byte[] data)
        {
            return BitConverter.ToString(data).Replace("-", "");
        }

        static string RunScript(Form1 form, string script)
        {
            form.textBoxScript.Text = script;
            form.textBoxLog.Clear();
            // PerformClick runs the handler synchronously on this thread, so the log already holds
            // the whole run when it returns.
            form.buttonRun.PerformClick();
            return form.textBoxLog.Text;
        }

        [Fact]
        public void Form1_runs_a_script_stops_at_BreakPoint_and_logs_errors()
        {
            using (Form1 form = new Form1())
            {
                // Button.PerformClick does nothing unless the button can be selected, which needs
                // the form shown.
                form.Show();
                // The same name as the open port, so the click handler keeps the port rather than
                // reopening it.
                form.comboBoxPort.Text = Form1._serialPort.PortName;
                string script = "Inventory,2600\r\n\r\nBeep\r\nBreakPoint\r\nGet_Sysinfo,02\r\nRead_Single,ZZ05";
                // In the reply, FE C2 00 is frame start, command and reader status, and AF96 is
                // the tag CRC. The logged data keeps only the tag flags 00, DSFID 00 and the UID.
                // The blank script line is skipped without a log entry, and the run stops after
                // BreakPoint.
                Assert.Equal("Inventory,2600\r\nSend: FEC2270100EF\r\nReceive: FEC20000007856341250010"
                    + "4E0AF96EF\r\nOK 0000" + Uid + "\r\nBeep\r\nSend: FEC1EF\r\nReceive: FEC100EF\r\nOK \r\n"
                    + "BreakPoint\r\nOK \r\n", RunScript(form, script));
                // The second click resumes at Get_Sysinfo because line_next was kept. The run then
                // ends at the FormatException thrown for the hex digits ZZ.
                string log = RunScript(form, script);
                Assert.StartsWith("Get_Sysinfo,02\r\nSend: FEC2032BEF\r\n", log);
                Assert.Contains("\r\nOK 000F" + Uid, log);
                Assert.EndsWith("Read_Single,ZZ05\r\n" + Record.Exception(() => Convert.ToInt32("ZZ", 16)).Message + "\r\n", log);
                Assert.True(form.Visible);
            }
            //读写器不回答：读超时写入日志，不挂起
            string silent = Path.GetDirectoryName(Form1._serialPort.PortName) + "/silent";
            // socat makes a pseudo-terminal pair with one end linked at the "silent" path and
            // nothing answering on the other end.
            Process socat = Process.Start("socat", "pty,raw,echo=0,link=" + silent + " pty,raw,echo=0");
            try
            {
                while (!File.Exists(silent))
                {
                    Thread.Sleep(100);
                }
                // Set to infinite to show that the click handler's reopen applies its own 1000 ms.
                // The run is on a separate task with a 10 s wait, so a hang fails the test instead
                // of blocking it.
                Form1._serialPort.ReadTimeout = SerialPort.InfiniteTimeout;     //程序启动时的值
                Task<string> run = Task.Run(() =>
                {
                    using (Form1 form = new Form1())
                    {
                        form.Show();
                        form.comboBoxPort.Text = silent;
                        return RunScript(form, "Beep\r\nBeep");
                    }
                });
                Assert.True(run.Wait(10000));
                // The first Beep times out and the exception ends the run, so the second Beep is
                // never logged.
                Assert.Equal("Beep\r\n" + new TimeoutException().Message + "\r\n", run.Result);
            }
            finally
            {
                socat.Kill();
                // PortName now points at the silent link; closing makes the next constructor
                // reopen READER_PORT.
                Form1._serialPort.Close();
            }
        }

        [Fact]
        public void Script_control_follows_the_previous_line()
        {
            using (Form1 form = new Form1())
            {
                form.Show();
                form.comboBoxPort.Text = Form1._serialPort.PortName;
                string log = RunScript(form, "Read_Single,020B\nCompare3,0000000000\nAssert_OK\nCompare3,FF\n"
                    + "Assert__OK\nAssert_Error\nCompare3,00\nAssert__Error\nFoo");
                // Trace: the block read gives flags 00 and four zero bytes. The matching Compare3
                // gives OK and Compare3,FF gives Error. Assert_Error after the failing Assert__OK
                // gives OK, because result_bak holds that Error.
                Assert.Equal(new[] { "OK 0000000000", "OK ", "OK ", "Error ", "Error ", "OK ", "Error ", "OK ", "OK A569" },
                    Array.FindAll(log.Split(new[] { "\r\n" }, StringSplitOptions.None), l => l.StartsWith("OK") || l.StartsWith("Error")));
            }
            Stopwatch watch = Stopwatch.StartNew();
            Assert.True(Run("After,300"));
            Assert.True(watch.ElapsedMilliseconds >= 300);
        }

        [Fact]
        public void Inventory_Stay_Quiet_and_Reset_to_Ready()
        {
            Assert.True(Run("Inventory,2600"));
            Assert.Equal("0000" + Uid, Hex(resive));
            Assert.True(Run("Stay_Quiet,22" + Uid));
            Assert.False(Run("Inventory,2600"));
            Assert.True(Run("Reset_to_Ready,22" + Uid));
            Assert.True(Run("Inventory,2600"));
            Form1._putoutdata = false;
            // Without a UID the line fails and leaves _putoutdata clear.
            Assert.False(Run("Stay_Quiet,22"));
            Assert.False(Form1._putoutdata);
        }

        [Fact]
        public void Blocks_are_written_read_and_locked()
        {
            for (int block = 0; block < 28; block++)
            {
                // FE in every data byte forces escaping on every block in the reads below.
                Assert.True(Run("Write_Single,02" + block.ToString("X2") + "FEFEFEFE"));
            }
            string all = "00" + String.Concat(Enumerable.Repeat("00FEFEFEFE", 28));
            // Flags 42 set the option flag, so each block comes with a lock byte. First block 00
            // and count 1B+1 give all 28 blocks, 1 + 28 * 5 = 141 bytes, of which 112 FE bytes
            // take two bytes each once escaped.
            Assert.True(Run("Read_Mulblock,42001B"));   //转义后回复超过 256 字节
            Assert.Equal(all, Hex(resive));
            // With prefix 00 the request goes out as an FE C2 frame, the same as the Read_Mulblock
            // line above.
            Assert.True(Run("DirectComd,004223001B"));
            Assert.Equal(all, Hex(resive));
            for (int block = 0; block < 28; block++)
            {
                Assert.True(Run("Write_Single,02" + block.ToString("X2") + "00000000"));
            }
            Assert.True(Run("Write_Single,0206AABBCCDD"));
            Assert.True(Run("Read_Single,0206"));
            Assert.Equal("00AABBCCDD", Hex(resive));
            // Flags 62 add the address flag and the UID. First 06, count 01+1 = 2 gives flags 00,
            // then lock byte 00 and AABBCCDD for block 6, then 00 and four zero bytes for block 7.
            Assert.True(Run("Read_Mulblock,62" + Uid + "0601"));
            Assert.Equal("0000AABBCCDD0000000000", Hex(resive));
            Assert.True(Run("Lock_Block,0208"));
            Assert.False(Run("Write_Single,020811223344"));
            // Blocks 7 and 8: flags 00, block 7 unlocked 00, block 8 locked 01.
            Assert.True(Run("Get_Mulblock_Security,020701"));
            Assert.Equal("000001", Hex(resive));
        }

        [Fact]
        public void Select_then_a_select_flag_request_is_answered()
        {
            // Flags 12 carry the select flag, which a tag in Ready state does not answer.
            Assert.False(Run("Read_Single,1209"));
            Assert.True(Run("Select,22" + Uid));
            Assert.True(Run("Read_Single,1209"));
        }

        [Fact]
        public void AFI_and_DSFID_are_written_and_locked()
        {
            Assert.True(Run("Write_AFI,0207"));
            Assert.True(Run("Write_DSFID,02FE"));
            Assert.True(Run("Get_Sysinfo,02"));
            // After the UID come DSFID FE, AFI 07, 1B (28 blocks), 03 (4-byte blocks) and 01.
            Assert.Equal("000F" + Uid + "FE071B0301", Hex(resive));
            Assert.True(Run("Lock_AFI,02"));
            Assert.False(Run("Write_AFI,0208"));
            Assert.True(Run("Lock_DSFID,02"));
            Assert.False(Run("Write_DSFID,0208"));
        }

        [Fact]
        public void Set_Password_after_Get_Randum_Number()
        {
            Assert.True(Run("Get_Randum_Number,0204"));
            Assert.Equal(new[] { Iso15693Commands.random1, Iso15693Commands.random2 }, new[] { resive[1], resive[2] });
            Assert.True(Run("Set_Password,02040100000000"));
            Assert.False(Run("Set_Password,02040111111111"));
        }

        [Fact]
        public void DirectComd_sends_a_raw_request()
        {
            Assert.True(Run("DirectComd,00022B"));
            Assert.Equal("FEC2032BEF", Form1.serialPort_Data_Out);
            Assert.True(Run("DirectComd,f0022B1234"));
            Assert.Equal("FEC3032B1234EF", Form1.serialPort_Data_Out);
        }

        [Fact]
        public void Mode_2_sends_the_crc_itself()
        {
            Form1.mode = 2;
            Assert.True(Run("Read_Single,020"));    //奇数位补成 0200
            // In mode 2 the frame uses C3, and the two bytes 17DC before EF are the CRC this tool
            // computed.
            Assert.Equal("FEC303200017DCEF", Form1.serialPort_Data_Out);
            Assert.True(Run("Stay_Quiet,22" + Uid));
        }

        [Fact]
        public void Reader_commands_reach_the_reader()
        {
            // The constructor's ResetRF sent FE C0 EF and got FE C0 00 EF back.
            Assert.Equal("FEC0EF|FEC000EF", Form1.serialPort_Data_Out + "|" + Form1.serialPort_Data_In);
            Assert.True(Run("Config_Mode"));
            Assert.True(Run("Beep"));
            Assert.Equal("FEC1EF|FEC100EF", Form1.serialPort_Data_Out + "|" + Form1.serialPort_Data_In);
        }
    }
}
