using System;
using System.Text;
using LS_Configurator.Properties;
using Sensor;
using Xunit;

namespace LS_Configurator.Tests
{
    public class DutDataTests
    {
        static readonly string[] Adapters = { "Silicon Labs CP210x USB to UART Bridge", "USB-SERIAL CH340" };

        [Fact]
        public void ConnectOpensTheRegisteredAdapterAndReadsTheSettings()
        {
            using (new StandIn())
            {
                DutData dut = new DutData();
                dut.OpenDevice(19200, Adapters);
                dut.SendReuest(DutData.CommandsCode.GET_SETTINGS);
                byte[] data;
                byte address = dut.GetDataFromData(out data);
                dut.CloseDevice();

                // GET_SETTINGS data is 23 bytes, the layout ReadSettings parses; byte 6 is the
                // address the reply came from.
                Assert.Equal(23, data.Length);
                Assert.Equal(1, address);
                Assert.Equal(address, data[6]);
            }
        }

        [Fact]
        public void FramesCarryTheLittleEndianPayloadAndTheCrc()
        {
            // "123456789" is the usual CRC check input, which pins down the variant.
            Assert.Equal(0xA1, DutData.GetCRC(Encoding.ASCII.GetBytes("123456789"), 9));
            using (Line line = new Line())
            {
                DutData dut = new DutData();
                dut.OpenDevice(19200, Adapters);
                dut.SendData(DutData.CommandsCode.SET_CNT_EMUL, (byte)2, (UInt16)0x1234, (UInt32)0x89ABCDEF);
                byte[] frame = line.Read();
                dut.CloseDevice();

                // The frame is start byte, address, code, then the payload in little-endian order:
                // 0x1234 as 34 12 and 0x89ABCDEF as EF CD AB 89. The last byte is the CRC.
                byte[] expected = { 0x31, 0xFF, 0xFB, 0x02, 0x34, 0x12, 0xEF, 0xCD, 0xAB, 0x89, 0x00 };
                // The CRC covers the first ten bytes.
                expected[10] = DutData.GetCRC(expected, 10);
                Assert.Equal(expected, frame);
            }
        }

        [Fact]
        public void BadRepliesAndAMissingAdapterThrow()
        {
            DutData dut = new DutData();
            byte[] data;
            using (Line line = new Line())
            {
                dut.OpenDevice(19200, Adapters);
                dut.SendReuest(DutData.CommandsCode.GET_EXTRA);
                line.Read();
                // 0x55 is not the CRC of the four bytes before it, so the read throws the CRC
                // message.
                line.Write(new byte[] { 0x3E, 0x01, 0xFC, 0x00, 0x55 });
                Assert.Equal(WinFormStrings.ErrorMsgCRC, Assert.Throws<Exception>(() => dut.GetDataFromData(out data)).Message);

                dut.SendReuest(DutData.CommandsCode.GET_EXTRA);
                // A two-byte reply is too short for a frame.
                line.Write(new byte[] { 0x3E, 0x01 });
                Assert.Throws<FormatException>(() => dut.GetDataFromData(out data));

                dut.SendReuest(DutData.CommandsCode.GET_EXTRA);
                // Nothing is written this time, so the read times out.
                Assert.Throws<TimeoutException>(() => dut.GetDataFromData(out data));
                dut.CloseDevice();
            }
            // Disposing the Line deleted its registry entry, so no adapter matches.
            Assert.Throws<Exception>(() => dut.OpenDevice(19200, Adapters));
        }
    }
}
