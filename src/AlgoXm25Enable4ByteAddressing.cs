/*
 * Sends the 4-byte address mode entry command, then reads status register 3 and requires bit 0 to
 * be set as confirmation. A failed send, a failed read or a clear bit each throw ViperException. A
 * normal return therefore means the mode was read back as active.
 */
using AlgoApi;
using AlgoFoundation;
using System;
using ViperExceptions;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using System.Collections.ObjectModel;

namespace AlgoXmpXm25
{
    [Serializable]
    public class AlgoXm25Enable4ByteAddressing : IRun, IOperation
    {
        private IAlgoFpgaV04 _apiV04;
        private AlgoXm25AlgorithmSettings _parms;

        public bool Optional { get { return false; } }

        public string Name
        {
            get { return "Check Security Register Protection"; }
        }

        public bool ModifiesDevice { get { return false; } }

        public bool RunSerial { get { return false; } }

        public bool Enabled { get; set; }

        public AlgoXm25Enable4ByteAddressing(IAlgoFpgaV04 apiV04, AlgoXm25AlgorithmSettings parms)
        {
            _apiV04 = apiV04;
            _parms = parms;
            // Enabled is cleared here, so this operation starts out disabled.
            Enabled = false;
        }

        public void Run()
        {
            Logger.Info("Enabling 4 Byte Addressing Mode");

            SQspiCommandParameters parms;

            parms = new SQspiCommandParameters("Enter 4-Byte Mode", 0xB7, 1, 1, 1, 0, 0, 0, 0x5, 0x6, 0xFE, 0, 0xFF);
            // The entry command carries no data bytes, only the opcode.
            spiApiResponse response = _apiV04.WriteCmdFifoData(parms, 0, new byte[] { }, true, true);
            if(response.Fail)
            {
                throw new ViperException(ErrorCodes.DeviceProgramFlashSectionFail, "Enable 4 Byte Addressing Mode Error - Unable to enter mode");
            }

            parms = new SQspiCommandParameters("Read Status Register 3", 0x15, 1, 1, 1, 0, 0, 0);
            byte[] actual;
            response = _apiV04.ReadDataFifo(parms, 0, 1, 1, out actual);
            // Checked before actual is read, so a failed read never reaches the bit test.
            if(response.Fail)
            {
                throw new ViperException(ErrorCodes.DeviceReadStatusRegisterFail, "Enable 4 Byte Addressing Mode Error - Unable to read Status Register 3");
            }
            // Only bit 0 is tested. The message prints the masked value, so a failure here always
            // reports Actual: 0x00.
            if ((actual[0] & 0x1) == 0)
            {
                throw new ViperException(ErrorCodes.DeviceProgramFlashSectionFail, string.Format("Enable 4 Byte Addressing Mode Error - Expected: 0x01, Actual: 0x{0:X2}", actual[0] & 0x1));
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
