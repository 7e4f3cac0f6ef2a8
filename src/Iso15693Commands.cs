/*
 * Builds framed ISO 15693 commands, exchanges them with the reader over Form1._serialPort, and
 * runs script lines that name those commands. Execute_command_15693 splits a line such as
 * "Read_Single,0205" into a name and a hex argument and routes it to one of the underscore methods
 * or to an Iso14443aDevice helper. The underscore methods wrap the argument in an FE ... EF frame,
 * add a CRC from ComputeCrc15693 in most mode-2 cases, byte-stuff it with transfer_chage, write
 * it, read back to the first EF, undo the stuffing with resive_chage and slice the payload into
 * resive. Form1's log fields get the stuffed bytes sent and received, and random1/random2 carry
 * two bytes from _Get_Random_Number to a later _Set_Password.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Iso14443aReader
{
    /// <summary>
    /// Every member except ByteArrayToBinString and BinStringToByteArray is static, so state such
    /// as random1/random2 is shared by all callers in the process.
    /// </summary>
    class Iso15693Commands
    {
		/// <summary>
		/// Written only by a successful _Get_Random_Number and read by _Set_Password to mask the
		/// password bytes, so the two calls have to happen in that order; a failed random-number
		/// call leaves the old values in place.
		/// </summary>
		public static byte random1=0x00,random2=0x00;
        /// <summary>
        /// The alphabet GenerateRandomNumber draws from, so its output is lowercase hex.
        /// </summary>
        private static char[] hexDigits = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f' };
		
		#region 功能函数

        /// <summary>
        /// 将string类型转为byte数组
        /// </summary>
        /// <param name="s"></param>
        private static byte[] HexStringToByteArray(String s)
        {
            // Spaces and CRLF pairs are removed first so spaced or multi-line hex still parses.
            // The remaining text must hold an even number of hex digits: with an odd count the
            // last Substring(i, 2) runs past the end and throws ArgumentOutOfRangeException.
            // Example: "FE C2\r\n01" becomes "FEC201" and then the bytes FE C2 01; an empty string
            // gives an empty array.
            s = s.Replace(" ", "");
            s = s.Replace("\r\n", "");
            // Two hex digits per byte, so "FEC201" (6 characters) gives a 3-byte buffer.
            byte[] buffer = new byte[s.Length / 2];
            for (int i = 0; i < s.Length; i += 2)
                buffer[i / 2] = Convert.ToByte(s.Substring(i, 2), 16);
            return buffer;
        }

        /// <summary>
        /// 将byte数组转为string
        /// </summary>
        /// <param name="data"></param>
        private static string ByteArrayToHexString(byte[] data)
        {
            StringBuilder sb = new StringBuilder(data.Length * 2);      //初始化StringBuilder长度为bytes字节数组的两倍
            // Each byte becomes exactly two uppercase digits with no separator, e.g. {0x0A, 0xFF}
            // gives "0AFF"; the send and receive logs in Form1 are stored in this form.
            foreach (byte b in data)
                sb.Append(Convert.ToString(b, 16).PadLeft(2, '0'));     //Convert.ToString(b, 16)将byte b转换为16进制string
            return sb.ToString().ToUpper();
        }

        /// <summary>
        /// 将byte转为string
        /// </summary>
        /// <param name="data"></param>
        private static string ByteToHexString(byte data)
        {
            // The result is always three characters, two uppercase digits and a space, e.g. 0x0A
            // gives "0A ".
            return Convert.ToString(data, 16).PadLeft(2, '0').PadRight(3, ' ').ToUpper();
        }

        /// <summary>
        /// 将string转为byte
        /// </summary>
        /// <param name="s"></param>
        private static byte HexStringToByte(String s)
        {
            // Only spaces are stripped; what is left must be a hex number that fits one byte, so
            // "1 F" gives 0x1F while "1FF" throws OverflowException.
            s = s.Replace(" ", "");
            return Convert.ToByte(s, 16);
        }

        private string ByteArrayToBinString(byte[] data)
        {
            // Each byte gives eight 0/1 characters with the high bit first, e.g. {5, 0x80} gives
            // "0000010110000000"; the capacity argument is only a starting size.
            StringBuilder sb = new StringBuilder(data.Length * 3);
            foreach (byte b in data)
                sb.Append(Convert.ToString(b, 2).PadLeft(8, '0'));
            return sb.ToString().ToUpper().Replace(" ", "");
        }

        private byte[] BinStringToByteArray(String s)
        {
            // After spaces are removed the length must be a multiple of eight, since a shorter
            // last group makes Substring(i, 8) throw. Example: "00000101 10000000" gives {5,
            // 0x80}.
            s = s.Replace(" ", "");
            byte[] buffer = new byte[s.Length / 8];
            for (int i = 0; i < s.Length; i += 8)
                buffer[i / 8] = Convert.ToByte(s.Substring(i, 8), 2);
            return buffer;
        }

        public static byte[] transfer_chage(byte[] data)
        {
            String s;
            // Every byte is written as two hex digits and a comma, e.g. {FE, 01, FE, 02, EF}
            // becomes "FE,01,FE,02,EF,". The commas keep each later Replace on whole bytes: a
            // pattern such as "FD," cannot start on the second digit of a token, because a comma
            // always follows that digit.
            StringBuilder sb = new StringBuilder(data.Length * 3);
            foreach (byte b in data)
                sb.Append(Convert.ToString(b, 16).PadLeft(2, '0').PadRight(3, ','));
            // Skips the first and the last three-character token, so whatever bytes the frame
            // starts and ends with are dropped and replaced by FE and EF below. The input needs at
            // least two bytes or Substring gets a negative length; two bytes give an empty body.
            s = sb.ToString().ToUpper().Substring(3, sb.Length - 6);
            // FD is escaped first so that the FD bytes added by the next two replacements are not
            // escaped a second time; afterwards the body holds no raw FE or EF. Example: body
            // 01,FE,02 becomes 01,FD,00,02 and the frame FE 01 FD 00 02 EF.
            s = s.Replace("FD,", "FD,01,");
            s = s.Replace("FE,", "FD,00,");
            s = s.Replace("EF,", "FD,02,");
            // Only the outer FE and EF are left unescaped, which is why the receive loops can stop
            // at the first EF they see.
            s = "FE" + s + "EF";
            s = s.Replace(",", "");
            return HexStringToByteArray(s);
        }
        public static byte[] resive_chage(byte[] data)
        {
            String s;
            StringBuilder sb = new StringBuilder(data.Length * 3);
            foreach (byte b in data)
                sb.Append(Convert.ToString(b, 16).PadLeft(2, '0').PadRight(3, ','));
            // More than eight characters means at least three bytes, a frame with a body; a
            // two-byte frame such as FE EF is passed on unchanged apart from the commas.
            if (sb.Length > 8)
            {
                s = sb.ToString().ToUpper().Substring(3, sb.Length - 6);
                // The replacements run in reverse of the stuffing, with FD,01 restored last.
                // Restoring it first would let the new FD join the next byte, so an escaped FD
                // followed by a real 00 (FD,01,00) would collapse into FE. Example: FE 10 FD 02 FD
                // 01 EF gives FE 10 EF FD EF.
                s = s.Replace("FD,02,", "EF,");
                s = s.Replace("FD,00,", "FE,");
                s = s.Replace("FD,01,", "FD,");
                // The outer bytes are put back as FE and EF whatever the received frame started
                // and ended with.
                s = "FE" + s + "EF";
            }
            else
            {
                s = sb.ToString();
            }
            s = s.Replace(",", "");
            return HexStringToByteArray(s);
        }

        public static string GenerateRandomNumber(int Length)
        {
            // Appends Length characters picked from hexDigits, e.g. Length 4 could give "3af0";
            // Length 0 gives an empty string, and 62 is only the starting capacity.
            StringBuilder newRandom = new StringBuilder(62);
            Random rd = new Random();
            for (int i = 0; i < Length; i++)
            {
                newRandom.Append(hexDigits[rd.Next(hexDigits.Length)]);
            }
            return newRandom.ToString();
        }

        public static string change_crcint(string data0)
        {
            string data;
            // Reverses the order of the first eight characters of a binary string, mirroring the
            // bit order of one byte; data0 needs at least eight characters. Example: "00000001"
            // becomes "10000000".
            data = data0.Substring(7, 1) + data0.Substring(6, 1) + data0.Substring(5, 1) + data0.Substring(4, 1) + data0.Substring(3, 1) + data0.Substring(2, 1) + data0.Substring(1, 1) + data0.Substring(0, 1);
            // Parsed as base 2 and written as at least two hex digits, then upper-cased:
            // "10000000" gives 128 and "80".
            data = Convert.ToInt32(data, 2).ToString("x2");
            return data.ToUpper();
        }

        //计算每字节CRC
        public static int UpdateCrc(int ch, int lpwCrc)
        {
            // Folds one data byte into a 16-bit running CRC: the byte is mixed with the CRC's low
            // byte, then shifted copies of that mix are XORed into the CRC moved down by eight
            // bits.
            ch = ch ^ (lpwCrc & 0x00FF);

            // Masking keeps ch within a byte, so every term on the next line is below 0x10000 and
            // a 16-bit CRC stays 16 bits across calls.
            ch = (ch ^ (ch << 4)) & 0xff;
            // Example: ch 0x01 with lpwCrc 0x0000 gives ch 0x01 ^ 0x10 = 0x11, then 0x0000 ^
            // 0x1100 ^ 0x88 ^ 0x01 = 0x1189.
            lpwCrc = (lpwCrc >> 8) ^ (ch << 8) ^ (ch << 3) ^ (ch >> 4);

            return lpwCrc;
        }
        //四个参数
        /*param1为原始CRC值*/

        /*param2为需要验证CRC的字符串*/

        /*param3为字符串长度*/

        /*param4返回CRC字符串*/
        public static void ComputeCrc15693(string crcinit, string Datain, int Length, ref string CRCout)
        {
            byte ch;
            string crcstr;
            string reversed;
            int crcint;
            int ind = 0;
            byte[] crcbyte = new byte[2];
            // Datain must be an even-length hex string holding at least Length bytes; the loop
            // reads exactly Length bytes from its start and ignores the rest, and a Length larger
            // than the array throws IndexOutOfRangeException.
            byte[] byteArray = HexStringToByteArray(Datain);

            crcint = Convert.ToInt32(crcinit, 16);
            // The 16-bit start value is bit-reversed as a whole: the mirrored high byte becomes
            // the low half of reversed and the mirrored low byte is put in front of it. Example:
            // crcinit "0001" gives "00", then "80" + "00" = "8000".
            crcstr = System.Convert.ToString(((crcint >> 8) & 0xff), 2).PadLeft(8, '0');
            reversed = change_crcint(crcstr);
            crcstr = System.Convert.ToString((crcint & 0xff), 2).PadLeft(8, '0');
            reversed = change_crcint(crcstr) + reversed;
            // Convert.ToInt16 gives a negative number for values of 0x8000 and up, e.g. "8000"
            // gives -32768; the mask brings it back to the unsigned 0x8000 that UpdateCrc expects.
            crcint = (Convert.ToInt16(reversed, 16) & 0x0000ffff);
            // Bytes are folded in from index 0 upward, one UpdateCrc call per byte, so the order
            // of Datain matters.
            while (Length > 0)
            {
                ch = byteArray[ind];
                crcint = UpdateCrc(ch, crcint);
                ind++; Length--;
            }
            // The complement also sets the int's upper 16 bits; the two masks keep only the low
            // and high byte, and the low byte is written first, so a complemented value whose low
            // 16 bits are 0x1234 gives CRCout "3412".
            crcint = ~crcint;
            crcbyte[0] = Convert.ToByte(crcint & 0xff);
            crcbyte[1] = Convert.ToByte((crcint >> 8) & 0xff);
            // CRCout is always four uppercase hex digits and the callers append it straight after
            // the payload, low byte first on the wire.
            CRCout = ByteArrayToHexString(crcbyte);

        }
        #endregion

		#region 
		public static bool _DirectComd(string data,ref byte[] resive)         
        {
             String receivedData=null,crcstr=null;
             int orderquance=0;
             // data is hex text: characters 0-1 pick the header, characters 2-3 are the flags byte
             // and everything after them is sent as given.
             int order=Convert.ToInt32(data.Substring(2, 2), 16);
             // The lowest bit of the flags is forced on: 02 becomes 03, 03 stays 03.
             if (order % 2 == 0)
             {
                 order += 1;
             }
             // Only Form1.mode values 1 and 2 build a frame. In mode 1 no CRC is added; the prefix
             // "f0" (lowercase only) selects header byte C3, anything else C2.
             if (Form1.mode == 1)
             {
                 if (data.Substring(0, 2)=="f0")
                 {
                     receivedData = data.Substring(4, data.Length - 4);
                     receivedData = "FEC3" + order.ToString("X2") + receivedData + "EF";
                 }
                 else
                 {
                     receivedData = data.Substring(4, data.Length - 4);
                     receivedData = "FEC2" + order.ToString("X2") + receivedData + "EF";
                 }
             }
             else if (Form1.mode == 2)
             {
                 // In mode 2 an "f0" prefix sends the bytes after the flags with header C3 and no
                 // computed CRC.
                 if (data.Substring(0, 2)=="f0")
                 {
                     receivedData = data.Substring(4, data.Length - 4);
                     receivedData = "FEC3" + order.ToString("X2") + receivedData + "EF";
                 }
                 else
                 {
                     receivedData = data.Substring(4, data.Length - 4);                     
                     // The CRC length counts the flags byte plus the body bytes. Example: data
                     // "0002AABB" gives body "AABB", flags 03, and the CRC over 03 AA BB with
                     // Length 1 + 4/2 = 3, so the frame is FE C3 03 AA BB plus two CRC bytes and
                     // EF.
                     ComputeCrc15693("83c8", order.ToString("X2") + receivedData, 1+receivedData.Length/2,ref crcstr);
                     receivedData = "FEC3" + order.ToString("X2") + receivedData + crcstr + "EF";
                 }
             }
             byte[] sendData = HexStringToByteArray(receivedData);
             // Discarding unread input before the write means the loop below sees only bytes that
             // arrive after this command, so this call has to stay ahead of Write.
             Form1._serialPort.DiscardInBuffer();
			 // Stuffing comes after the CRC, so the CRC covers the unescaped bytes and is itself
			 // escaped when it contains FD, FE or EF.
			 sendData=transfer_chage(sendData);

            Form1._serialPort.Write(sendData, 0, sendData.Length);
            // The log holds the stuffed frame as actually sent, and _putoutdata is raised with it
            // before the reply is read.
            Form1.serialPort_Data_Out = ByteArrayToHexString(sendData);
            Form1._putoutdata = true;

            byte[] event_Data = new byte[1];
            byte[] resultData_end = new byte[256];
            // Reads one byte at a time until the first EF; since stuffing keeps EF out of frame
            // bodies, that EF ends the reply. SerialPort.Read blocks according to the port's
            // ReadTimeout and throws TimeoutException when it expires, which is not caught here.
            do
            {
                Form1._serialPort.Read(event_Data, 0, 1);
                // The buffer doubles when full, 256 to 512 and so on, so long multi-block replies
                // still fit.
                if (orderquance == resultData_end.Length)
                {
                    Array.Resize(ref resultData_end, orderquance * 2);    //多块回复可超过 256 字节
                }
                resultData_end[orderquance] = event_Data[0];
                orderquance++;
            } while (event_Data[0] != 0xEF);
            // Copies the collected bytes into an array of exactly the received length so Length
            // can be used as the frame size below.
            event_Data = new byte[orderquance];
            orderquance = 0;
            for (; orderquance < event_Data.Length; orderquance++)
            {
                event_Data[orderquance] = resultData_end[orderquance];
            }
			
            // The received log keeps the reply still stuffed, before resive_chage runs.
            Form1.serialPort_Data_In=ByteArrayToHexString(event_Data);
			event_Data=resive_chage(event_Data);
            // A 00 at index 2 of the unstuffed reply counts as success. resive then gets indices 3
            // up to Length-4, dropping FE, bytes 1 and 2 and the last three bytes including EF: a
            // 9-byte reply FE C3 00 11 22 33 x y EF yields 11 22 33.
            if (event_Data[0] == 0xFE && event_Data[2] == 0x00)
            {
                resive = new byte[event_Data.Length - 6];
                orderquance = 3;
                for (; orderquance < event_Data.Length - 3; orderquance++)
                {
                    resive[orderquance - 3] = event_Data[orderquance];
                }
                return true;
            }
            else
            {
                // Otherwise resive keeps everything from index 2 up to the byte before EF, so the
                // status byte stays first: FE C3 01 0F EF yields 01 0F. Both slicings assume the
                // reply is long enough, six bytes for the first and three for this one.
                resive = new byte[event_Data.Length - 3];
                orderquance = 2;
                for (; orderquance < event_Data.Length - 1; orderquance++)
                {
                    resive[orderquance - 2] = event_Data[orderquance];
                }
                return false;
            }
        }

        public static bool _Read_Single(string data,ref byte[] resive)
        {
             String receivedData=null;
             int orderquance=0;
             // From here on, characters 0-1 of data are the flags byte and the rest of data is
             // copied after a fixed command byte.
             int order=Convert.ToInt32(data.Substring(0, 2), 16);
             if (order % 2 == 0)
             {
                 order += 1;
             }
             
             if (Form1.mode == 1)
             {
                 receivedData = data.Substring(2, data.Length - 2);
                 // Command byte 20 follows the flags; ISO 15693 assigns 20 to reading a single
                 // block. Example: "0205" builds FE C2 03 20 05 EF in mode 1.
                 receivedData = "FEC2" + order.ToString("X2") + "20" + receivedData + "EF";
             }
             else if (Form1.mode == 2)
             {
                 String crcstr=null;
                 receivedData = data.Substring(2, data.Length - 2);
                 // The CRC covers flags, command and body, hence 2 plus the body's byte count: for
                 // "0205" that is 3 bytes, 03 20 05, and the frame becomes FE C3 03 20 05, two CRC
                 // bytes and EF.
                 ComputeCrc15693("83c8", order.ToString("X2") + "20" + receivedData, 2+receivedData.Length/2,ref crcstr);
                 receivedData = "FEC3" + order.ToString("X2") + "20" + receivedData + crcstr+ "EF";
             }
             byte[] sendData = HexStringToByteArray(receivedData);
             Form1._serialPort.DiscardInBuffer();
			 sendData=transfer_chage(sendData);
             Form1._serialPort.Write(sendData, 0, sendData.Length);
            Form1.serialPort_Data_Out = ByteArrayToHexString(sendData);
            Form1._putoutdata = true;

            byte[] event_Data = new byte[1];
            // This buffer stays at 256 bytes, so one reply frame including its stuffing has to fit
            // in it.
            byte[] resultData_end = new byte[256];
            do
            {
                Form1._serialPort.Read(event_Data, 0, 1);
                resultData_end[orderquance] = event_Data[0];
                orderquance++;
            } while (event_Data[0] != 0xEF);
            event_Data = new byte[orderquance];
            orderquance = 0;
            for (; orderquance < event_Data.Length; orderquance++)
            {
                event_Data[orderquance] = resultData_end[orderquance];
            }
			
            Form1.serialPort_Data_In = ByteArrayToHexString(event_Data);
			event_Data=resive_chage(event_Data);
            // Success needs status 00 and more than eight bytes, i.e. at least three payload
            // bytes: a 9-byte reply FE C3 00 p1 p2 p3 x y EF gives resive p1 p2 p3, while a
            // shorter reply with status 00 goes to the error slicing.
            if (event_Data[0] == 0xFE && event_Data[2] == 0x00 && event_Data.Length > 8)
            {
                resive = new byte[event_Data.Length - 6];
                orderquance = 3;
                for (; orderquance < event_Data.Length - 3; orderquance++)
                {
                    resive[orderquance - 3] = event_Data[orderquance];
                }
                return true;
            }
            else
            {
                resive = new byte[event_Data.Length - 3];
                orderquance = 2;
                for (; orderquance < event_Data.Length - 1; orderquance++)
                {
                    resive[orderquance - 2] = event_Data[orderquance];
                }
                return false;
            }
        }

        public static bool _Write_Single(string data, ref byte[] resive)        
        {
            String receivedData=null;
            int orderquance=0;
            int order=Convert.ToInt32(data.Substring(0, 2), 16);
            if (order % 2 == 0)
            {
                order += 1;
            }
            
            if (Form1.mode == 1)
            {
                receivedData = data.Substring(2, data.Length - 2);
                // Command byte 21 follows the flags and the rest of data is appended unchanged,
                // e.g. "0205AABBCCDD" becomes FE C2 03 21 05 AA BB CC DD EF in mode 1.
                receivedData = "FEC2" + order.ToString("X2") + "21" + receivedData + "EF";
            }
            else if (Form1.mode == 2)
            {
                String crcstr=null;
                receivedData = data.Substring(2, data.Length - 2);
                // Here the CRC length is 2 + 5 = 7 bytes for that example, 03 21 05 AA BB CC DD.
                ComputeCrc15693("83c8", order.ToString("X2") + "21" + receivedData, 2+receivedData.Length/2,ref crcstr);
                receivedData = "FEC3" + order.ToString("X2") + "21" + receivedData + crcstr + "EF";
            }
            byte[] sendData = HexStringToByteArray(receivedData);
            Form1._serialPort.DiscardInBuffer();
			sendData=transfer_chage(sendData);
            Form1._serialPort.Write(sendData, 0, sendData.Length);
            Form1.serialPort_Data_Out = ByteArrayToHexString(sendData);
            Form1._putoutdata = true;

            byte[] event_Data = new byte[1];
            byte[] resultData_end = new byte[256];
            do
            {
                Form1._serialPort.Read(event_Data, 0, 1);
                resultData_end[orderquance] = event_Data[0];
                orderquance++;
            } while (event_Data[0] != 0xEF);
            event_Data = new byte[orderquance];
            orderquance = 0;
            for (; orderquance < event_Data.Length; orderquance++)
            {
                event_Data[orderquance] = resultData_end[orderquance];
            }
			
            Form1.serialPort_Data_In = ByteArrayToHexString(event_Data);
			event_Data=resive_chage(event_Data);
            // Success is only the exact 7-byte reply of FE, one byte, 00, 00 and three final
            // bytes; resive then holds the single byte at index 3, which is 00. Any other shape,
            // including a longer reply with status 00, returns false with indices 2 to Length-2.
            if (event_Data[0] == 0xFE && event_Data[2] == 0x00 && event_Data[3] == 0x00 && event_Data.Length == 7)
            {
                resive = new byte[event_Data.Length - 6];
                orderquance = 3;
                for (; orderquance < event_Data.Length - 3; orderquance++)
                {
                    resive[orderquance - 3] = event_Data[orderquance];
                }
                return true;
            }
            else
            {
                resive = new byte[event_Data.Length - 3];
                orderquance = 2;
                for (; orderquance < event_Data.Length - 1; orderquance++)
                {
                    resive[orderquance - 2] = event_Data[orderquance];
                }
                return false;
            }
        }

        public static bool _Reset_to_Ready(string data,ref byte[] resive)      
        {
             String receivedData=null;
             int orderquance=0;
             int order=Convert.ToInt32(data.Substring(0, 2), 16);
             if (order % 2 == 0)
             {
                 order += 1;
             }
             
             if (Form1.mode == 1)
             {
                 receivedData = data.Substring(2, data.Length - 2);
                 // Command byte 26 follows the flags; in mode 1, "02" alone builds FE C2 03 26 EF
                 // with an empty body.
                 receivedData = "FEC2" + order.ToString("X2") + "26" + receivedData + "EF";
             }
             else if (Form1.mode == 2)
             {
                 String crcstr=null;
                 receivedData = data.Substring(2, data.Length - 2);
                 ComputeCrc15693("83c8", order.ToString("X2") + "26" + receivedData, 2+receivedData.Length/2,ref crcstr);
                 receivedData = "FEC3" + order.ToString("X2") + "26" + receivedData + crcstr + "EF";
             }
             byte[] sendData = HexStringToByteArray(receivedData);
             Form1._serialPort.DiscardInBuffer();
			 sendData=transfer_chage(sendData);
             Form1._serialPort.Write(sendData, 0, sendData.Length);
             Form1.serialPort_Data_Out = ByteArrayToHexString(sendData);
             Form1._putoutdata = true;

            byte[] event_Data = new byte[1];
            byte[] resultData_end = new byte[256];
            do
            {
                Form1._serialPort.Read(event_Data, 0, 1);
                resultData_end[orderquance] = event_Data[0];
                orderquance++;
            } while (event_Data[0] != 0xEF);
            event_Data = new byte[orderquance];
            orderquance = 0;
            for (; orderquance < event_Data.Length; orderquance++)
            {
                event_Data[orderquance] = resultData_end[orderquance];
            }
			
            Form1.serialPort_Data_In = ByteArrayToHexString(event_Data);
			event_Data=resive_chage(event_Data);
            // Uses the same 7-byte success shape as _Write_Single, so a success always hands back
            // resive = {00}.
            if (event_Data[0] == 0xFE && event_Data[2] == 0x00 && event_Data[3] == 0x00 && event_Data.Length == 7)
            {
                resive = new byte[event_Data.Length - 6];
                orderquance = 3;
                for (; orderquance < event_Data.Length - 3; orderquance++)
                {
                    resive[orderquance - 3] = event_Data[orderquance];
                }
                return true;
            }
            else
            {
                resive = new byte[event_Data.Length - 3];
                orderquance = 2;
                for (; orderquance < event_Data.Length - 1; orderquance++)
                {
                    resive[orderquance - 2] = event_Data[orderquance];
                }
                return false;
            }
        }

        public static bool _Stay_Quiet(string data,ref byte[] resive)
        {
             String receivedData=null;
             int orderquance=0;
             int order=Convert.ToInt32(data.Substring(0, 2), 16);
             if (order % 2 == 0)
             {
                 order += 1;
             }
             
             if (Form1.mode == 1)
             {
                 receivedData = data.Substring(2, data.Length - 2);
                 receivedData = "FEC2" + order.ToString("X2") + "02" + receivedData + "EF";
             }
             else if (Form1.mode == 2)
             {
                 String crcstr=null;
                 receivedData = data.Substring(2, data.Length - 2);
                 ComputeCrc15693("83c8", order.ToString("X2") + "02" + receivedData, 2+receivedData.Length/2,ref crcstr);
                 receivedData = "FEC3" + order.ToString("X2") + "02" + receivedData + crcstr + "EF";
             }
             // resive is set to empty before the length check so the early return still hands back
             // an array.
             resive = new byte[0];
             byte[] sendData = HexStringToByteArray(receivedData);
            // The unstuffed frame must be 13 bytes in mode 1 or 15 in mode 2: FE, C2 or C3, flags,
            // command 02 and EF make 5, plus 2 CRC bytes in mode 2, so the body after the flags
            // has to be exactly 8 bytes, 16 hex characters. Otherwise nothing is sent and false is
            // returned.
            if (sendData.Length != (Form1.mode == 2 ? 15 : 13))
            {
                return false;
            }
            else
            {
                Form1._serialPort.DiscardInBuffer();
				sendData=transfer_chage(sendData);
                Form1._serialPort.Write(sendData, 0, sendData.Length);
                Form1.serialPort_Data_Out = ByteArrayToHexString(sendData);
                Form1._putoutdata = true;

	            byte[] event_Data = new byte[1];
	            byte[] resultData_end = new byte[256];
	            do
	            {
	                Form1._serialPort.Read(event_Data, 0, 1);
	                resultData_end[orderquance] = event_Data[0];
	                orderquance++;
	            } while (event_Data[0] != 0xEF);
	            event_Data = new byte[orderquance];
	            orderquance = 0;
	            for (; orderquance < event_Data.Length; orderquance++)
	            {
	                event_Data[orderquance] = resultData_end[orderquance];
	            }
				
	            Form1.serialPort_Data_In = ByteArrayToHexString(event_Data);
				event_Data=resive_chage(event_Data);
                // Success here is status 10 in a 4-byte reply, FE x 10 EF, and resive stays empty.
                // A 4-byte reply with another status returns false with resive holding only that
                // status byte.
                if (((event_Data[0] == 0xFE) && (event_Data[2] == 0x10)) && (event_Data.Length == 4))
                {
                    resive = new byte[0];
                    return true;
                }
                else
                {
                    resive = new byte[event_Data.Length - 3];
                    orderquance = 2;
                    for (; orderquance < event_Data.Length - 1; orderquance++)
                    {
                        resive[orderquance - 2] = event_Data[orderquance];
                    }
                    return false;
                }
            }
        }

        public static bool _Inventory(string data, ref byte[] resive)
        {
            String receivedData=null;
            int orderquance=0;
            int order=Convert.ToInt32(data.Substring(0, 2), 16);
            if (order % 2 == 0)
            {
                order += 1;
            }
            
            if (Form1.mode == 1)
            {
                receivedData = data.Substring(2, data.Length - 2);
                // Command byte 01 follows the flags; "26" + "00" would give flags 27 and the frame
                // FE C2 27 01 00 EF in mode 1.
                receivedData = "FEC2" + order.ToString("X2") + "01" + receivedData + "EF";
            }
            else if (Form1.mode == 2)
            {
                String crcstr=null;
                receivedData = data.Substring(2, data.Length - 2);
                ComputeCrc15693("83c8", order.ToString("X2") + "01" + receivedData, 2+receivedData.Length/2,ref crcstr);
                receivedData = "FEC3" + order.ToString("X2") + "01" + receivedData + crcstr + "EF";
            }
            byte[] sendData = HexStringToByteArray(receivedData);
            Form1._serialPort.DiscardInBuffer();
			sendData=transfer_chage(sendData);
            Form1._serialPort.Write(sendData, 0, sendData.Length);
            Form1.serialPort_Data_Out = ByteArrayToHexString(sendData);
            Form1._putoutdata = true;

            byte[] event_Data = new byte[1];
            byte[] resultData_end = new byte[256];
            do
            {
                Form1._serialPort.Read(event_Data, 0, 1);
                resultData_end[orderquance] = event_Data[0];
                orderquance++;
            } while (event_Data[0] != 0xEF);
            event_Data = new byte[orderquance];
            orderquance = 0;
            for (; orderquance < event_Data.Length; orderquance++)
            {
                event_Data[orderquance] = resultData_end[orderquance];
            }
			
            Form1.serialPort_Data_In = ByteArrayToHexString(event_Data);
			event_Data=resive_chage(event_Data);
            // Any reply with status 00 counts as success: a 6-byte reply gives an empty resive and
            // each extra byte adds one payload byte, e.g. 14 bytes give 8.
            if (event_Data[0] == 0xFE && event_Data[2] == 0x00)
            {
                resive = new byte[event_Data.Length - 6];
                orderquance = 3;
                for (; orderquance < event_Data.Length - 3; orderquance++)
                {
                    resive[orderquance - 3] = event_Data[orderquance];
                }
                return true;
            }
            else
            {
                resive = new byte[event_Data.Length - 3];
                orderquance = 2;
                for (; orderquance < event_Data.Length - 1; orderquance++)
                {
                    resive[orderquance - 2] = event_Data[orderquance];
                }
                return false;
            }
        }

        public static bool _Select(string data,ref byte[] resive)
        {
            String receivedData=null;
            int orderquance=0;
            int order=Convert.ToInt32(data.Substring(0, 2), 16);
            if (order % 2 == 0)
            {
                // Setting bit 0 on an even flags value: 0x22 becomes 0x23, while odd values pass
                // unchanged.
                order += 1;
            }
            
            if (Form1.mode == 1)
            {
                receivedData = data.Substring(2, data.Length - 2);
                // Command byte 25 follows the flags, with the rest of data copied unchanged after
                // it.
                receivedData = "FEC2" + order.ToString("X2") + "25" + receivedData + "EF";
            }
            else if (Form1.mode == 2)
            {
                String crcstr=null;
                receivedData = data.Substring(2, data.Length - 2);
                ComputeCrc15693("83c8", order.ToString("X2") + "25" + receivedData, 2+receivedData.Length/2,ref crcstr);
                receivedData = "FEC3" + order.ToString("X2") + "25" + receivedData + crcstr + "EF";
            }
            byte[] sendData = HexStringToByteArray(receivedData);
            Form1._serialPort.DiscardInBuffer();
			sendData=transfer_chage(sendData);
            Form1._serialPort.Write(sendData, 0, sendData.Length);
            Form1.serialPort_Data_Out = ByteArrayToHexString(sendData);
            Form1._putoutdata = true;

            byte[] event_Data = new byte[1];
            byte[] resultData_end = new byte[256];
            do
            {
                Form1._serialPort.Read(event_Data, 0, 1);
                resultData_end[orderquance] = event_Data[0];
                orderquance++;
            } while (event_Data[0] != 0xEF);
            event_Data = new byte[orderquance];
            orderquance = 0;
            for (; orderquance < event_Data.Length; orderquance++)
            {
                event_Data[orderquance] = resultData_end[orderquance];
            }
			
            Form1.serialPort_Data_In = ByteArrayToHexString(event_Data);
			event_Data=resive_chage(event_Data);
            // Same exact 7-byte success rule as the write commands; a reply of 8 bytes or more is
            // reported as false even with status 00.
            if (event_Data[0] == 0xFE && event_Data[2] == 0x00 && event_Data[3] == 0x00 && event_Data.Length == 7)
            {
                resive = new byte[event_Data.Length - 6];
                orderquance = 3;
                for (; orderquance < event_Data.Length - 3; orderquance++)
                {
                    resive[orderquance - 3] = event_Data[orderquance];
                }
                return true;
            }
            else
            {
                resive = new byte[event_Data.Length - 3];
                orderquance = 2;
                for (; orderquance < event_Data.Length - 1; orderquance++)
                {
                    resive[orderquance - 2] = event_Data[orderquance];
                }
                return false;
            }
        }

        public static bool _Lock_Block(string data, ref byte[] resive)
        {
            String receivedData=null;
            int orderquance=0;
            int order=Convert.ToInt32(data.Substring(0, 2), 16);
            if (order % 2 == 0)
            {
                order += 1;
            }
            
            if (Form1.mode == 1)
            {
                receivedData = data.Substring(2, data.Length - 2);
                // Command byte 22 follows the flags; "0206" builds FE C2 03 22 06 EF in mode 1.
                receivedData = "FEC2" + order.ToString("X2") + "22" + receivedData + "EF";
            }
            else if (Form1.mode == 2)
            {
                String crcstr=null;
                receivedData = data.Substring(2, data.Length - 2);
                ComputeCrc15693("83c8", order.ToString("X2") + "22" + receivedData, 2+receivedData.Length/2,ref crcstr);
                receivedData = "FEC3" + order.ToString("X2") + "22" + receivedData + crcstr + "EF";
            }
            byte[] sendData = HexStringToByteArray(receivedData);
            Form1._serialPort.DiscardInBuffer();
			sendData=transfer_chage(sendData);
            Form1._serialPort.Write(sendData, 0, sendData.Length);
            Form1.serialPort_Data_Out = ByteArrayToHexString(sendData);
            Form1._putoutdata = true;

            byte[] event_Data = new byte[1];
            byte[] resultData_end = new byte[256];
            do
            {
                Form1._serialPort.Read(event_Data, 0, 1);
                resultData_end[orderquance] = event_Data[0];
                orderquance++;
            } while (event_Data[0] != 0xEF);
            event_Data = new byte[orderquance];
            orderquance = 0;
            for (; orderquance < event_Data.Length; orderquance++)
            {
                event_Data[orderquance] = resultData_end[orderquance];
            }
			
            Form1.serialPort_Data_In = ByteArrayToHexString(event_Data);
			event_Data=resive_chage(event_Data);
            if (event_Data[0] == 0xFE && event_Data[2] == 0x00 && event_Data[3] == 0x00 && event_Data.Length == 7)
            {
                resive = new byte[event_Data.Length - 6];
                orderquance = 3;
                for (; orderquance < event_Data.Length - 3; orderquance++)
                {
                    resive[orderquance - 3] = event_Data[orderquance];
                }
                return true;
            }
            else
            {
                resive = new byte[event_Data.Length - 3];
                orderquance = 2;
                for (; orderquance < event_Data.Length - 1; orderquance++)
                {
                    resive[orderquance - 2] = event_Data[orderquance];
                }
                return false;
            }
        }

        public static bool _Read_Mulblock(string data, ref byte[] resive)
        {
            String receivedData=null;
            int orderquance=0;
            int order=Convert.ToInt32(data.Substring(0, 2), 16);
            if (order % 2 == 0)
            {
                order += 1;
            }
            
            if (Form1.mode == 1)
            {
                receivedData = data.Substring(2, data.Length - 2);
                // Command byte 23 follows the flags; "020102" builds FE C2 03 23 01 02 EF in mode
                // 1.
                receivedData = "FEC2" + order.ToString("X2") + "23" + receivedData + "EF";
            }
            else if (Form1.mode == 2)
            {
                String crcstr=null;
                receivedData = data.Substring(2, data.Length - 2);
                ComputeCrc15693("83c8", order.ToString("X2") + "23" + receivedData,2+ receivedData.Length/2,ref crcstr);
                receivedData = "FEC3" + order.ToString("X2") + "23" + receivedData + crcstr + "EF";
            }
            byte[] sendData = HexStringToByteArray(receivedData);
            Form1._serialPort.DiscardInBuffer();
			sendData=transfer_chage(sendData);
            Form1._serialPort.Write(sendData, 0, sendData.Length);
            Form1.serialPort_Data_Out = ByteArrayToHexString(sendData);
            Form1._putoutdata = true;

            byte[] event_Data = new byte[1];
            byte[] resultData_end = new byte[256];
            do
            {
                Form1._serialPort.Read(event_Data, 0, 1);
                // Doubling keeps reading past 256 bytes, which a long multi-block reply can need
                // once stuffing is counted.
                if (orderquance == resultData_end.Length)
                {
                    Array.Resize(ref resultData_end, orderquance * 2);    //多块回复可超过 256 字节
                }
                resultData_end[orderquance] = event_Data[0];
                orderquance++;
            } while (event_Data[0] != 0xEF);
            event_Data = new byte[orderquance];
            orderquance = 0;
            for (; orderquance < event_Data.Length; orderquance++)
            {
                event_Data[orderquance] = resultData_end[orderquance];
            }
			
            Form1.serialPort_Data_In = ByteArrayToHexString(event_Data);
			event_Data=resive_chage(event_Data);
            // Success needs status 00 and more than nine bytes, one more than _Read_Single, so at
            // least four payload bytes: a 10-byte reply yields a 4-byte resive.
            if (event_Data[0] == 0xFE && event_Data[2] == 0x00 && event_Data.Length > 9)
            {
                resive = new byte[event_Data.Length - 6];
                orderquance = 3;
                for (; orderquance < event_Data.Length - 3; orderquance++)
                {
                    resive[orderquance - 3] = event_Data[orderquance];
                }
                return true;
            }
            else
            {
                resive = new byte[event_Data.Length - 3];
                orderquance = 2;
                for (; orderquance < event_Data.Length - 1; orderquance++)
                {
                    resive[orderquance - 2] = event_Data[orderquance];
                }
                return false;
            }
        }

        public static bool _Write_AFI(string data, ref byte[] resive)
        {
            String receivedData=null;
            int orderquance=0;
            int order=Convert.ToInt32(data.Substring(0, 2), 16);
            if (order % 2 == 0)
            {
                order += 1;
            }
            
            if (Form1.mode == 1)
            {
                receivedData = data.Substring(2, data.Length - 2);
                // Command byte 27 follows the flags; "0207" builds FE C2 03 27 07 EF in mode 1.
                receivedData = "FEC2" + order.ToString("X2") + "27" + receivedData + "EF";
            }
            else if (Form1.mode == 2)
            {
                String crcstr=null;
                receivedData = data.Substring(2, data.Length - 2);
                ComputeCrc15693("83c8", order.ToString("X2") + "27" + receivedData, 2+receivedData.Length/2,ref crcstr);
                receivedData = "FEC3" + order.ToString("X2") + "27" + receivedData + crcstr + "EF";
            }
            byte[] sendData = HexStringToByteArray(receivedData);
            Form1._serialPort.DiscardInBuffer();
			sendData=transfer_chage(sendData);
            Form1._serialPort.Write(sendData, 0, sendData.Length);
            Form1.serialPort_Data_Out = ByteArrayToHexString(sendData);
            Form1._putoutdata = true;

            byte[] event_Data = new byte[1];
            byte[] resultData_end = new byte[256];
            do
            {
                Form1._serialPort.Read(event_Data, 0, 1);
                resultData_end[orderquance] = event_Data[0];
                orderquance++;
            } while (event_Data[0] != 0xEF);
            event_Data = new byte[orderquance];
            orderquance = 0;
            for (; orderquance < event_Data.Length; orderquance++)
            {
                event_Data[orderquance] = resultData_end[orderquance];
            }
			
            Form1.serialPort_Data_In = ByteArrayToHexString(event_Data);
			event_Data=resive_chage(event_Data);
            // As with the other write-style commands, success yields resive = {00} and anything
            // else returns the status onward.
            if (event_Data[0] == 0xFE && event_Data[2] == 0x00 && event_Data[3] == 0x00 && event_Data.Length == 7)
            {
                resive = new byte[event_Data.Length - 6];
                orderquance = 3;
                for (; orderquance < event_Data.Length - 3; orderquance++)
                {
                    resive[orderquance - 3] = event_Data[orderquance];
                }
                return true;
            }
            else
            {
                resive = new byte[event_Data.Length - 3];
                orderquance = 2;
                for (; orderquance < event_Data.Length - 1; orderquance++)
                {
                    resive[orderquance - 2] = event_Data[orderquance];
                }
                return false;
            }
        }

        public static bool _Lock_AFI(string data, ref byte[] resive)
        {
            String receivedData=null;
            int orderquance=0;
            int order=Convert.ToInt32(data.Substring(0, 2), 16);
            if (order % 2 == 0)
            {
                order += 1;
            }
            
            if (Form1.mode == 1)
            {
                receivedData = data.Substring(2, data.Length - 2);
                // Command byte 28 follows the flags; here the body may be empty, giving FE C2 03
                // 28 EF for data "02".
                receivedData = "FEC2" + order.ToString("X2") + "28" + receivedData + "EF";
            }
            else if (Form1.mode == 2)
            {
                String crcstr=null;
                receivedData = data.Substring(2, data.Length - 2);
                ComputeCrc15693("83c8", order.ToString("X2") + "28" + receivedData, 2+receivedData.Length/2,ref crcstr);
                receivedData = "FEC3" + order.ToString("X2") + "28" + receivedData + crcstr + "EF";
            }
            byte[] sendData = HexStringToByteArray(receivedData);
            Form1._serialPort.DiscardInBuffer();
			sendData=transfer_chage(sendData);
            Form1._serialPort.Write(sendData, 0, sendData.Length);
            Form1.serialPort_Data_Out = ByteArrayToHexString(sendData);
            Form1._putoutdata = true;

            byte[] event_Data = new byte[1];
            byte[] resultData_end = new byte[256];
            do
            {
                Form1._serialPort.Read(event_Data, 0, 1);
                resultData_end[orderquance] = event_Data[0];
                orderquance++;
            } while (event_Data[0] != 0xEF);
            event_Data = new byte[orderquance];
            orderquance = 0;
            for (; orderquance < event_Data.Length; orderquance++)
            {
                event_Data[orderquance] = resultData_end[orderquance];
            }
			
            Form1.serialPort_Data_In = ByteArrayToHexString(event_Data);
			event_Data=resive_chage(event_Data);
            if (event_Data[0] == 0xFE && event_Data[2] == 0x00 && event_Data[3] == 0x00 && event_Data.Length == 7)
            {
                resive = new byte[event_Data.Length - 6];
                orderquance = 3;
                for (; orderquance < event_Data.Length - 3; orderquance++)
                {
                    resive[orderquance - 3] = event_Data[orderquance];
                }
                return true;
            }
            else
            {
                resive = new byte[event_Data.Length - 3];
                orderquance = 2;
                for (; orderquance < event_Data.Length - 1; orderquance++)
                {
                    resive[orderquance - 2] = event_Data[orderquance];
                }
                return false;
            }
        }

        public static bool _Write_DSFID(string data, ref byte[] resive)
        {
           String receivedData=null;
            int orderquance=0;
            int order=Convert.ToInt32(data.Substring(0, 2), 16);
            if (order % 2 == 0)
            {
                order += 1;
            }
            
            if (Form1.mode == 1)
            {
                receivedData = data.Substring(2, data.Length - 2);
                // Command byte 29 follows the flags; "0210" builds FE C2 03 29 10 EF in mode 1.
                receivedData = "FEC2" + order.ToString("X2") + "29" + receivedData + "EF";
            }
            else if (Form1.mode == 2)
            {
                String crcstr=null;
                receivedData = data.Substring(2, data.Length - 2);
                // CRC length for "0210" is 2 + 1 = 3 bytes, 03 29 10.
                ComputeCrc15693("83c8", order.ToString("X2") + "29" + receivedData,2+ receivedData.Length/2,ref crcstr);
                receivedData = "FEC3" + order.ToString("X2") + "29" + receivedData + crcstr + "EF";
            }
            byte[] sendData = HexStringToByteArray(receivedData);
            Form1._serialPort.DiscardInBuffer();
			sendData=transfer_chage(sendData);
            Form1._serialPort.Write(sendData, 0, sendData.Length);
            Form1.serialPort_Data_Out = ByteArrayToHexString(sendData);
            Form1._putoutdata = true;

            byte[] event_Data = new byte[1];
            byte[] resultData_end = new byte[256];
            do
            {
                Form1._serialPort.Read(event_Data, 0, 1);
                resultData_end[orderquance] = event_Data[0];
                orderquance++;
            } while (event_Data[0] != 0xEF);
            event_Data = new byte[orderquance];
            orderquance = 0;
            for (; orderquance < event_Data.Length; orderquance++)
            {
                event_Data[orderquance] = resultData_end[orderquance];
            }
			
            Form1.serialPort_Data_In = ByteArrayToHexString(event_Data);
			event_Data=resive_chage(event_Data);
            if (event_Data[0] == 0xFE && event_Data[2] == 0x00 && event_Data[3] == 0x00 && event_Data.Length == 7)
            {
                resive = new byte[event_Data.Length - 6];
                orderquance = 3;
                for (; orderquance < event_Data.Length - 3; orderquance++)
                {
                    resive[orderquance - 3] = event_Data[orderquance];
                }
                return true;
            }
            else
            {
                resive = new byte[event_Data.Length - 3];
                orderquance = 2;
                for (; orderquance < event_Data.Length - 1; orderquance++)
                {
                    resive[orderquance - 2] = event_Data[orderquance];
                }
                return false;
            }
        }

        public static bool _Lock_DSFID(string data,ref byte[] resive)
        {
            String receivedData=null;
            int orderquance=0;
            int order= Convert.ToInt32(data.Substring(0, 2), 16);
            if (order % 2 == 0)
            {
                order += 1;
            }
            
            if (Form1.mode == 1)
            {
                receivedData = data.Substring(2, data.Length - 2);
                // Command byte 2A follows the flags; like the others the flags byte is written
                // with "X2", so 3 becomes "03".
                receivedData = "FEC2" + order.ToString("X2") + "2A" + receivedData + "EF";
            }
            else if (Form1.mode == 2)
            {
                String crcstr=null;
                receivedData = data.Substring(2, data.Length - 2);
                ComputeCrc15693("83c8", order.ToString("X2") + "2A" + receivedData,2+ receivedData.Length/2,ref crcstr);
                receivedData = "FEC3" + order.ToString("X2") + "2A" + receivedData + crcstr + "EF";
            }
            byte[] sendData = HexStringToByteArray(receivedData);
            Form1._serialPort.DiscardInBuffer();
			sendData=transfer_chage(sendData);
            Form1._serialPort.Write(sendData, 0, sendData.Length);
            Form1.serialPort_Data_Out = ByteArrayToHexString(sendData);
            Form1._putoutdata = true;

            byte[] event_Data = new byte[1];
            byte[] resultData_end = new byte[256];
            do
            {
                Form1._serialPort.Read(event_Data, 0, 1);
                resultData_end[orderquance] = event_Data[0];
                orderquance++;
            } while (event_Data[0] != 0xEF);
            event_Data = new byte[orderquance];
            orderquance = 0;
            for (; orderquance < event_Data.Length; orderquance++)
            {
                event_Data[orderquance] = resultData_end[orderquance];
            }
			
            Form1.serialPort_Data_In = ByteArrayToHexString(event_Data);
			event_Data=resive_chage(event_Data);
            if (event_Data[0] == 0xFE && event_Data[2] == 0x00 && event_Data[3] == 0x00 && event_Data.Length == 7)
            {
                resive = new byte[event_Data.Length - 6];
                orderquance = 3;
                for (; orderquance < event_Data.Length - 3; orderquance++)
                {
                    resive[orderquance - 3] = event_Data[orderquance];
                }
                return true;
            }
            else
            {
                resive = new byte[event_Data.Length - 3];
                orderquance = 2;
                for (; orderquance < event_Data.Length - 1; orderquance++)
                {
                    resive[orderquance - 2] = event_Data[orderquance];
                }
                return false;
            }
        }

        public static bool _Get_Sysinfo(string data, ref byte[] resive)
        {
            String receivedData=null;
            int orderquance=0;
            int order=Convert.ToInt32(data.Substring(0, 2), 16);
            if (order % 2 == 0)
            {
                order += 1;
            }
            
            if (Form1.mode == 1)
            {
                receivedData = data.Substring(2, data.Length - 2);
                // Command byte 2B follows the flags, usually with no body, e.g. "02" gives FE C2
                // 03 2B EF.
                receivedData = "FEC2" + order.ToString("X2") + "2B" + receivedData + "EF";
            }
            else if (Form1.mode == 2)
            {
                String crcstr=null;
                receivedData = data.Substring(2, data.Length - 2);
                ComputeCrc15693("83c8", order.ToString("X2") + "2B" + receivedData,2+ receivedData.Length/2,ref crcstr);
                receivedData = "FEC3" + order.ToString("X2") + "2B" + receivedData + crcstr + "EF";
            }
            byte[] sendData = HexStringToByteArray(receivedData);
            Form1._serialPort.DiscardInBuffer();
			sendData=transfer_chage(sendData);
            Form1._serialPort.Write(sendData, 0, sendData.Length);
            Form1.serialPort_Data_Out = ByteArrayToHexString(sendData);
            Form1._putoutdata = true;

            byte[] event_Data = new byte[1];
            byte[] resultData_end = new byte[256];
            do
            {
                Form1._serialPort.Read(event_Data, 0, 1);
                resultData_end[orderquance] = event_Data[0];
                orderquance++;
            } while (event_Data[0] != 0xEF);
            event_Data = new byte[orderquance];
            orderquance = 0;
            for (; orderquance < event_Data.Length; orderquance++)
            {
                event_Data[orderquance] = resultData_end[orderquance];
            }
			
            Form1.serialPort_Data_In = ByteArrayToHexString(event_Data);
			event_Data=resive_chage(event_Data);
            // Any status 00 counts as success here, so the payload length is simply the reply
            // length minus six.
            if (event_Data[0] == 0xFE && event_Data[2] == 0x00)
            {
                resive = new byte[event_Data.Length - 6];
                orderquance = 3;
                for (; orderquance < event_Data.Length - 3; orderquance++)
                {
                    resive[orderquance - 3] = event_Data[orderquance];
                }
                return true;
            }
            else
            {
                resive = new byte[event_Data.Length - 3];
                orderquance = 2;
                for (; orderquance < event_Data.Length - 1; orderquance++)
                {
                    resive[orderquance - 2] = event_Data[orderquance];
                }
                return false;
            }
        }

        public static bool _Get_Mulblock_Security(string data, ref byte[] resive)
        {
            String receivedData=null;
            int orderquance=0;
            int order=Convert.ToInt32(data.Substring(0, 2), 16);
            if (order % 2 == 0)
            {
                order += 1;
            }
            
            if (Form1.mode == 1)
            {
                receivedData = data.Substring(2, data.Length - 2);
                // Command byte 2C follows the flags; "020003" builds FE C2 03 2C 00 03 EF in mode
                // 1.
                receivedData = "FEC2" + order.ToString("X2") + "2C" + receivedData + "EF";
            }
            else if (Form1.mode == 2)
            {
                String crcstr=null;
                receivedData = data.Substring(2, data.Length - 2);
                ComputeCrc15693("83c8", order.ToString("X2") + "2C" + receivedData, 2+receivedData.Length/2,ref crcstr);
                receivedData = "FEC3" + order.ToString("X2") + "2C" + receivedData + crcstr + "EF";
            }
            byte[] sendData = HexStringToByteArray(receivedData);
            Form1._serialPort.DiscardInBuffer();
			sendData=transfer_chage(sendData);
            Form1._serialPort.Write(sendData, 0, sendData.Length);
            Form1.serialPort_Data_Out = ByteArrayToHexString(sendData);
            Form1._putoutdata = true;

            byte[] event_Data = new byte[1];
            byte[] resultData_end = new byte[256];
            do
            {
                Form1._serialPort.Read(event_Data, 0, 1);
                // Like _Read_Multblock's loop, this one grows the buffer, since a security-status
                // reply for many blocks can exceed 256 bytes.
                if (orderquance == resultData_end.Length)
                {
                    Array.Resize(ref resultData_end, orderquance * 2);    //多块回复可超过 256 字节
                }
                resultData_end[orderquance] = event_Data[0];
                orderquance++;
            } while (event_Data[0] != 0xEF);
            event_Data = new byte[orderquance];
            orderquance = 0;
            for (; orderquance < event_Data.Length; orderquance++)
            {
                event_Data[orderquance] = resultData_end[orderquance];
            }
			
            Form1.serialPort_Data_In = ByteArrayToHexString(event_Data);
			event_Data=resive_chage(event_Data);
            if (event_Data[0] == 0xFE && event_Data[2] == 0x00)
            {
                resive = new byte[event_Data.Length - 6];
                orderquance = 3;
                for (; orderquance < event_Data.Length - 3; orderquance++)
                {
                    resive[orderquance - 3] = event_Data[orderquance];
                }
                return true;
            }
            else
            {
                resive = new byte[event_Data.Length - 3];
                orderquance = 2;
                for (; orderquance < event_Data.Length - 1; orderquance++)
                {
                    resive[orderquance - 2] = event_Data[orderquance];
                }
                return false;
            }
        }

        public static bool _Get_Random_Number(string data, ref byte[] resive)
        {
            String receivedData=null;
            int orderquance=0;
            int order=Convert.ToInt32(data.Substring(0, 2), 16);
            if (order % 2 == 0)
            {
                order += 1;
            }
            
            if (Form1.mode == 1)
            {
                receivedData = data.Substring(2, data.Length - 2);
                // Command byte B2 follows the flags; the rest of data is appended unchanged.
                receivedData = "FEC2" + order.ToString("X2") + "B2" + receivedData + "EF";
            }
            else if (Form1.mode == 2)
            {
                String crcstr=null;
                receivedData = data.Substring(2, data.Length - 2);
                ComputeCrc15693("83c8", order.ToString("X2") + "B2" + receivedData, 2+receivedData.Length/2,ref crcstr);
                receivedData = "FEC3" + order.ToString("X2") + "B2" + receivedData + crcstr + "EF";
            }
            byte[] sendData = HexStringToByteArray(receivedData);
            Form1._serialPort.DiscardInBuffer();
			sendData=transfer_chage(sendData);
            Form1._serialPort.Write(sendData, 0, sendData.Length);
            Form1.serialPort_Data_Out = ByteArrayToHexString(sendData);
            Form1._putoutdata = true;

            byte[] event_Data = new byte[1];
            byte[] resultData_end = new byte[256];
            do
            {
                Form1._serialPort.Read(event_Data, 0, 1);
                resultData_end[orderquance] = event_Data[0];
                orderquance++;
            } while (event_Data[0] != 0xEF);
            event_Data = new byte[orderquance];
            orderquance = 0;
            for (; orderquance < event_Data.Length; orderquance++)
            {
                event_Data[orderquance] = resultData_end[orderquance];
            }
			
            Form1.serialPort_Data_In = ByteArrayToHexString(event_Data);
			event_Data=resive_chage(event_Data);
            
            // Success is only a 9-byte reply with status 00, which gives a 3-byte resive.
            if (event_Data[0] == 0xFE && event_Data[2] == 0x00 && event_Data.Length == 9)
            {
                resive = new byte[event_Data.Length - 6];
                orderquance = 3;
                for (; orderquance < event_Data.Length - 3; orderquance++)
                {
                    resive[orderquance - 3] = event_Data[orderquance];
                }
                // resive[1] and resive[2], unstuffed reply indices 4 and 5, are kept in the static
                // fields for _Set_Password.
                random1 = resive[1];
                random2 = resive[2];
                return true;
            }
            else
            {
                resive = new byte[event_Data.Length - 3];
                orderquance = 2;
                for (; orderquance < event_Data.Length - 1; orderquance++)
                {
                    resive[orderquance - 2] = event_Data[orderquance];
                }
                return false;
            }
        }

        public static bool _Set_Password(string data, ref byte[] resive)
        {
            String receivedData=null;
            int orderquance=0;
            int order = Convert.ToInt32(data.Substring(0, 2), 16);
            byte[] password = new byte[4];
            // The first hex character of data picks where the 4-byte password sits: characters
            // 6-13 for 0, 1 or 5, characters 22-29 for 2 or 6. Any other first character leaves
            // the array as created.
            if (data.Substring(0, 1) == "1" | data.Substring(0, 1) == "5"| data.Substring(0, 1) == "0")
            {
                password = HexStringToByteArray(data.Substring(6, 8));
            }
            else if(data.Substring(0, 1) == "2"|data.Substring(0, 1) == "6")
            {
                 password = HexStringToByteArray(data.Substring(22, 8));
            }
                // Bytes 0 and 2 are XORed with random1 and bytes 1 and 3 with random2, so
                // _Get_Random_Number has to have succeeded first. Example: password 11223344 with
                // random1 0F and random2 F0 becomes 1E D2 3C B4.
                password[0] = Convert.ToByte(password[0] ^ random1);
                password[1] = Convert.ToByte(password[1] ^ random2);
                password[2] = Convert.ToByte(password[2] ^ random1);
                password[3] = Convert.ToByte(password[3] ^ random2);
            
            // Flags are parsed before the password step but bit 0 is set only here; the password
            // offsets above use the unmodified text.
            if (order % 2 == 0)
            {
                order += 1;
            }
            
            if (Form1.mode == 1)
            {
                // Length - 10 drops the two flag characters and the last eight characters, so the
                // plain password must be the final eight characters of data; the offsets above
                // match that only for data of 14 characters (offset 6) or 30 characters (offset
                // 22).
                receivedData = data.Substring(2, data.Length - 10);
                receivedData = "FEC2" + order.ToString("X2") + "B3" + receivedData + ByteArrayToHexString(password) + "EF";
            }
            else if (Form1.mode == 2)
            {
                String crcstr=null;
                receivedData = data.Substring(2, data.Length - 10);
                // The CRC length 6 counts flags, command B3 and the four masked password bytes,
                // plus the body bytes between flags and password.
                ComputeCrc15693("83c8", order.ToString("X2") + "B3" + receivedData + ByteArrayToHexString(password),6+ receivedData.Length/2,ref crcstr);
                receivedData = "FEC3" + order.ToString("X2") + "B3" + receivedData + ByteArrayToHexString(password) + crcstr + "EF";
            }
            byte[] sendData = HexStringToByteArray(receivedData);
            Form1._serialPort.DiscardInBuffer();
			sendData=transfer_chage(sendData);
            Form1._serialPort.Write(sendData, 0, sendData.Length);
            Form1.serialPort_Data_Out = ByteArrayToHexString(sendData);
            Form1._putoutdata = true;

            byte[] event_Data = new byte[1];
            byte[] resultData_end = new byte[256];
            do
            {
                Form1._serialPort.Read(event_Data, 0, 1);
                resultData_end[orderquance] = event_Data[0];
                orderquance++;
            } while (event_Data[0] != 0xEF);
            event_Data = new byte[orderquance];
            orderquance = 0;
            for (; orderquance < event_Data.Length; orderquance++)
            {
                event_Data[orderquance] = resultData_end[orderquance];
            }
			
            Form1.serialPort_Data_In = ByteArrayToHexString(event_Data);
			event_Data=resive_chage(event_Data);
            // Any status 00 counts as success, as in _Get_Sysinfo.
            if (event_Data[0] == 0xFE && event_Data[2] == 0x00)
            {
                resive = new byte[event_Data.Length - 6];
                orderquance = 3;
                for (; orderquance < event_Data.Length - 3; orderquance++)
                {
                    resive[orderquance - 3] = event_Data[orderquance];
                }
                return true;
            }
            else
            {
                resive = new byte[event_Data.Length - 3];
                orderquance = 2;
                for (; orderquance < event_Data.Length - 1; orderquance++)
                {
                    resive[orderquance - 2] = event_Data[orderquance];
                }
                return false;
            }
        }


        #endregion
        public static bool Execute_command_15693(String data,ref byte[] resive)
        {
            
            //I0102030405,FF2000 指令类型，指令内容
            String[] receivedData = data.Split(',');
            // resive starts empty so cases that never assign it, such as Beep or a failed
            // Compare3, still return an array.
            resive = new byte[0];
            String time="0";
            // time takes the argument before padding, so "After,500" sleeps 500 ms even though the
            // argument becomes "5000" below; a line without a comma leaves time at "0".
            if (receivedData.Length > 1)
            {
                if (receivedData[1] != null)
                {
                    time = receivedData[1];
                    //输出位数不可以为奇数（出现字符错误）
                    if (receivedData[1].Length % 2 != 0)
                    {
                        // An odd-length argument gets a 0 before its last character so
                        // HexStringToByteArray sees whole bytes: "123" becomes "1203".
                        receivedData[1] = receivedData[1].Substring(0, receivedData[1].Length - 1) + "0" + receivedData[1].Substring(receivedData[1].Length - 1, 1);
                    }
                }
            }
            // Names match case-sensitively. Every case except Set_BreakPoint and BreakPoint
            // returns from inside itself; those two fall through to the final return true.
            switch (receivedData[0])
            {
                case "ResetRF":
                    // ResetRF and Config_Mode both run Iso14443aDevice._Reset and pass its result
                    // on.
                    if (Iso14443aDevice._Reset())
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                case "Beep":
                    if (Iso14443aDevice._Beep())
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                case "After":
                    // Convert.ToInt16 reads time as decimal, so delays above 32767 ms throw
                    // OverflowException.
                    System.Threading.Thread.Sleep(Convert.ToInt16(time));
                    return true;
                case "Config_Mode":
                    if (Iso14443aDevice._Reset())
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
				case "DirectComd":
                    // Each device command stores its resive in Iso14443aDevice.data_bak whether it
                    // succeeded or not, so the last reply is kept even after a failure.
                    if (_DirectComd(receivedData[1],ref resive))
                    {
                        Iso14443aDevice.data_bak = resive;
                        return true;
                    }
                    else
                    {
                        Iso14443aDevice.data_bak = resive;
                        return false;
                    }
				case "Read_Single":
                    if (_Read_Single(receivedData[1],ref resive))
                    {
                        Iso14443aDevice.data_bak = resive;
                        return true;
                    }
					else
                    {
                        Iso14443aDevice.data_bak = resive;
                        return false;
                    }
					
				case "Write_Single":
                    if (_Write_Single(receivedData[1],ref resive))
                    {
                        Iso14443aDevice.data_bak = resive;
                        return true;
                    }
					else
                    {
                        Iso14443aDevice.data_bak = resive;
                        return false;
                    }
					
				case "Lock_Block":
                    if (_Lock_Block(receivedData[1],ref resive))
                    {
                        Iso14443aDevice.data_bak = resive;
                        return true;
                    }
					else
                    {
                        Iso14443aDevice.data_bak = resive;
                        return false;
                    }
					
				case "Reset_to_Ready":
                    if (_Reset_to_Ready(receivedData[1],ref resive))
                    {
                        Iso14443aDevice.data_bak = resive;
                        return true;
                    }
					else
                    {
                        Iso14443aDevice.data_bak = resive;
                        return false;
                    }
				case "Stay_Quiet":
                    // For Stay_Quiet a rejected length never reaches the port, and data_bak then
                    // receives the empty array.
                    if (_Stay_Quiet(receivedData[1],ref resive))
                    {
                        Iso14443aDevice.data_bak = resive;
                        return true;
                    }
					else
                    {
                        Iso14443aDevice.data_bak = resive;
                        return false;
                    }
				case "Inventory":
                    if (_Inventory(receivedData[1],ref resive))
                    {
                        Iso14443aDevice.data_bak = resive;
                        return true;
                    }
					else
                    {
                        Iso14443aDevice.data_bak = resive;
                        return false;
                    }
 				case "Select":
                    if (_Select(receivedData[1],ref resive))
                    {
                        Iso14443aDevice.data_bak = resive;
                        return true;
                    }
					else
                    {
                        Iso14443aDevice.data_bak = resive;
                        return false;
                    }
				case "Read_Mulblock":
                    if (_Read_Mulblock(receivedData[1],ref resive))
                    {
                        Iso14443aDevice.data_bak = resive;
                        return true;
                    }
					else
                    {
                        Iso14443aDevice.data_bak = resive;
                        return false;
                    }
				case "Write_AFI":
                    if (_Write_AFI(receivedData[1],ref resive))
                    {
                        Iso14443aDevice.data_bak = resive;
                        return true;
                    }
					else
                    {
                        Iso14443aDevice.data_bak = resive;
                        return false;
                    }
 				case "Lock_AFI":
                    if (_Lock_AFI(receivedData[1],ref resive))
                    {
                        Iso14443aDevice.data_bak = resive;
                        return true;
                    }
					else
                    {
                        Iso14443aDevice.data_bak = resive;   
                        return false;
                    }
 				case "Write_DSFID":
                    if (_Write_DSFID(receivedData[1],ref resive))
                    {
                        Iso14443aDevice.data_bak = resive;
                        return true;
                    }
					else
                    {
                        Iso14443aDevice.data_bak = resive;
                        return false;
                    }
 				case "Lock_DSFID":
                    if (_Lock_DSFID(receivedData[1],ref resive))
                    {

                        Iso14443aDevice.data_bak = resive;
                        return true;
                    }
					else
                    {
                        Iso14443aDevice.data_bak = resive;
                        return false;
                    }
 				case "Get_Sysinfo":
                    if (_Get_Sysinfo(receivedData[1],ref resive))
                    {
                        Iso14443aDevice.data_bak = resive;
                        return true;
                    }
					else
                    {
                        Iso14443aDevice.data_bak = resive;
                        return false;
                    }
				case "Get_Mulblock_Security":
                    if (_Get_Mulblock_Security(receivedData[1],ref resive))
                    {
                        Iso14443aDevice.data_bak = resive;
                        return true;
                    }
					else
                    {
                        Iso14443aDevice.data_bak = resive;
                        return false;
                    }
				// The label is spelled Get_Randum_Number, so script lines have to use that
				// spelling to reach _Get_Random_Number.
				case "Get_Randum_Number":
                    if (_Get_Random_Number(receivedData[1],ref resive))
                    {
                        Iso14443aDevice.data_bak = resive;
                        return true;
                    }
					else
                    {
                        Iso14443aDevice.data_bak = resive;
                        return false;
                    }
				case "Set_Password":
                    // Run Get_Randum_Number before this case in a script so random1 and random2
                    // hold the reader's bytes.
                    if (_Set_Password(receivedData[1],ref resive))
                    {
                        Iso14443aDevice.data_bak = resive;
                        return true;
                    }
					else
                    {
                        Iso14443aDevice.data_bak = resive;
                        return false;
                    }
                case "Compare3":
                    // The padded argument goes to Iso14443aDevice._Compare; resive is empty on
                    // either outcome, and data_bak is left unchanged.
                    if (Iso14443aDevice._Compare(receivedData[1]))
                    {
                        resive = new byte[0];
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                // Assert__OK and Assert_OK both call _Assert_OK, and the Error pair below both
                // call _Assert_Error, so either spelling works.
                case "Assert__OK":
                    if (Iso14443aDevice._Assert_OK())
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                case "Assert_OK":
                    if (Iso14443aDevice._Assert_OK())
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                case "Assert__Error":
                    if (Iso14443aDevice._Assert_Error())
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                case "Assert_Error":
                    if (Iso14443aDevice._Assert_Error())
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                case "Set_BreakPoint":
                    // Both breakpoint names clear Form1._should and then return true through the
                    // last line.
                    Form1._should = false;
                    break;
                case "BreakPoint":
                    Form1._should = false;
                    break;
                
                default:
                    {
						// Unknown names are not treated as failures: they return true with the two
						// bytes A5 69 in resive, and data_bak is not updated.
						resive = new byte[2]{0xA5,0x69};
                        return true;
                    }
            }
            
			return true;
        }
    }
}
