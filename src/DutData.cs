/*
 * Talks to a device over a serial port. OpenDevice gets candidate port names from AdapterSearcher
 * and opens the first one that succeeds, so it must run before any other call because ComPort
 * starts null. Requests are framed as a direction byte, 0xFF, a command code, a little-endian
 * payload and a trailing CRC. Replies are read by polling until the line goes quiet, and a reply
 * passes its check when the CRC over the whole frame, including its last byte, is zero. Replies
 * come either synchronously through GetMessage and GetDataFromData, or through BeginWaitData,
 * which hooks DataReceived and passes each frame to a callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;

namespace LS_Configurator
{
    class DutData
    {
        #region Enums

        public enum BorderId { MIN = 0x01, MAX = 0x02 }

        public enum CommandsCode
		{
            GET_OMNI_ONCE = 0x06,
            GET_OMNI_AUTO = 0x07,
            SET_FILTER = 0x0E,
            GET_HISTORY = 0x0F,
            GET_SETTINGS = 0x10,
            SET_REP_INTERVAL = 0x13,
            SET_PROTOCOL = 0x17,

            RESET_SETTINGS = 0xA0,
            SET_RATE = 0xA1,
            SET_SN = 0xA2,
            SET_ADDRESS = 0xA3,
            SET_N_BORDER = 0xA4,
            TARIR_SET_BORDER = 0xB1,

            REPROGRAM = 0x1C,
            GET_EXTRA = 0xFC,
            SET_EXTRA = 0xFE,
            SET_CNT_EMUL = 0xFB,
		}

        public enum Direction
		{
            To_DUT = 0x31,
            From_DUT = 0x3E,
		}

        public enum ErrorCode
		{
            NONE = 0x00,
            ERROR = 0x01
		}

        #endregion

        #region Delegates

        public delegate void OnNewData(byte[] Data);
        #endregion

        #region Fields

        /// <summary>
        /// Holds the callback shared by BeginWaitData and both DataReceived handlers. SendData
        /// clears it, and a handler that then finds it null unsubscribes itself.
        /// </summary>
        OnNewData OnNewDataReceive = null;
        SerialPort ComPort = null;
        #endregion

        #region Properties

        public SerialPort Port { get { return ComPort; } }

        /// <summary>
        /// Returns false when no port has been opened yet.
        /// </summary>
        public bool IsPortOpen { get { return (ComPort != null ? ComPort.IsOpen : false); } }
        #endregion

        #region Private Heplers

        /// <summary>
        /// Runs on the SerialPort worker thread, so the callback must marshal to the UI itself;
        /// with no callback it detaches itself. A reply that times out, is short or fails its CRC
        /// is dropped, as an exception here would end the process.
        /// </summary>
        private void ComPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (OnNewDataReceive != null)
            {
                byte[] buffer;
                try
                {
                    this.WaitForData(out buffer);
                }
                catch { return; }
                OnNewDataReceive(buffer);
            }
            else
            {
                // Removing a new delegate instance still works, because delegate equality compares
                // the target and the method.
                ComPort.DataReceived -= new SerialDataReceivedEventHandler(ComPort_DataReceived);
            }
        }

        /// <summary>
        /// Works like ComPort_DataReceived but reads through WaitForDataCRC, so frames that fail
        /// the CRC check are dropped.
        /// </summary>
        private void ComPort_DataReceivedCRC(object sender, SerialDataReceivedEventArgs e)
        {
            if (OnNewDataReceive != null)
            {
                byte[] buffer;
                try
                {
                    this.WaitForDataCRC(out buffer);
                }
                catch { return; }
                OnNewDataReceive(buffer);
            }
            else
            {
                ComPort.DataReceived -= new SerialDataReceivedEventHandler(ComPort_DataReceivedCRC);
            }
        }

        private void SendData(byte[] Buffer)
        {
            // Clearing the callback first makes any handler still attached detach on its next
            // event instead of passing this reply to an old callback. Both buffers are discarded
            // so that leftover bytes are not read as this reply.
            this.OnNewDataReceive = null;
            ComPort.DiscardOutBuffer();
            ComPort.DiscardInBuffer();
            ComPort.Write(Buffer, 0, Buffer.Length);
        }
        private void SendDataCRC(byte[] Buffer)
        {
            // The frame grows by one byte to hold a CRC of all its bytes, so a 3-byte request goes
            // out as 4 bytes.
            byte[] buffer = new byte[Buffer.Length + 1];
            Buffer.CopyTo(buffer, 0);
            buffer[buffer.Length - 1] = DutData.GetCRC(Buffer, Buffer.Length);
            this.SendData(buffer);
        }

        /// <summary>
        /// Waits up to ReadTimeout ms for the first byte. After data arrives it keeps waiting while
        /// the byte count grows, restarting a quiet window each time, and then reads everything in
        /// one call.
        /// </summary>
        private void WaitForData(out byte[] Buffer)
        {
            var tStart = DateTime.Now;
            var tFinish = tStart;
            Buffer = null;
            List<byte> listBuffer = new List<byte>();
            int bytesToread;
            while ((tFinish - tStart).TotalMilliseconds <= ComPort.ReadTimeout)
            {
                bytesToread = ComPort.BytesToRead;
                if (bytesToread > 0)
                {
                    tStart = DateTime.Now;
                    // The quiet window uses integer division: at 9600 baud it is 35000/9600 + 30 =
                    // 3 + 30 = 33 ms, and at 115200 baud it is 0 + 30 = 30 ms.
                    while ((DateTime.Now - tStart).TotalMilliseconds < (35000 / Port.BaudRate) + 30)
                        if (ComPort.BytesToRead > bytesToread)
                        {
                            bytesToread = ComPort.BytesToRead;
                            tStart = DateTime.Now;
                        }
                    Buffer = new byte[ComPort.BytesToRead];
                    if (ComPort.Read(Buffer, 0, Buffer.Length) > 0)
                    {
                        listBuffer.AddRange(Buffer);
                    }
                    break;
                }
                tFinish = DateTime.Now;
            }
            // After a successful read, tStart was set later than tFinish, so the difference is
            // negative and this check passes. Only a loop that runs out without any data throws.
            if ((tFinish - tStart).TotalMilliseconds >= ComPort.ReadTimeout)
                throw new TimeoutException(Properties.WinFormStrings.ErrorMsgTimeout);
            // A reply of two bytes or fewer counts as malformed.
            if (listBuffer.Count > 2)
                Buffer = listBuffer.ToArray();
            else throw new FormatException(Properties.WinFormStrings.ErrorMsgFormat);
        }
        private void WaitForDataCRC(out byte[] Buffer)
        {
            this.WaitForData(out Buffer);
            // Because the CRC over a frame ending in its own CRC byte is zero, any nonzero result
            // means the frame is corrupted.
            if (DutData.GetCRC(Buffer, Buffer.Length) != 0)
                throw new Exception(Properties.WinFormStrings.ErrorMsgCRC);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Sends the three-byte header with a CRC added. For example, GET_SETTINGS goes out as
        /// 0x31, 0xFF, 0x10 followed by the CRC byte.
        /// </summary>
        public void SendReuest(CommandsCode Code)
        {
            List<byte> bytes = new List<byte>();
            bytes.Add((byte)Direction.To_DUT);
            bytes.Add(0x0FF);
            bytes.Add((byte)Code);
            this.WriteData(bytes.ToArray(), true);
        }

        /// <summary>
        /// Int32 and UInt32 values add four bytes, Int16 and UInt16 add two, and byte, sbyte and
        /// char add one, all low byte first. Any other type adds nothing. For example,
        /// (ushort)0x1234 adds 0x34, 0x12.
        /// </summary>
        public void SendData(CommandsCode Code, params object[] Data)
        {
            List<byte> bytes = new List<byte>();
            bytes.Add((byte)Direction.To_DUT);
            bytes.Add(0x0FF);
            bytes.Add((byte)Code);
            Type type;
            byte[] value = null;

            for (int i = 0; i < Data.Length; i++)
            {
                value = new byte[0];
                type = Data[i].GetType();
                if ((type == typeof(Int32)) || (type == typeof(UInt32)))
                {
                    value = new byte[4];
                    uint val = Convert.ToUInt32(Data[i]);
                    value[0] = (byte)((val) & 0xFF);
                    value[1] = (byte)((val >> 8) & 0xFF);
                    value[2] = (byte)((val >> 16) & 0xFF);
                    value[3] = (byte)((val >> 24) & 0xFF);

                }
                else if ((type == typeof(Int16)) || (type == typeof(UInt16)))
                {
                    value = new byte[2];
                    ushort  val = Convert.ToUInt16 (Data[i]);
                    value[0] = (byte)((val) & 0xFF);
                    value[1] = (byte)((val >> 8) & 0xFF);
                }
                else if ((type == typeof(byte)) || (type == typeof(sbyte)) || (type == typeof(char)))
                {
                    value = new byte[1];
                    int val = Convert.ToInt32(Data[i]);
                    value[0] = (byte)(val);
                }
                bytes.AddRange(value);
            }
            this.WriteData(bytes.ToArray(), true);
        }

        public void GetMessage(out byte[] Data, bool CrcCheck)
        {
            if (CrcCheck)
            {
                 WaitForDataCRC(out Data);
            }
            else
            {
                WaitForData(out Data);
            }
        }

        /// <summary>
        /// Drops the three header bytes and the trailing CRC and returns the byte at index 1. For
        /// example, a 7-byte reply yields the three payload bytes at indices 3 to 5.
        /// </summary>
        public byte GetDataFromData(out byte[] Data)
        {
            byte[] buffer;
            GetMessage(out buffer, true);
            Data = new byte[buffer.Length - 4];
            Array.Copy(buffer, 3, Data, 0, buffer.Length - 4);
            return buffer[1];
        }

        public void WriteData(byte[] Data, bool CrcAdd)
        {
            if (CrcAdd)
            {
                SendDataCRC(Data);
            }
            else
            {
                SendData(Data);
            }
        }

        /// <summary>
        /// Discarding input first keeps bytes that arrived earlier from being delivered as the
        /// first frame. Handlers run on the port's event thread.
        /// </summary>
        public void BeginWaitData(OnNewData CallBack, bool CrcChek)
        {
            this.ComPort.DiscardInBuffer();
            OnNewDataReceive = CallBack;
            if (CrcChek)
            {
                ComPort.DataReceived += new SerialDataReceivedEventHandler(ComPort_DataReceivedCRC);
            }
            else
            {
                ComPort.DataReceived += new SerialDataReceivedEventHandler(ComPort_DataReceived);
            }
        }

        /// <summary>
        /// Removes both handler variants, so it works whichever flag BeginWaitData used. Removing a
        /// handler that is not attached does nothing.
        /// </summary>
        public void EndWaitData()
        {
            ComPort.DataReceived -= new SerialDataReceivedEventHandler(ComPort_DataReceivedCRC);
            ComPort.DataReceived -= new SerialDataReceivedEventHandler(ComPort_DataReceived);
        }

        /// <summary>
        /// Opens the port at 8N1 with no handshake and a 300 ms ReadTimeout, which WaitForData also
        /// uses as its first-byte limit. Names are tried in order and failed opens are skipped. If
        /// no name opens, or the list is empty, it throws. Each call replaces ComPort.
        /// </summary>
        public void OpenDevice(int BoudRate, params String[] Name)
        {
            AdapterSearcher adapterSearcher = new AdapterSearcher();

            string[] portNames = adapterSearcher.ComPortNameFromFriendlyNamePrefix(Name);

            ComPort = new SerialPort();

            ComPort.BaudRate = BoudRate;
            ComPort.Parity = Parity.None;
            ComPort.DataBits = 8;
            ComPort.Handshake = Handshake.None;
            ComPort.ReadTimeout = 300;
            ComPort.StopBits = StopBits.One;

            for (int i = 0; i < portNames.Length; ++i)
            {
                ComPort.PortName = portNames[i];
                try
                {
                    ComPort.Open();
                }
                catch
                {
                    continue;
                }

                break;
            }

            if (!ComPort.IsOpen)
            {
                throw new Exception("USB адптер для подключения датчика не обнаружен или не установлен драйвер");
            }
        }

        /// <summary>
        /// Closes and disposes only a port that is open and swallows any exception. The ComPort
        /// field stays set afterward.
        /// </summary>
        public void CloseDevice()
        {
            try
            {
                if (ComPort != null)
                    if (ComPort.IsOpen)
                    {
                        ComPort.Close();
                        ComPort.Dispose();
                    }
            }
            catch { }
        }
        #endregion

        #region CRC
        /// <summary>
        ///   Returns the 1-wire CRC for a byte array
        /// </summary>
        public static byte GetCRC(byte[] pcBlock, int len)
        {
            // Runs bytes 0 to len-1 through CRC8, starting from 0, so a len of 0 returns 0.
            byte crc = 0;

            for (int i = 0; i < len; i++)
                crc = CRC8(pcBlock[i], crc);

            return crc;
        }

        /// <summary>
        /// Performs a CRC calculation on an 8-bit data value 
        /// using crc as an initial value and returns the
        /// calculated CRC value.
        /// </summary>
        private static byte CRC8(byte data, byte crc)
        {
            byte tmpx;

            // Each set bit of data XOR crc XORs one fixed constant into the result, so the eight
            // checks below handle the whole byte in a single pass.
            tmpx = (byte)(data ^ crc);
            crc = 0;

            if ((tmpx & 0x01) > 0)
                crc = (byte)(crc ^ 0x5E);
            if ((tmpx & 0x02) > 0)
                crc = (byte)(crc ^ 0xBC);
            if ((tmpx & 0x04) > 0)
                crc = (byte)(crc ^ 0x61);
            if ((tmpx & 0x08) > 0)
                crc = (byte)(crc ^ 0xC2);
            if ((tmpx & 0x10) > 0)
                crc = (byte)(crc ^ 0x9D);
            if ((tmpx & 0x20) > 0)
                crc = (byte)(crc ^ 0x23);
            if ((tmpx & 0x40) > 0)
                crc = (byte)(crc ^ 0x46);
            if ((tmpx & 0x80) > 0)
                crc = (byte)(crc ^ 0x8C);

            return crc;
        }

        #endregion
    }
    }
