/*
 * Programs, verifies or reads back three device status registers through the FPGA SPI command
 * interface, choosing the path from the job operation in the shared settings. Program-verify
 * writes each configured byte with its own write opcode, then reads all three back and throws on
 * the first exact mismatch; verify-only does just the read-back; collect-info copies the device
 * values into the configurable properties. Validate checks the configured bytes against the
 * settings mask and the set-bits array without touching the device. Every loop indexes 0 to 2, so
 * the settings arrays and setBits need at least three entries.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AlgoApi;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;
using AlgoFoundation;
using static AlgoFoundation.ErrorCodes;


namespace AlgoXmpXm25
{
    public class AlgoXm25StatusRegister3Bytes : IRun, IOperation
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        // Reference to Fpga APIV04
        private IAlgoFpgaV04 _apiV04;

        /// <summary>
        /// Shared settings that supply JobOperation, DutId, StatusRegisterDefaultValue and
        /// StatusRegisterMask; each array is read at indices 0 to 2.
        /// </summary>
        private AlgoXm25AlgorithmSettings _parms;

        public bool Optional
        {
            get => true;
        }

        public string Name
        {
            get => "Device Register Setup";
        }

        /// <summary>
        /// Reported as true for the operation as a whole, even though the verify-only and
        /// collect-info paths only read.
        /// </summary>
        public bool ModifiesDevice
        {
            get => true;
        }

        public bool RunSerial
        {
            get => false;
        }

        public bool Enabled { get; set; }
        /// <summary>
        /// The three bytes can be edited as hex; Run writes whatever is stored here and does not
        /// call Validate itself.
        /// </summary>
        [Configurable("Status Register 1 (Bit: 7-0)", ConfigurationAccess.ReadWrite, "See Notes for more info... ", ConfigurationPresentation.Hex)]
        public Byte StatusReg1 { get; set; }

        [Configurable("Status Register 2 (Bit: 15-8)", ConfigurationAccess.ReadWrite, "See Notes for more info... ", ConfigurationPresentation.Hex)]
        public Byte StatusReg2 { get; set; }

        [Configurable("Status Register 3 (Bit: 23-16)", ConfigurationAccess.ReadWrite, "See Notes for more info... ", ConfigurationPresentation.Hex)]
        public Byte StatusReg3 { get; set; }

        /// <summary>
        /// One byte per register giving the bits that must be 1.
        /// </summary>
        private Byte[] _setBits { get; set; }

        /// <summary>
        /// Initializes a new instance of the AlgoXm25StatusRegister3Bytes class.
        /// </summary>
        /// <param name="apiV04">Reference to Fpga V04 API</param>
        /// <param name="parameter">Reference algorithm settings structure</param>
        /// <param name="setBits">Bits that must stay '1' in each status register</param>
        public AlgoXm25StatusRegister3Bytes(IAlgoFpgaV04 apiV04, AlgoXm25AlgorithmSettings parameter, Byte[] setBits = null)
        {
            _apiV04 = apiV04;
            _parms = parameter;
            Enabled = true;
            // Initial register values come from the settings; an array with fewer than three
            // entries throws IndexOutOfRangeException here.
            StatusReg1 = _parms.StatusRegisterDefaultValue[0];
            StatusReg2 = _parms.StatusRegisterDefaultValue[1];
            StatusReg3 = _parms.StatusRegisterDefaultValue[2];

            // A null argument becomes three zero bytes, so (value & 0) == 0 passes every set-bit
            // check in Validate.
            _setBits = setBits == null ? new Byte[3] : setBits;
        }

        /// <summary>
        /// Program, verify or read the device status registers.
        /// </summary>
        public void Run()
        {
            // Any JobOperation value other than these three matches no case, so Run does nothing.
            switch (_parms.JobOperation)
            {
                case JobOperation.ProgramVerify:
                    Logger.Info($@"DUT{_parms.DutId} - Program and Verify - Device Status Registers");

                    // The opcodes line up with the data by index: register i+1 is written with
                    // opCodes[i] and data[i].
                    Byte[] opCodes = { 0x01, 0x31, 0x11 };
                    Byte[] data = { StatusReg1, StatusReg2, StatusReg3 };

                    // Registers are written one at a time in the order 1, 2, 3, each with its own
                    // one-byte command.
                    for(int i = 0; i < 3; ++i)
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

                    // The read-back runs only after all three writes, so a write the device did
                    // not keep shows up here as DataVerifyFailed.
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

        /// <summary>
        /// Reads the registers with 0x05, 0x35 and 0x15, matching write opcodes 0x01, 0x31 and 0x11
        /// by index, and stops at the first register that differs.
        /// </summary>
        private void VerifyStatusRegisters()
        {
            Byte[] opCodes = { 0x05, 0x35, 0x15 };
            Byte[] data = { StatusReg1, StatusReg2, StatusReg3 };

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

                // The comparison uses the whole byte and no mask: for example, configured 0x02 and
                // read 0x42 fails even if StatusRegisterMask[i] leaves out bit 6.
                if (rData[0] != data[i])
                {
                    throw new ViperException(ErrorCodes.DataVerifyFailed, $@"Verify Status Register {i + 1} Error - Values do not match - Expected: 0x{ data[i]:X2}, Actual: 0x{ rData[0]:X2}");
                }
            }
        }

        /// <summary>
        /// Collect-info path: reads all three registers and overwrites StatusReg1 to StatusReg3, so
        /// the device values replace the configured ones; nothing is compared and nothing throws
        /// for a mismatch.
        /// </summary>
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
            // The properties change only after all three reads finish, so a read that throws
            // leaves all three unchanged.
            StatusReg1 = data[0];
            StatusReg2 = data[1];
            StatusReg3 = data[2];
        }

        /// <summary>
        /// Validate Status Register settings
        /// </summary>
        /// <param name="errors">List of validation errors.</param>
        /// <returns>True if any validation error was found</returns>
        public bool Validate(Collection<DriverValidationError> errors)
        {
            // r is set when an error is found, so true means invalid, not valid.
            bool r = false;

            // Set-bit check: every bit of setBits[0] must also be 1 in the value; for example,
            // setBits 0x02 and StatusReg1 0x01 gives 0x00, which differs from 0x02, so an error is
            // added.
            if ((StatusReg1 & _setBits[0]) != _setBits[0])
            {
                errors.Add(new DriverValidationError(200, $@"Invalid value in Status Register 1 - Bit cannot be changed from 1 - Given: 0x{StatusReg1:X2}, Bits that must be '1': 0x{_setBits[0]:X2}"));
                r = true;
            }
            // Mask check: no bit may be set outside the usable mask; for example, mask 0x7C and
            // value 0x80 gives 0xFC, which differs from 0x7C. The two checks run independently, so
            // one register can add two errors.
            if ((StatusReg1 | _parms.StatusRegisterMask[0]) != _parms.StatusRegisterMask[0])
            {
                errors.Add(new DriverValidationError(200, $@"Invalid value in Status Register 1 - Value:0x{StatusReg1:X2} - Usable bit Mask:0x{_parms.StatusRegisterMask[0]:X2} "));
                r = true;
            }
            // Register 2 gets the same two checks, using index 1 of setBits and the mask.
            if ((StatusReg2 & _setBits[1]) != _setBits[1])
            {
                errors.Add(new DriverValidationError(200, $@"Invalid value in Status Register 2 - Bit cannot be changed from 1 - Given: 0x{StatusReg2:X2}, Bits that must be '1': 0x{_setBits[1]:X2}"));
                r = true;
            }
            if ((StatusReg2 | _parms.StatusRegisterMask[1]) != _parms.StatusRegisterMask[1])
            {
                errors.Add(new DriverValidationError(200, $@"Invalid value in Status Register 2 - Value:0x{StatusReg2:X2} - Usable bit Mask:0x{_parms.StatusRegisterMask[1]:X2} "));
                r = true;
            }
            // Register 3 gets the same two checks, using index 2.
            if ((StatusReg3 & _setBits[2]) != _setBits[2])
            {
                errors.Add(new DriverValidationError(200, $@"Invalid value in Status Register 3 - Bit cannot be changed from 1 - Given: 0x{StatusReg3:X2}, Bits that must be '1': 0x{_setBits[2]:X2}"));
                r = true;
            }
            if ((StatusReg3 | _parms.StatusRegisterMask[2]) != _parms.StatusRegisterMask[2])
            {
                errors.Add(new DriverValidationError(200, $@"Invalid value in Status Register 3 - Value:0x{StatusReg3:X2} - Usable bit Mask:0x{_parms.StatusRegisterMask[2]:X2} "));
                r = true;
            }


            // Errors are appended to the caller's collection, which is not cleared here.
            return r;
        }

        /// <summary>
        /// Test if the operation can be performed.
        /// </summary>
        /// <param name="errors">List of validation errors and warnings</param>
        /// <returns>True if the operation can be performed</returns>
        public virtual bool Test(Collection<DriverValidationError> errors)
        {
            // Always reports that the operation cannot be performed and adds no errors.
            return false;
        }
        /// <summary>
        /// GetData, PutData, Get and Put return null whatever input they get.
        /// </summary>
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
