/*
 * Runs a text script one line at a time against a serial-port reader and logs each line, its raw
 * frames and its result. A click opens the shared static port when needed, then hands each
 * non-blank line to Iso15693Commands.Execute_command_15693. Commands reach the port through these
 * static fields: Iso14443aDevice.Reader_Command fills serialPort_Data_Out and serialPort_Data_In
 * and sets _putoutdata, which this loop logs and clears. line_next keeps its place between clicks,
 * so a run stopped by clearing _should or by an exception resumes at the following line on the
 * next click.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace Iso14443aReader
{
    public partial class Form1 : Form
    {
        public static SerialPort _serialPort = new SerialPort();
        public static int mode = 1;                 //1 读写器加 CRC (FE C2)，2 本工具算 CRC (FE C3)
        public static string serialPort_Data_Out = "", serialPort_Data_In = "";
        public static bool _putoutdata = false;     //已发送、未显示
        public static bool _should = true;          //false 停止脚本
        /// <summary>
        /// Kept between clicks; it is not reset when the script text is edited.
        /// </summary>
        private int line_next = 0;                  //下次运行的脚本行

        public Form1()
        {
            InitializeComponent();
            comboBoxPort.Items.AddRange(SerialPort.GetPortNames());
            comboBoxMode.SelectedIndex = mode - 1;
        }

        private void buttonRun_Click(object sender, EventArgs e)
        {
            String[] lines = textBoxScript.Lines;
            if (line_next >= lines.Length)
            {
                line_next = 0;
            }
            try
            {
                // PortName cannot be changed on an open port, so the port is closed first.
                // ReadTimeout is only set on reopening, so a timeout changed elsewhere stays in
                // force while the same port stays open.
                if (!_serialPort.IsOpen || _serialPort.PortName != comboBoxPort.Text)
                {
                    _serialPort.Close();
                    _serialPort.PortName = comboBoxPort.Text;
                    _serialPort.BaudRate = 115200;
                    _serialPort.ReadTimeout = 1000;     //读写器不回答时读超时，不挂起
                    _serialPort.Open();
                }
                mode = Convert.ToInt32(comboBoxMode.Text);
                _should = true;
                while (_should && line_next < lines.Length)
                {
                    // line_next moves on before the line runs, so a line that throws is not run
                    // again on the next click.
                    String line = lines[line_next++].Trim();
                    if (line == "")
                    {
                        continue;
                    }
                    textBoxLog.AppendText(line + "\r\n");
                    // Starts empty, so a command that returns no data logs as "OK " with nothing
                    // after it, as Beep does.
                    byte[] resive = new byte[0];
                    Iso14443aDevice.result_bak = Iso15693Commands.Execute_command_15693(line, ref resive);
                    // Only lines that sent a frame set this flag, so lines such as BreakPoint log
                    // no Send/Receive pair.
                    if (_putoutdata)
                    {
                        textBoxLog.AppendText("Send: " + serialPort_Data_Out + "\r\nReceive: " + serialPort_Data_In + "\r\n");
                        _putoutdata = false;
                    }
                    // The result is stored before the next line runs, which is what Assert_OK and
                    // Assert_Error read.
                    textBoxLog.AppendText((Iso14443aDevice.result_bak ? "OK " : "Error ") + BitConverter.ToString(resive).Replace("-", "") + "\r\n");
                }
            }
            catch (Exception ex)
            {
                // Any failure (port open, read timeout, bad hex) ends the run here with its
                // message in the log; the form stays open.
                textBoxLog.AppendText(ex.Message + "\r\n");
            }
        }
    }
}
