namespace AlgoXmpXm25
{
    using System;
    using AlgoApi;
    using AlgoFoundation;
    using DataIO.Viper.DriverInterface.Driver;
    using ViperExceptions;
    using DAIOLogger = DataIO.Logger.DAIOLogger;
    using DAIOLogManager = DataIO.Logger.DAIOLogManager;

    /// <summary>
    /// Flash Region Protection Status Checker
    /// </summary>
    public class AlgoXm25CheckFlashProtection : IRun
    {
        /// <summary>
        /// Logger Instance.
        /// </summary>
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        /// <summary>
        /// The V0.4 FPGA API reference.
        /// </summary>
        private IAlgoFpgaV04 _apiV04;

        /// <summary>
        /// The setting for controlling operation related information.
        /// </summary>
        private AlgoXm25AlgorithmSettings _parms;

        /// <summary>
        /// Initializes a new instance of the <see cref="AlgoXm25CheckFlashProtection" /> class.
        /// </summary>
        public AlgoXm25CheckFlashProtection(IAlgoFpgaV04 apiV04, AlgoXm25AlgorithmSettings parms)
        {
            _apiV04 = apiV04;
            _parms = parms;
            // With 0x2000 pages this is 2,097,152 bytes. The highest flash address is 0x1FFFFF.
            flashRegionSize = _parms.NumUserPages * 256;
        }

        /// <summary>
        /// Gets a value indicating whether this is an optional operation.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is optional; otherwise, <c>false</c>.
        /// </value>
        public bool Optional
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            get
            {
                return "Erase Device Flash and Security Registers";
            }
        }

        /// <summary>
        /// Gets a value indicating whether [modifies device].
        /// </summary>
        /// <value>
        /// <c>true</c> if [modifies device]; otherwise, <c>false</c>.
        /// </value>
        public bool ModifiesDevice
        {
            get
            {
                return false;
            }
        }

        public bool RunSerial
        {
            get { return false; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="AlgoXm25CheckFlashProtection" /> is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if enabled; otherwise, <c>false</c>.
        /// </value>
        public bool Enabled { get; set; }

        private long flashRegionSize { get; set; }
        public uint lowAddressProtection { get; set; }
        public uint highAddressProtection { get; set; }

        /// <summary>
        /// Check for a protected region on the part.
        /// </summary>
        public void Run()
        {
            // An empty string means no flash range is selected, so no status register read is
            // made. A null value would throw here.
            if(_parms.Ref.FlashSubRangeIndices.Equals(""))
                return;

            var parameters = new SQspiCommandParameters("Read Status Register 2", 0x35, 1, 1, 1, 0, 0, 0);
            byte[] rawData;
            AlgoErrors result = _apiV04.ReadDataFifo(parameters, 0, 1, 1, out rawData);

            if (result.Fail)
            {
                throw new ViperException(ErrorCodes.ReadError,
                                         "Read Status Register 2 Error - Unable to read status register");
            }

            var statusRegister2 = rawData[0];
            // When bit 0 of status register 2 is clear, the check ends without reading status
            // register 1.
            if ((statusRegister2 & 0x01) == 0)
            {
                return; // No locked areas, exit from function.
            }

            parameters = new SQspiCommandParameters("Read Status Register 1", 0x05, 1, 1, 1, 0, 0, 0);
            result = _apiV04.ReadDataFifo(parameters, 0, 1, 1, out rawData);
            if (result.Fail)
            {
                throw new ViperException(ErrorCodes.ReadError,
                                         "Read Status Register 1 Error - Unable to read status register");
            }

            var statusRegister1 = rawData[0];
            // Sets lowAddressProtection and highAddressProtection as a side effect, and returns
            // false when nothing is protected.
            var protectedRange = DetermineProtectedRange(statusRegister1, statusRegister2);
            if (protectedRange)
            {
                // When the whole array is protected, any flash range is rejected without comparing
                // ranges.
                if (lowAddressProtection == 0 && highAddressProtection == flashRegionSize - 1)
                {
                    throw new ViperException(ErrorCodes.ProtocolError,
                        string.Format("Unable to Program Flash Memory - Locked from 0x{0:X8} to 0x{1:X8}",
                            lowAddressProtection,
                            highAddressProtection));
                }
                else
                {
                    var ranges = _parms.Ref.FlashSubRangeIndices.Split(',');
                    bool rangeProtected = false;
                    // The string holds start and end pairs, so the loop steps by 2. An odd count
                    // would index past the end.
                    for (int i = 0; i < ranges.Length; i += 2)
                    {
                        // The test passes when some bound of a selected range is at or above the
                        // protected start and some bound is at or below the protected end. Any
                        // pass throws below.
                        if(((uint.Parse(ranges[i]) >= lowAddressProtection) ||
                            (uint.Parse(ranges[i + 1]) >= lowAddressProtection))
                            &&
                            ((uint.Parse(ranges[i]) <= highAddressProtection) ||
                            (uint.Parse(ranges[i + 1]) <= highAddressProtection)))
                        {
                            rangeProtected = true;
                            break;
                        }
                    }

                    if (rangeProtected)
                    {
                        throw new ViperException(ErrorCodes.ProtocolError,
                            string.Format("Unable to Program Flash Memory - Locked from 0x{0:X8} to 0x{1:X8}",
                                lowAddressProtection,
                                highAddressProtection));
                    }
                }
            }
        }

        private bool DetermineProtectedRange(byte statusRegister1, byte statusRegister2)
        {
            // Block protect bits 5-2 give a value of 0-15. For example, 0x0C gives 3.
            var bpBits = (statusRegister1 & 0x3C) >> 2;
            long protectedAreaSize = 0;

            if (bpBits != 0)
            {
                // The size doubles from 64 KB per step: value 3 gives 65536 * 4 = 256 KB. Values
                // of 6 and above reach or exceed 2 MB and are clamped to the flash size.
                protectedAreaSize = 65536 * (long)Math.Pow(2, bpBits - 1);
                if (protectedAreaSize > flashRegionSize)
                    protectedAreaSize = flashRegionSize;
            }

            // Bit 6 of status register 2 inverts the area: 256 KB becomes 2 MB - 256 KB =
            // 1,835,008 bytes.
            if ((statusRegister2 & 0x40) == 0x40)
            {
                protectedAreaSize = flashRegionSize - protectedAreaSize;
            }

            if (protectedAreaSize == 0)
            {
                lowAddressProtection = 0;
                highAddressProtection = 0;
                return false;
            }
            if (protectedAreaSize == flashRegionSize)
            {
                lowAddressProtection = 0;
                highAddressProtection = (uint)(protectedAreaSize - 1);
                return true;
            }
            // Bit 6 of status register 1 chooses whether the area starts at address 0 or ends at
            // the top. The complement bit reverses that choice.
            if ((statusRegister2 & 0x40) == 0)
            {
                if ((statusRegister1 & 0x40) == 0x40)
                {
                    lowAddressProtection = 0;
                    highAddressProtection = (uint)(protectedAreaSize - 1);
                }
                else
                {
                    // For a 256 KB area at the top, the result is 0x1C0000 to 0x1FFFFF.
                    lowAddressProtection = (uint)(flashRegionSize - protectedAreaSize);
                    highAddressProtection = (uint)(flashRegionSize - 1);
                }
            }
            else
            {
                if ((statusRegister1 & 0x40) == 0x40)
                {
                    lowAddressProtection = (uint)(flashRegionSize - protectedAreaSize);
                    highAddressProtection = (uint)(flashRegionSize - 1);
                }
                else
                {
                    lowAddressProtection = 0;
                    highAddressProtection = (uint)(protectedAreaSize - 1);
                }
            }
            return true;
        }

        /// <summary>
        /// Validate the protocol operation. throw exception if validation error.
        /// </summary>
        /// <returns></returns>
        public bool Validate(System.Collections.ObjectModel.Collection<DriverValidationError> errors)
        {
            return false;
        }

        /// <summary>
        /// Test the protocol operation configuration.
        /// </summary>
        /// <param name="errors"></param>
        /// <returns></returns>
        public virtual bool Test(System.Collections.ObjectModel.Collection<DriverValidationError> errors)
        {
            return false;
        }
        
        /// <summary>
        /// Get binary data (e.g. for a get from a register)
        /// </summary>
        /// <param name="dat">command data to use</param>
        /// <returns>binary data</returns>
        public byte[] GetData(byte[] dat) { return null; }


        /// <summary>
        /// Send binary data to the device (e.g. for a put to a register).
        /// </summary>
        /// <param name="dat">data to send</param>
        /// <returns>ack/nack result (0=ack 1=nack).</returns>
        public byte[] PutData(byte[] dat) { return null; }

        /// <summary>
        /// Send a get request to the device.
        /// </summary>
        /// <param name="msg">request string to send</param>
        /// <returns>response</returns>
        public string Get(string msg) { return null; }

        /// <summary>
        /// Send a command to the device.
        /// </summary>
        /// <param name="cmd">command to send</param>
        /// <returns>result of the operation</returns>
        public string Put(string cmd) { return null; }
    }
}
