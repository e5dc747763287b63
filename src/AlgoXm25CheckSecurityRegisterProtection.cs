namespace AlgoXmpXm25
{
    using AlgoApi;
    using AlgoFoundation;
    using DataIO.Viper.DriverInterface.Driver;
    using ViperExceptions;
    using DAIOLogger = DataIO.Logger.DAIOLogger;
    using DAIOLogManager = DataIO.Logger.DAIOLogManager;

    /// <summary>
    /// Security Register Protection Status Checker
    /// </summary>
    public class AlgoXm25CheckSecurityRegisterProtection : IRun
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
        /// Initializes a new instance of the <see cref="AlgoXm25CheckSecurityRegisterProtection" /> class.
        /// </summary>
        public AlgoXm25CheckSecurityRegisterProtection(IAlgoFpgaV04 apiV04, AlgoXm25AlgorithmSettings parameters)
        {
            _apiV04 = apiV04;
            _parms = parameters;
            Enabled = false;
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
                return "Check Security Register Protection";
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
        /// Gets or sets a value indicating whether this <see cref="AlgoXm25CheckSecurityRegisterProtection" /> is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if enabled; otherwise, <c>false</c>.
        /// </value>
        public bool Enabled { get; set; }

        /// <summary>
        /// Check for a protected security register that is to be programmed.
        /// </summary>
        public void Run()
        {
            byte securityRegisterEnableFlags = _parms.Ref.OtpDataFlags;

            var parameter = new SQspiCommandParameters("Read Status Register 2", 0x35, 1, 1, 1, 0, 0, 0);
            byte[] data;
            // The result of the read is not checked. Only data[0] is used, which holds the lock
            // bits of status register 2.
            _apiV04.ReadDataFifo(parameter, 0, 1, 1, out data);

            // The mask moves from 0x08 to 0x10 to 0x20, matching the OtpDataFlags bits for
            // security registers 1, 2 and 3.
            byte mask = 0x08;
            for (int i = 0; i < 3; i++)
            {
                // Throws only when a register that is selected for programming already has its
                // lock bit set. Locked registers that are not selected are allowed.
                if (((securityRegisterEnableFlags & mask) != 0) &&
                    ((data[0] & mask) != 0))
                    throw new ViperException(ErrorCodes.ProtectedOperation, string.Format("One or more programming enabled Security Register is already protected - Programming enabled Security Register: 0x{0:X2} - LB 3-1 (Bit13-11):0x{1:X2}", securityRegisterEnableFlags, data[0]));
                mask <<= 1;
            }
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
