// Stand-in for the fuel level sensor: answers the configurator's frames on a Line from the
// settings it holds, until its standard input closes. Not a model of the real device.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Sensor
{
    static class Program
    {
        const byte NONE = 0x00, ERROR = 0x01;
        const uint SerialNumber = 100234;

        static byte address, filter, protocol, interval, rate, simpleTar;
        static ushort nmin, nmax;
        static uint cnt1, cnt2;

        static void Main()
        {
            ResetSettings();
            ResetCalibration();
            using (Line line = new Line())
            {
                new Thread(() => Serve(line)) { IsBackground = true }.Start();
                // The port name tells whoever started the stand-in that it is registered.
                Console.WriteLine(line.PortName);
                Console.In.ReadToEnd();
            }
        }

        static void Serve(Line line)
        {
            for (;;)
            {
                byte[] frame = line.Read();
                if (frame.Length < 4 || frame[0] != 0x31 || Crc(frame, frame.Length) != 0)
                    continue;
                byte[] payload = new byte[frame.Length - 4];
                Array.Copy(frame, 3, payload, 0, payload.Length);
                List<byte> reply;
                // A payload too short for its code is answered ERROR.
                try
                {
                    reply = Execute(frame[2], payload);
                }
                catch (Exception)
                {
                    reply = new List<byte> { ERROR };
                }
                reply.InsertRange(0, new byte[] { 0x3E, address, frame[2] });
                reply.Add(Crc(reply.ToArray(), reply.Count));
                line.Write(reply.ToArray());
            }
        }

        static List<byte> Execute(byte code, byte[] p)
        {
            switch (code)
            {
                case 0x10: // GET_SETTINGS
                    List<byte> settings = new List<byte> { 1, 0 };
                    settings.AddRange(BitConverter.GetBytes(SerialNumber));
                    settings.AddRange(new byte[] { address, filter, protocol, interval, rate });
                    settings.AddRange(BitConverter.GetBytes(nmin));
                    settings.AddRange(BitConverter.GetBytes(nmax));
                    settings.AddRange(BitConverter.GetBytes(cnt1));
                    settings.AddRange(BitConverter.GetBytes(cnt2));
                    return settings;
                case 0xFC: // GET_EXTRA
                    return new List<byte> { simpleTar };
                case 0xA3: // SET_ADDRESS
                    address = p[0];
                    break;
                case 0x0E: // SET_FILTER
                    if (p[0] > 20) return new List<byte> { ERROR };
                    filter = p[0];
                    break;
                case 0x17: // SET_PROTOCOL
                    if (p[0] > 2) return new List<byte> { ERROR };
                    protocol = p[0];
                    break;
                case 0x13: // SET_REP_INTERVAL
                    interval = p[0];
                    break;
                case 0xA1: // SET_RATE
                    if (p[0] > 7) return new List<byte> { ERROR };
                    rate = p[0];
                    break;
                case 0xA4: // SET_N_BORDER: MIN 1, MAX 2
                    if (p[0] == 1) nmin = BitConverter.ToUInt16(p, 1);
                    else if (p[0] == 2) nmax = BitConverter.ToUInt16(p, 1);
                    else return new List<byte> { ERROR };
                    break;
                case 0xFE: // SET_EXTRA
                    simpleTar = p[0];
                    break;
                case 0xFB: // SET_CNT_EMUL
                    cnt1 = BitConverter.ToUInt32(p, 0);
                    cnt2 = BitConverter.ToUInt32(p, 4);
                    break;
                case 0xA0: // RESET_SETTINGS: clear settings, clear calibration
                    if (p[0] != 0) ResetSettings();
                    if (p[1] != 0) ResetCalibration();
                    break;
                default:
                    return new List<byte> { ERROR };
            }
            return new List<byte> { NONE };
        }

        static void ResetSettings()
        {
            address = 1; filter = 5; protocol = 0; interval = 1; rate = 4; simpleTar = 0;
            cnt1 = 0; cnt2 = 0;
        }

        static void ResetCalibration()
        {
            nmin = 0; nmax = 4095;
        }

        /// <summary>
        /// CRC-8 with the reflected polynomial 0x8C, bit by bit; a frame that ends with its own CRC
        /// gives 0.
        /// </summary>
        static byte Crc(byte[] data, int length)
        {
            byte crc = 0;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (byte)((crc & 1) != 0 ? (crc >> 1) ^ 0x8C : crc >> 1);
            }
            return crc;
        }
    }
}
