// Stand-in for the RFID reader and one ISO 15693 tag, on a pseudo-terminal.
// The real reader is a device; this plain replacement answers the frames of
// src/Iso15693Commands.cs and Iso14443aDevice as the reader and its tag do.
// Usage: mono ReaderStandIn.exe PTY-PATH
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ReaderStandIn
{
    static class Program
    {
        const int Ready = 0, Selected = 1, Quiet = 2;

        static readonly byte[] uid = { 0x78, 0x56, 0x34, 0x12, 0x50, 0x01, 0x04, 0xE0 };   //E0 04 01 50 12 34 56 78，低字节在前
        static readonly byte[] password = new byte[4];      //每个密码标识都是 00000000
        static byte[] blocks = new byte[28 * 4];
        static bool[] locked = new bool[28];
        static byte[] afi_dsfid = { 0x00, 0x00 };
        static bool[] afi_dsfid_locked = new bool[2];
        static int state = Ready;
        static byte[] random_number = null;
        static Random rd = new Random();

        static void Main(string[] args)
        {
            FileStream port = new FileStream(args[0], FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            FileStream port_out = new FileStream(args[0], FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            Console.WriteLine("reader stand-in on " + args[0]);
            while (true)
            {
                //读一帧 FE ... EF
                List<byte> frame = new List<byte>();
                int b;
                while ((b = port.ReadByte()) != 0xFE)
                {
                    if (b < 0)
                    {
                        return;
                    }
                }
                while ((b = port.ReadByte()) != 0xEF)
                {
                    if (b < 0)
                    {
                        return;
                    }
                    frame.Add((byte)b);
                }
                Console.WriteLine("get  FE" + Hex(frame) + "EF");
                List<byte> body = Unescape(frame);
                List<byte> reply = Reader(body);
                List<byte> sendData = new List<byte> { 0xFE };
                foreach (byte x in reply)
                {
                    if (x == 0xFD || x == 0xFE || x == 0xEF)
                    {
                        sendData.Add(0xFD);
                        sendData.Add(x == 0xFD ? (byte)0x01 : x == 0xFE ? (byte)0x00 : (byte)0x02);
                    }
                    else
                    {
                        sendData.Add(x);
                    }
                }
                sendData.Add(0xEF);
                Console.WriteLine("send " + Hex(sendData));
                port_out.Write(sendData.ToArray(), 0, sendData.Count);
                port_out.Flush();
            }
        }

        static string Hex(IEnumerable<byte> data)
        {
            return BitConverter.ToString(data.ToArray()).Replace("-", "");
        }

        static List<byte> Unescape(List<byte> frame)
        {
            List<byte> body = new List<byte>();
            for (int i = 0; i < frame.Count; i++)
            {
                if (frame[i] == 0xFD && i + 1 < frame.Count)
                {
                    i++;
                    body.Add(frame[i] == 0x01 ? (byte)0xFD : frame[i] == 0x00 ? (byte)0xFE : (byte)0xEF);
                }
                else
                {
                    body.Add(frame[i]);
                }
            }
            return body;
        }

        //读写器：命令字节，状态，标签的回复和它的 CRC
        static List<byte> Reader(List<byte> body)
        {
            byte command = body[0];
            switch (command)
            {
                case 0xC0:
                    state = Ready;
                    random_number = null;
                    return new List<byte> { command, 0x00 };
                case 0xC1:
                    Console.WriteLine("beep");
                    return new List<byte> { command, 0x00 };
                case 0xC2:
                case 0xC3:
                    List<byte> request = body.Skip(1).Take(body.Count - (command == 0xC3 ? 3 : 1)).ToList();
                    List<byte> response = request.Count < 2 ? null : Tag(request);
                    if (response == null)
                    {
                        return new List<byte> { command, 0x10 };
                    }
                    ushort crc = Crc(response);
                    response.Insert(0, 0x00);
                    response.Insert(0, command);
                    response.Add((byte)(crc & 0xFF));
                    response.Add((byte)(crc >> 8));
                    return response;
                default:
                    return new List<byte> { command, 0x01 };
            }
        }

        //ISO 15693 CRC：预置 FFFF，反射多项式 8408，取反
        static ushort Crc(List<byte> data)
        {
            int crc = 0xFFFF;
            foreach (byte x in data)
            {
                crc ^= x;
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1;
                }
            }
            return (ushort)~crc;
        }

        static List<byte> Error(byte code)
        {
            return new List<byte> { 0x01, code };
        }

        //标签：不回答时返回 null
        static List<byte> Tag(List<byte> request)
        {
            byte flags = request[0], code = request[1];
            int p = 2;
            // The inventory path here ignores the AFI flag (0x10) and the slot-count flag (0x20),
            // and answers at once whenever the mask matches. An ISO 15693 tag compares its AFI
            // when the AFI flag is set and, with the slot-count flag clear, answers in one of 16
            // slots.
            if ((flags & 0x04) != 0)
            {
                if (code != 0x01 || state == Quiet)
                {
                    return null;
                }
                int masklen = request[p++];
                for (int i = 0; i < masklen; i++)
                {
                    if (((request[p + i / 8] ^ uid[i / 8]) >> (i % 8) & 1) != 0)
                    {
                        return null;
                    }
                }
                return new List<byte> { 0x00, afi_dsfid[1] }.Concat(uid).ToList();
            }
            if (code == 0xB2 || code == 0xB3)
            {
                p++;    //厂商代码 04
            }
            bool match = true;
            if ((flags & 0x20) != 0)
            {
                match = request.Skip(p).Take(8).SequenceEqual(uid);
                p += 8;
            }
            if (code == 0x25 && !match && state == Selected)
            {
                state = Ready;
            }
            if (!match || ((flags & 0x20) == 0 && state == Quiet) || ((flags & 0x10) != 0 && state != Selected))
            {
                return null;
            }
            bool option = (flags & 0x40) != 0;
            List<byte> data = new List<byte> { 0x00 };
            switch (code)
            {
                case 0x02:
                    state = Quiet;
                    return null;
                case 0x20:
                case 0x23:
                    int first = request[p], count = code == 0x23 ? request[p + 1] + 1 : 1;
                    if (first + count > locked.Length)
                    {
                        return Error(0x10);
                    }
                    for (int n = first; n < first + count; n++)
                    {
                        if (option)
                        {
                            data.Add(locked[n] ? (byte)0x01 : (byte)0x00);
                        }
                        data.AddRange(blocks.Skip(n * 4).Take(4));
                    }
                    return data;
                case 0x21:
                case 0x22:
                    int block = request[p];
                    if (block >= locked.Length)
                    {
                        return Error(0x10);
                    }
                    if (locked[block])
                    {
                        return Error(code == 0x21 ? (byte)0x12 : (byte)0x11);
                    }
                    if (code == 0x21)
                    {
                        request.CopyTo(p + 1, blocks, block * 4, 4);
                    }
                    else
                    {
                        locked[block] = true;
                    }
                    return data;
                case 0x25:
                    state = Selected;
                    return data;
                case 0x26:
                    state = Ready;
                    return data;
                case 0x27:
                case 0x28:
                case 0x29:
                case 0x2A:
                    //27 写 AFI，28 锁 AFI，29 写 DSFID，2A 锁 DSFID
                    int index = (code - 0x27) / 2;
                    bool write = (code & 1) == 1;
                    if (afi_dsfid_locked[index])
                    {
                        return Error(write ? (byte)0x12 : (byte)0x11);
                    }
                    if (write)
                    {
                        afi_dsfid[index] = request[p];
                    }
                    else
                    {
                        afi_dsfid_locked[index] = true;
                    }
                    return data;
                case 0x2B:
                    data.Add(0x0F);
                    data.AddRange(uid);
                    data.AddRange(new byte[] { afi_dsfid[1], afi_dsfid[0], 0x1B, 0x03, 0x01 });
                    return data;
                case 0x2C:
                    int start = request[p], number = request[p + 1] + 1;
                    if (start + number > locked.Length)
                    {
                        return Error(0x10);
                    }
                    data.AddRange(locked.Skip(start).Take(number).Select(l => l ? (byte)0x01 : (byte)0x00));
                    return data;
                case 0xB2:
                    random_number = new byte[2];
                    rd.NextBytes(random_number);
                    data.AddRange(random_number);
                    return data;
                case 0xB3:
                    //p 是密码标识，其后 4 字节与 r1 r2 r1 r2 异或得到密码
                    if (random_number == null || Enumerable.Range(0, 4).Any(i => (request[p + 1 + i] ^ random_number[i % 2]) != password[i]))
                    {
                        return null;
                    }
                    return data;
                default:
                    return Error(0x01);
            }
        }
    }
}
