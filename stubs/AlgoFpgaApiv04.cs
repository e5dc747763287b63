// Stand-in for the programmer with an XMC XM25QH16C in its socket: the FPGA SPI interface answers
// each command as the chip would, on the chip's memory and registers kept here.
using System;
using System.Linq;

namespace AlgoApi
{
    /// <summary>
    /// The programmer's SPI interface with an XM25QH16C behind it. Its state is public, so the host
    /// can load data and a test can prepare and inspect a chip.
    /// </summary>
    public class AlgoFpgaApiv04 : AlgoFpgaApi, IAlgoFpgaV04
    {
        private static readonly uint[] ReadStatusOpcodes = { 0x05, 0x35, 0x15 };
        private static readonly uint[] WriteStatusOpcodes = { 0x01, 0x31, 0x11 };

        /// <summary>
        /// The result the next EndVerifyData returns.
        /// </summary>
        private spiApiResponse _pending = new spiApiResponse();

        /// <summary>
        /// The 2 MiB main array.
        /// </summary>
        public byte[] Flash { get; } = Enumerable.Repeat((byte)0xFF, 0x200000).ToArray();

        /// <summary>
        /// The security register space; registers 1 to 3 stand at 0x1000, 0x2000 and 0x3000.
        /// </summary>
        public byte[] SecurityRegisters { get; } = Enumerable.Repeat((byte)0xFF, 0x4000).ToArray();

        public byte[] StatusRegisters { get; } = { 0x00, 0x00, 0x60 };

        public byte[] JedecId { get; set; } = { 0x20, 0x40, 0x15 };

        public byte[] UniqueId { get; set; } = System.Security.Cryptography.RandomNumberGenerator.GetBytes(8);

        /// <summary>
        /// The slice data the host loaded for the next write or verify.
        /// </summary>
        public byte[] DataBuffer { get; set; }

        public spiApiResponse ReadDataFifo(SQspiCommandParameters cmd, int waitCycles, int dataMode, int length, out byte[] data)
        {
            int register = Array.IndexOf(ReadStatusOpcodes, cmd.Opcode);
            byte[] source = cmd.Opcode == 0x9F ? JedecId
                          : cmd.Opcode == 0x4B ? UniqueId
                          : register >= 0 ? new[] { StatusRegisters[register] }
                          : null;
            data = source?.Take(length).ToArray();
            return Response(source == null, cmd);
        }

        public spiApiResponse WriteCmdFifoData(SQspiCommandParameters cmd, int loopBackDelay, byte[] data, bool ledLastByte, bool breakOnError)
        {
            int register = Array.IndexOf(WriteStatusOpcodes, cmd.Opcode);
            if (register >= 0)
            {
                // Bits 3 to 5 of status register 2 lock the security registers for good (OTP): a
                // write sets them but never clears them.
                StatusRegisters[register] = (byte)(data[0] | (register == 1 ? StatusRegisters[1] & 0x38 : 0));
            }
            else if (cmd.Opcode == 0xB7)
            {
                StatusRegisters[2] |= 0x01;
            }
            return Response(register < 0 && cmd.Opcode != 0xB7 && cmd.Opcode != 0xAA && cmd.Opcode != 0x55, cmd);
        }

        public void EraseDevice(SQspiCommandParameters cmd, uint count, uint blockBytes, uint byteAddress, uint eraseSize)
        {
            byte[] memory = cmd.Opcode == 0x44 ? SecurityRegisters : Flash;
            bool known = cmd.Opcode == 0x44 || cmd.Opcode == 0xD8 || cmd.Opcode == 0xDC;
            if (known)
            {
                Array.Fill(memory, (byte)0xFF, (int)byteAddress, (int)(count * blockBytes));
            }
            _pending = Response(!known, cmd);
        }

        public spiApiResponse BeginWriteData(SQspiCommandParameters cmd, long slices, long pageSize, long pageAddress, long sliceSize)
        {
            byte[] memory = cmd.Opcode == 0x42 ? SecurityRegisters : Flash;
            Array.Copy(DataBuffer, 0, memory, pageAddress * pageSize, DataBuffer.Length);
            _pending = Response(false, cmd);
            return _pending;
        }

        public spiApiResponse BeginVerifyData(SQspiCommandParameters cmd, long slices, long pageSize, long sliceSize, long pageAddress, long verifySize)
        {
            byte[] memory = cmd.Opcode == 0x48 ? SecurityRegisters : Flash;
            long start = pageAddress * pageSize;
            _pending = Response(false, cmd);
            for (long i = 0; i < slices * sliceSize; i++)
            {
                if (memory[start + i] != DataBuffer[i % DataBuffer.Length])
                {
                    _pending = new spiApiResponse { Fail = true, ResponseValue = (uint)(start + i), ResponseString = string.Format("Data differs at 0x{0:X}", start + i) };
                    break;
                }
            }
            return Response(false, cmd);
        }

        public spiApiResponse EndVerifyData(int timeoutMs)
        {
            return _pending;
        }

        public void ReadData(SQspiCommandParameters cmd, uint pageAddress, uint slices, uint sliceBytes, uint pageSize, byte[] data, uint timeoutMs)
        {
            byte[] memory = cmd.Opcode == 0x48 ? SecurityRegisters : Flash;
            Array.Copy(memory, (long)pageAddress * pageSize, data, 0, (long)slices * sliceBytes);
        }

        public void ResetCommandInterface()
        {
        }

        private static spiApiResponse Response(bool fail, SQspiCommandParameters cmd)
        {
            return new spiApiResponse { Fail = fail, ResponseString = fail ? string.Format("{0} (0x{1:X2}) not supported", cmd.Name, cmd.Opcode) : "OK" };
        }
    }
}
