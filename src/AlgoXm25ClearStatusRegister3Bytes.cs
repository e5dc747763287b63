/*
 * Writes default values into three device status registers, one single-byte write each, in
 * register order 1, 2, 3. It then reads status register 2, and only if bit 0 of that byte is clear
 * it reads all three registers back and compares each with its default. The defaults, read masks
 * and OTP bits come from the shared AlgoXm25AlgorithmSettings. The first mismatch throws
 * ViperException. The other interface members return fixed values.
 */
using ViperExceptions;

using AlgoApi;
using AlgoFoundation;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Viper.DriverBase.Driver;
using System.Collections.ObjectModel;

namespace AlgoXmpXm25
{
    public class AlgoXm25ClearStatusRegister3Bytes : IRun, IOperation
    {
        private IAlgoFpgaV04 _apiV04;
        private AlgoXm25AlgorithmSettings _parms;
        /// <summary>
        /// Extra bits per register that the readback check treats as set. Defaults to three zero
        /// bytes. An array passed in must hold at least three entries, because Run indexes it from
        /// 0 to 2.
        /// </summary>
        private byte[] _setBits;

        public bool Optional { get { return false; } }

        public string Name
        {
            get { return "Erase Device Flash and Security Registers"; }
        }

        public bool ModifiesDevice { get { return false; } }

        public bool RunSerial { get { return false; } }

        public bool Enabled { get; set; }

        public AlgoXm25ClearStatusRegister3Bytes(IAlgoFpgaV04 apiV04, AlgoXm25AlgorithmSettings parms, byte[] setBits = null)
        {
            _apiV04 = apiV04;
            _parms = parms;
            _setBits = setBits == null ? new byte[3] : setBits;
        }

        public void Run()
        {
            Logger.Info("Set Status Registers to Default Values");
            // Opcode per register index. Each write carries the byte from
            // StatusRegisterDefaultValue at the same index.
            byte[] cmds = new byte[3] { 0x01, 0x31, 0x11 };

            for (int r = 0; r < 3; ++r)
            {
                SQspiCommandParameters command = new SQspiCommandParameters(string.Format("Write Status Register {0}", r + 1), cmds[r], 1, 1, 1, 0, 0, 0, 0x5, 0x6, 0xFE, 0, 0xFF);
                byte[] wData = new byte[] { _parms.StatusRegisterDefaultValue[r] };

                _apiV04.WriteCmdFifoData(command, 0, wData, true, true);
            } 

            // Verify status register is OK
            //
            cmds = new byte[3] { 0x5, 0x35, 0x15 };
            // Holds each readback byte by register index. It is filled only when the verification
            // branch runs.
            byte[] readBack = new byte[3] { 0, 0, 0 };

            SQspiCommandParameters readStatusRegister2 = new SQspiCommandParameters("Read Status Register 2", 0x35, 1, 1, 1, 0, 0, 0);
            byte[] statusRegister2;
            _apiV04.ReadDataFifo(readStatusRegister2, 0, 1, 1, out statusRegister2);

            // When bit 0 of status register 2 is set, verification is skipped and Run returns
            // without error.
            if ((statusRegister2[0] & 0x1) == 0)
            {
                for (int r = 0; r < 3; ++r)
                {
                    SQspiCommandParameters command = new SQspiCommandParameters(string.Format("Read Status Register {0}", r + 1), cmds[r], 1, 1, 1, 0, 0, 0);
                    byte[] statusRegister;
                    _apiV04.ReadDataFifo(command, 0, 1, 1, out statusRegister);

                    readBack[r] = statusRegister[0];
                    Logger.Info(string.Format("Status Register {0}: 0x{1:X2}", r + 1, statusRegister[0]));

                    // Since & binds tighter than |, this compares ((read & mask) | otp | setBits)
                    // with (default | otp). OTP bits never cause a mismatch, and read bits outside
                    // the mask are ignored. Example: read 0x42, mask 0x3F, otp 0, setBits 0,
                    // default 0x02 gives 0x02 == 0x02, which passes.
                    if ((readBack[r] & _parms.StatusRegisterMask[r] | _parms.Xm25StatusRegisterOtpBits[r] | _setBits[r]) != (_parms.StatusRegisterDefaultValue[r] | _parms.Xm25StatusRegisterOtpBits[r]))
                    {
                        throw new ViperException(ErrorCodes.DeviceProgramFlashSectionFail, string.Format("Write Status Register {0} Error - Values do not match - Expected: 0x{1:X2}, Actual: 0x{2:X2}", r + 1, _parms.StatusRegisterDefaultValue[r], readBack[r]));
                    }
                }
            }
        }

        public bool Validate(Collection<DriverValidationError> errors)
        {
            // Always returns false and adds nothing to errors.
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
