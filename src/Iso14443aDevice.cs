/*
 * Holds the reader-level script commands and the script state they check. Reader_Command writes an
 * escaped FE command EF frame to Form1's shared port, records both frames for the log, and reads
 * the reply up to EF; _Reset and _Beep use it with C0 and C1. result_bak is written by Form1 after
 * every script line, so _Assert_OK and _Assert_Error report on the line before them.
 */
using System;
using System.Collections.Generic;

namespace Iso14443aReader
{
    static class Iso14443aDevice
    {
        public static byte[] data_bak = new byte[0];    //上一条指令的返回
        public static bool result_bak = false;          //脚本上一行的结果

        //发送读写器帧 FE command EF，读回复到 EF，状态字节 00 为成功
        private static bool Reader_Command(byte command)
        {
            byte[] sendData = Iso15693Commands.transfer_chage(new byte[] { 0xFE, command, 0xEF });
            // Drops stale bytes so that the read below sees only this command's reply.
            Form1._serialPort.DiscardInBuffer();
            Form1._serialPort.Write(sendData, 0, sendData.Length);
            Form1.serialPort_Data_Out = BitConverter.ToString(sendData).Replace("-", "");
            Form1._putoutdata = true;

            List<byte> event_Data = new List<byte>();
            // ReadByte throws TimeoutException after ReadTimeout when the reader is silent; with
            // an infinite timeout this loop would wait for good.
            do
            {
                event_Data.Add((byte)Form1._serialPort.ReadByte());
            } while (event_Data[event_Data.Count - 1] != 0xEF);
            Form1.serialPort_Data_In = BitConverter.ToString(event_Data.ToArray()).Replace("-", "");
            byte[] reply = Iso15693Commands.resive_chage(event_Data.ToArray());
            // After unescaping, the reply must be exactly FE, command, status, EF; e.g. FE C1 00
            // EF has length 4 and status 00, giving true. The echoed command byte is not checked.
            return reply.Length == 4 && reply[2] == 0x00;
        }

        //射频场关再开
        public static bool _Reset()
        {
            return Reader_Command(0xC0);
        }

        //蜂鸣
        public static bool _Beep()
        {
            return Reader_Command(0xC1);
        }

        public static bool _Compare(string data)
        {
            // Hex of data_bak has no dashes and is upper case, so the argument is normalized the
            // same way: "aa bb" matches data_bak { 0xAA, 0xBB }.
            return BitConverter.ToString(data_bak).Replace("-", "") == data.Replace(" ", "").ToUpper();
        }

        public static bool _Assert_OK()
        {
            return result_bak;
        }

        public static bool _Assert_Error()
        {
            return !result_bak;
        }
    }
}
