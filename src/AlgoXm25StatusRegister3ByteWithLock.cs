using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using AlgoApi;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;
using AlgoFoundation;
using static AlgoFoundation.ErrorCodes;


namespace AlgoXmpXm25
{
    /// <summary>
    /// Like AlgoXm25StatusRegister3Bytes, but it skips writing once the device is locked and can
    /// set the permanent lock after writing.
    /// </summary>
    public class AlgoXm25StatusRegister3ByteWithLock : IRun, IOperation
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        // Reference to Fpga APIV04
        private IAlgoFpgaV04 _apiV04;

        private AlgoXm25AlgorithmSettings _parms;

        public bool Optional
        {
            get => true;
        }

        public string Name
        {
            get => "Device Register Setup";
        }

        public bool ModifiesDevice
        {
            get => true;
        }

        public bool RunSerial
        {
            get => false;
        }

        public bool Enabled { get; set; }
        [Configurable("Status Register 1 (Bit: 7-0)", ConfigurationAccess.ReadWrite, "See Notes for more info... ", ConfigurationPresentation.Hex)]
        public Byte StatusReg1 { get; set; }

        [Configurable("Status Register 2 (Bit: 15-8)", ConfigurationAccess.ReadWrite, "See Notes for more info... ", ConfigurationPresentation.Hex)]
        public Byte StatusReg2 { get; set; }

        [Configurable("Status Register 3 (Bit: 23-16)", ConfigurationAccess.ReadWrite, "See Notes for more info... ", ConfigurationPresentation.Hex)]
        public Byte StatusReg3 { get; set; }

        [Configurable("Permanently Lock Status Register", ConfigurationAccess.ReadWrite, "See Note for more info... ", ConfigurationPresentation.Boolean)]
        public Boolean StatusRegLock { get; set; }

        private Byte[] _setBits { get; set; }

        /// <summary>
        /// Initializes a new instance of the AlgoXm25StatusRegister3ByteWithLock class.
        /// </summary>
        /// <param name="apiV04">Reference to Fpga V04 API</param>
        /// <param name="parameter">Reference algorithm settings structure</param>
        /// <param name="setBits">Bits that must stay '1' in each status register</param>
        public AlgoXm25StatusRegister3ByteWithLock(IAlgoFpgaV04 apiV04, AlgoXm25AlgorithmSettings parameter, Byte[] setBits = null)
        {
            _apiV04 = apiV04;
            _parms = parameter;
            Enabled = true;
            StatusReg1 = _parms.StatusRegisterDefaultValue[0];
            StatusReg2 = _parms.StatusRegisterDefaultValue[1];
            StatusReg3 = _parms.StatusRegisterDefaultValue[2];
            // The lock defaults to off because setting it cannot be undone on the device.
            StatusRegLock = false;

            _setBits = setBits == null ? new Byte[3] : setBits;
        }

        /// <summary>
        /// Program, verify or read the device status registers, optionally locking them.
        /// </summary>
        public void Run()
        {
            switch (_parms.JobOperation)
            {
                case JobOperation.ProgramVerify:
                    Logger.Info($@"DUT{_parms.DutId} - Program and Verify - Device Status Registers");

                    Byte[] opCodes = { 0x01, 0x31, 0x11 };
                    Byte[] data = { StatusReg1, StatusReg2, StatusReg3 };

                    // Status register 2 is read before any write, because bit 0 there is taken as
                    // the permanent lock flag that decides whether writing is still possible.
                    var parms2 = new SQspiCommandParameters(
                                    "Read Status Register 2",  //Name of command
                                    0x35,                   //DeviceOpcode
                                    1,                      //InputAddressSwitchState
                                    1,                      //DummySwitchState
                                    1,                      //XlsSwitchState
                                    0,                      //WaitSwitchState, 0 - Disable
                                    0,                      //Clocks
                                    0                       //Address
                    );

                    Byte[] rData2;
                    _apiV04.ReadDataFifo(parms2, 0, 1, 1, out rData2);

                    // When the lock is already set the writes are skipped, but the job still goes
                    // on to verify, so the configured values must match the locked contents to
                    // pass.
                    if ((rData2[0] & 0x1) == 1)
                    {
                        Logger.Info($@"Status Registers have been permanently locked - Cannot re-program, going to verify");
                    }
                    else
                    {

                        for (int i = 0; i < 3; ++i)
                        {
                            var parms = new SQspiCommandParameters(
                                $@"Write Status Register {i + 1}",  //Name of command
                                opCodes[i],             //DeviceOpcode
                                1,                      //InputAddressSwitchState
                                1,                      //DummySwitchState
                                1,                      //XlsSwitchState
                                0,                      //WaitSwitchState, 0 - Disable
                                0,                      //Clocks
                                0,                      //Address
                                5,
                                6,
                                254,
                                0,
                                255
                            );

                            Byte[] dataInput1 = { data[i] };

                            _apiV04.WriteCmdFifoData(
                                parms,      //Command paramters
                                0,          //Loop back delay
                                dataInput1, //Command buffer (byte array)  
                                true,       //Blue LED only for last byte 
                                true        //Break command if error encountered
                            );

                        }

                        // The lock is only set after all three registers are written, so the
                        // locked state holds the new values.
                        if (StatusRegLock)
                        {
                            LockStatusRegister();
                        }

                    }

                    // Verify runs on both the locked and the written paths, so a lock that did not
                    // take effect fails the job.
                    VerifyStatusRegisters();

                    break;
                case JobOperation.VerifyOnly:
                    Logger.Info($@"DUT{_parms.DutId} - Verify Only - Device Status Registers");
                    VerifyStatusRegisters();
                    break;
                case JobOperation.CollectInfo:
                    ReadStatusRegisters();
                    break;
            }

        }

        private void VerifyStatusRegisters()
        {
            Byte[] opCodes = { 0x05, 0x35, 0x15 };
            // With StatusRegLock set, bit 0 of register 2 is expected as 1. Example: StatusReg2
            // 0x40 with the lock gives 0x41.
            Byte[] data = { StatusReg1, (byte)(StatusReg2 | (StatusRegLock ? 1 : 0)), StatusReg3 };
            // Bit 0 of register 2 is always compared, even when the usable mask leaves it out, so
            // the lock state is checked either way.
            Byte[] mask = { _parms.StatusRegisterMask[0], (byte)(_parms.StatusRegisterMask[1] | 0x1), _parms.StatusRegisterMask[2] };

            for (int i = 0; i < 3; ++i)
            {
                var parms = new SQspiCommandParameters(
                                $@"Read Status Register {i + 1}", //Name of command
                                opCodes[i],             //DeviceOpcode
                                1,                      //InputAddressSwitchState
                                1,                      //DummySwitchState
                                1,                      //XlsSwitchState
                                0,                      //WaitSwitchState, 0 - Disable
                                0,                      //Clocks
                                0);                     //Address

                Byte[] rData;

                _apiV04.ReadDataFifo(parms,         //Command to send -- {AlgoSpiCommandParameters structure}
                                     0,             //Wait cycles
                                     1,             //Data mode -- { 1 - Single, 2 - Dual }
                                     1,             //Data width -- { 1, 2, 4 }
                                     out rData      //Reference of buffer to store incoming data
                                     );

                Logger.Info($@"Status Register {i + 1}: 0x{ rData[0]:X2}");

                // Read bits outside the mask are dropped and the must-stay bits are forced on
                // before comparing. Example: read 0xC6, mask 0x7C, setBits 0x02 gives 0x44 | 0x02
                // = 0x46.
                if ((rData[0] & mask[i] | _setBits[i]) != data[i])
                {
                    throw new ViperException(ErrorCodes.DataVerifyFailed, $@"Verify Status Register {i + 1} Error - Values do not match - Expected: 0x{ data[i]:X2}, Actual: 0x{ rData[0]:X2}");
                }
            }
        }

        private void ReadStatusRegisters()
        {
            Byte[] opCodes = { 0x05, 0x35, 0x15 };
            Byte[] data = new Byte[3];

            for (int i = 0; i < 3; ++i)
            {
                var parms = new SQspiCommandParameters(
                                $@"Read Status Register {i + 1}", //Name of command
                                opCodes[i],             //DeviceOpcode
                                1,                      //InputAddressSwitchState
                                1,                      //DummySwitchState
                                1,                      //XlsSwitchState
                                0,                      //WaitSwitchState, 0 - Disable
                                0,                      //Clocks
                                0);                     //Address

                Byte[] rData;

                _apiV04.ReadDataFifo(parms,         //Command to send -- {AlgoSpiCommandParameters structure}
                                     0,             //Wait cycles
                                     1,             //Data mode -- { 1 - Single, 2 - Dual }
                                     1,             //Data width -- { 1, 2, 4 }
                                     out rData      //Reference of buffer to store incoming data
                                     );

                Logger.Info($@"Status Register {i + 1}: 0x{rData[0]:X2}");
                data[i] = rData[0];
            }
            StatusReg1 = data[0];
            StatusReg2 = data[1];
            StatusReg3 = data[2];
        }

        /// <summary>
        /// Sends the 0xAA and 0x55 prefix commands, then writes status register 2 with bit 0 set,
        /// in that fixed order.
        /// </summary>
        private void LockStatusRegister()
        {
            Logger.Info("Locking Status Registers");

            
            // First command cycle 0xAA
            var parms = new SQspiCommandParameters(
                            "Prefix Command AAH",  //Name of command
                            0xAA,                   //DeviceOpcode
                            1,                      //InputAddressSwitchState
                            1,                      //DummySwitchState
                            1,                      //XlsSwitchState
                            0,                      //WaitSwitchState, 0 - Disable
                            0,                      //Clocks
                            0,                      //Address
                            5,
                            6,
                            254,
                            0,
                            255
            );

            // The prefix commands carry no data and do not break on error; only the final write
            // breaks the command on error.
            _apiV04.WriteCmdFifoData(
                            parms,      //Command paramters
                            0,          //Loop back delay
                            new Byte[]{}, //Command buffer (byte array)  
                            false,       //Blue LED only for last byte 
                            false        //Break command if error encountered
            );

            // Second command cycle 0x55
            parms = new SQspiCommandParameters(
                "Prefix Command 55H",  //Name of command
                0x55,                   //DeviceOpcode
                1,                      //InputAddressSwitchState
                1,                      //DummySwitchState
                1,                      //XlsSwitchState
                0,                      //WaitSwitchState, 0 - Disable
                0,                      //Clocks
                0,                      //Address
                5,
                6,
                254,
                0,
                255
            );

            _apiV04.WriteCmdFifoData(
                parms,          //Command paramters
                0,              //Loop back delay
                new Byte[]{},   //Command buffer (byte array)  
                false,           //Blue LED only for last byte 
                false            //Break command if error encountered
            );

            // Third command, the actual controlling CMD with the last status register byte
            parms = new SQspiCommandParameters(
                            "Write Status Register 2",  //Name of command
                            0x31,                   //DeviceOpcode
                            1,                      //InputAddressSwitchState
                            1,                      //DummySwitchState
                            1,                      //XlsSwitchState
                            0,                      //WaitSwitchState, 0 - Disable
                            0,                      //Clocks
                            0,                      //Address
                            5,
                            6,
                            254,
                            0,
                            255
            );

            // Bit 0 is forced on whatever StatusReg2 holds, and the rest of the byte repeats the
            // value just written, so the other bits are unchanged.
            Byte[] dataInput = {(byte)(StatusReg2 | 0x01) };

            _apiV04.WriteCmdFifoData(
                parms,      //Command paramters
                0,          //Loop back delay
                dataInput,  //Command buffer (byte array)  
                true,       //Blue LED only for last byte 
                true        //Break command if error encountered
            );
        }

        /// <summary>
        /// Validate Status Register settings
        /// </summary>
        /// <param name="errors">List of validation errors.</param>
        /// <returns>True if any validation error was found</returns>
        public bool Validate(Collection<DriverValidationError> errors)
        {
            bool r = false;

            if ((StatusReg1 & _setBits[0]) != _setBits[0])
            {
                errors.Add(new DriverValidationError(200, $@"Invalid value in Status Register 1 - Bit cannot be changed from 1 - Given: 0x{StatusReg1:X2}, Bits that must be '1': 0x{_setBits[0]:X2}"));
                r = true;
            }
            // Unlike the class without lock, the must-stay bits count as allowed even when they
            // fall outside the usable mask, so a must-stay bit does not fail this check.
            if ((StatusReg1 | _parms.StatusRegisterMask[0]) != (_parms.StatusRegisterMask[0] | _setBits[0]))
            {
                errors.Add(new DriverValidationError(200, $@"Invalid value in Status Register 1 - Value:0x{StatusReg1:X2} - Usable bit Mask:0x{_parms.StatusRegisterMask[0]:X2} "));
                r = true;
            }
            if ((StatusReg2 & _setBits[1]) != _setBits[1])
            {
                errors.Add(new DriverValidationError(200, $@"Invalid value in Status Register 2 - Bit cannot be changed from 1 - Given: 0x{StatusReg2:X2}, Bits that must be '1': 0x{_setBits[1]:X2}"));
                r = true;
            }
            if ((StatusReg2 | _parms.StatusRegisterMask[1]) != (_parms.StatusRegisterMask[1] | _setBits[1]))
            {
                errors.Add(new DriverValidationError(200, $@"Invalid value in Status Register 2 - Value:0x{StatusReg2:X2} - Usable bit Mask:0x{_parms.StatusRegisterMask[1]:X2} "));
                r = true;
            }
            if ((StatusReg3 & _setBits[2]) != _setBits[2])
            {
                errors.Add(new DriverValidationError(200, $@"Invalid value in Status Register 3 - Bit cannot be changed from 1 - Given: 0x{StatusReg3:X2}, Bits that must be '1': 0x{_setBits[2]:X2}"));
                r = true;
            }
            if ((StatusReg3 | _parms.StatusRegisterMask[2]) != (_parms.StatusRegisterMask[2] | _setBits[2]))
            {
                errors.Add(new DriverValidationError(200, $@"Invalid value in Status Register 3 - Value:0x{StatusReg3:X2} - Usable bit Mask:0x{_parms.StatusRegisterMask[2]:X2} "));
                r = true;
            }


            return r;
        }

        /// <summary>
        /// Test if the operation can be performed.
        /// </summary>
        /// <param name="errors">List of validation errors and warnings</param>
        /// <returns>True if the operation can be performed</returns>
        public virtual bool Test(Collection<DriverValidationError> errors)
        {
            return false;
        }
        public Byte[] GetData(Byte[] dat)
        {
            return null;
        }

        public Byte[] PutData(Byte[] dat)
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

    }
}
