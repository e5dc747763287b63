// Stand-in for the host framework's AlgoApi: the SPI command descriptor, the responses and the
// programmer's FPGA SPI interface that a driver is handed. Only the members the drivers call.
using System;

namespace AlgoApi
{
    /// <summary>
    /// One SPI command as the programmer sends it; the device stand-in acts on Opcode.
    /// </summary>
    public class SQspiCommandParameters
    {
        public SQspiCommandParameters(string name, uint opcode, uint inputAddressSwitchState, uint dummySwitchState,
                                      uint xlsSwitchState, uint addressBytes, uint clocks, uint dummy)
        {
            Name = name;
            Opcode = opcode;
        }

        public SQspiCommandParameters(string name, uint opcode, uint inputAddressSwitchState, uint dummySwitchState,
                                      uint xlsSwitchState, uint addressBytes, uint clocks, uint dummy,
                                      uint statusOpcode, uint writeEnableOpcode, uint busyMask, uint busyValue, uint statusMask)
            : this(name, opcode, inputAddressSwitchState, dummySwitchState, xlsSwitchState, addressBytes, clocks, dummy)
        {
        }

        public string Name { get; }

        public uint Opcode { get; }
    }

    /// <summary>
    /// Outcome of a programmer call.
    /// </summary>
    public class AlgoErrors
    {
        public bool Fail { get; set; }
    }

    /// <summary>
    /// Outcome of an SPI call, with its text and value.
    /// </summary>
    public class spiApiResponse : AlgoErrors
    {
        public string ResponseString { get; set; } = "";

        public uint ResponseValue { get; set; }
    }

    /// <summary>
    /// The programmer's SPI interface, version 0.4.
    /// </summary>
    public interface IAlgoFpgaV04
    {
        spiApiResponse ReadDataFifo(SQspiCommandParameters cmd, int waitCycles, int dataMode, int length, out byte[] data);

        spiApiResponse WriteCmdFifoData(SQspiCommandParameters cmd, int loopBackDelay, byte[] data, bool ledLastByte, bool breakOnError);

        spiApiResponse BeginWriteData(SQspiCommandParameters cmd, long slices, long pageSize, long pageAddress, long sliceSize);

        spiApiResponse BeginVerifyData(SQspiCommandParameters cmd, long slices, long pageSize, long sliceSize, long pageAddress, long verifySize);

        spiApiResponse EndVerifyData(int timeoutMs);

        void ReadData(SQspiCommandParameters cmd, uint pageAddress, uint slices, uint sliceBytes, uint pageSize, byte[] data, uint timeoutMs);

        void ResetCommandInterface();

        void EraseDevice(SQspiCommandParameters cmd, uint count, uint blockBytes, uint byteAddress, uint eraseSize);

        string CreateStringFromBuffer(string prefix, byte[] buffer);
    }

    /// <summary>
    /// Base of the programmer interfaces.
    /// </summary>
    public class AlgoFpgaApi
    {
        /// <summary>
        /// The prefix followed by the bytes as upper-case hex pairs.
        /// </summary>
        public string CreateStringFromBuffer(string prefix, byte[] buffer)
        {
            return buffer == null ? prefix : prefix + Convert.ToHexString(buffer);
        }
    }
}
