/*
 * Erases the main flash array in 64 KB block erases. It then erases each of three security
 * registers whose bit in status register 2 is clear. The block erase command and the address width
 * both depend on Support4ByteAddressing. Each erase is issued with EraseDevice and awaited with
 * EndVerifyData. A failed wait throws ViperException with the address being erased.
 */
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;

using AlgoApi;
using AlgoFoundation;
using DataIO.Logger;
using System.Collections.ObjectModel;

namespace AlgoXmpXm25
{
    public class AlgoXm25EraseWithSecurityRegisters : IRun, IOperation
    {
        private IAlgoFpgaV04 _apiV04;
        private AlgoXm25AlgorithmSettings _parms;
        /// <summary>
        /// Pages in one security register. Multiplied by OtpPageSize, it gives the byte length of
        /// each register erase.
        /// </summary>
        private uint pagesInRegister;

        public bool Optional { get { return false; } }

        public string Name
        {
            get { return "Erase Device Flash and Security Registers"; }
        }

        public bool ModifiesDevice { get { return false; } }

        public bool RunSerial { get { return false; } }

        public bool Enabled { get; set; }

        public AlgoXm25EraseWithSecurityRegisters(IAlgoFpgaV04 apiV04, AlgoXm25AlgorithmSettings parms, uint numberOfPagesPerSecurityRegister)
        {
            _apiV04 = apiV04;
            _parms = parms;
            pagesInRegister = numberOfPagesPerSecurityRegister;
        }

        public void Run()
        {
            // 4 when 4-byte addressing is supported, otherwise 3. It is used only by the security
            // register erase command.
            uint addressSize = (uint)(_parms.Support4ByteAddressing ? 4 : 3);
            SQspiCommandParameters cmd = new SQspiCommandParameters("Block Erase Command - 64K", 0xD8, 1, 1 , 1, 3,0, 0, 0x5, 0x6, 0xFFFFFFFE, 0, 0xFFFFFFFF);

            if(_parms.Support4ByteAddressing)
            {
                cmd = new SQspiCommandParameters("Block Erase Command - 64K - 4 byte", 0xDC, 1, 1, 1, 4, 0, 0, 0x5, 0x6, 0xFFFFFFFE, 0, 0xFFFFFFFF);
            }
            // Erase Main Array
            //
            for (uint page = 0; page < _parms.NumUserPages / 256; page += 8)  // Do a 64K block erase
            {
                uint memoryAddress = page * 65536;

                _apiV04.EraseDevice(cmd, 8, 65536, memoryAddress, 65536);
                // Each block erase must complete, with a timeout argument of 20000, before the
                // next one is issued.
                spiApiResponse response = _apiV04.EndVerifyData(20 * 1000);
                if (response.Fail)
                {
                    throw new ViperException(ErrorCodes.DeviceEraseFlashSectionFail, string.Format(" {0} at address 0x{1:X} ", response.ResponseString, memoryAddress));
                }
            }

            // Erase Security Registers
            //
            SQspiCommandParameters eraseSecurityRegister = new SQspiCommandParameters("Erase Security Register", 0x44, 1, 1, 1, addressSize, 0, 0, 0x5, 0x6, 0xFE, 0, 0xFF);
            // Now Erase the 1, 2, 3 security register
            SQspiCommandParameters readStatusRegister2 = new SQspiCommandParameters("Read Status Register 2", 0x35, 1, 1, 1, 0, 0, 0);
            byte[] statusRegister2;
            // The status byte is read once, before the loop, so all three register tests use the
            // same value.
            _apiV04.ReadDataFifo(readStatusRegister2, 0, 1, 1, out statusRegister2);

            // Bit for register 1 in status register 2. It shifts left after each register, so
            // registers 1, 2 and 3 are tested against 0x08, 0x10 and 0x20.
            int SecurityRegisterOtpMask = 0x8;

            for (uint e = 1; e < 4; ++e)
            {
                // A register whose bit is set is skipped without error.
                if ( (statusRegister2[0] & SecurityRegisterOtpMask) ==0)
                {
                    // Registers are addressed at e * 4096: 0x1000, 0x2000 and 0x3000.
                    uint memoryAddress = e * 4096;

                    // One erase per register, covering pagesInRegister * OtpPageSize bytes. For
                    // example, 4 pages of 256 bytes gives 1024.
                    _apiV04.EraseDevice(eraseSecurityRegister, 1, (uint)(pagesInRegister * _parms.OtpPageSize), memoryAddress, (uint)(pagesInRegister * _parms.OtpPageSize));
                    spiApiResponse response = _apiV04.EndVerifyData(20 * 1000);
                    if (response.Fail)
                    {
                        throw new ViperException(ErrorCodes.DeviceEraseFlashSectionFail, string.Format(" {0} at address 0x{1:X8}", response.ResponseString, memoryAddress));
                    }
                }
                SecurityRegisterOtpMask = SecurityRegisterOtpMask << 1;
            }
        }

        public bool Validate(Collection<DriverValidationError> errors)
        {
            return false;
        }
        public virtual bool Test(Collection<DriverValidationError> errors)
        {
            return false;
        }

        public byte[] GetData(byte[] dat)
        {
            return null;
        }
        public byte[] PutData(byte[] dat)
        {
            return null;
        }
        public string Get(string msg)
        {
            return null;
        }
        public string Put(string cmd)
        {
            return null;
        }

        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
    }
}
