/*
 * Describes a 16 Mbit SPI NOR serial flash part to the driver framework and builds the operations
 * that program it. The constructor sets the device constants and builds footnote text from them.
 * Init turns those constants into command descriptors, one shared settings object, a flash region
 * with three security register regions, and indexed pre-region and post-region operation lists.
 * Validate records the selected regions in OtpDataFlags and FlashSubRangeIndices, which the
 * operations read back through the settings object's back-reference. ConstructOperationQueue picks
 * operations from those lists by position, so Init must run before it and the order of the lists
 * is part of its contract.
 */
namespace AlgoXmpXm25
{
    using System.Collections.Generic;
    using AlgoApi;
    using AlgoDioBase;
    using AlgoDioBase.StdOperations;
    using AlgoFoundation;
    using DataIO.Logger;
    using DataIO.Viper.DriverInterface.Driver;
    using Newtonsoft.Json;

    /// <summary>
    /// Technology     : NOR
    /// Interface      : SPI
    /// Part#(s)       : XM25QH16CHIG / XM25QH16CHPG
    /// Density        : 16Mbit
    /// Page size      : 256
    /// </summary>
    public class AlgoXm25 : BaseAlgo, IDriverOperationQueue
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AlgoXm25()
        {
            Name = "XMC XM25xxx support";
            DriverFeature = "Standard Support";
            Keywords = "Serial Flash Memory";
            Manufacturer = ManufacturerList.XMC;
            AlgoTypeVersion = 0x01;         // Algorithm Type Version should be v0.1 (v0x0001) per AAB5 spec
            Version = 0x0000;               // Algorithm Version should be v0.0 (v0x0000) per AAB5 spec
            AlgoFlavor = 0x00;              // Algorithm Flavor should be v0.0 (v0x00) per AAB5 spec
            // These flags must be set before the footnote text below is built, because its
            // branches read them; assigning them later would leave FootNotes unchanged.
            HasDummySetting = false;
            PermanentQuad = false;

            // Setup the given parameters
            DeviceId = 0x9867;
            MemorySize = "16Mbit";
            DeviceMenuName = "XM25QH16CHIG";
            PartNamesString = "XM25QH16CHIG,XM25QH16CHPG";
            DevicePackage = "SO8";
            AdapterListString = "130104";
            ChipId = new byte[] { 0x20, 0x40, 0x15 };
            // With PageSize 0x100, 0x2000 pages give 8192 × 256 = 2,097,152 bytes, which is the 16
            // Mbit in MemorySize; AlgoXm25CheckFlashProtection also derives its flash size as
            // NumUserPages times 256.
            NumUserPages = 0x2000;
            IoVoltage = VoltageLevel.Value3_3V;
            Has4ByteAddressing = false;
            // Holds one byte per status register; the third byte drives the driver-strength
            // footnote below, and Init passes all three arrays to the settings object as they are.
            StatusRegisterDefaultValue = new byte[] { 0x00, 0x00, 0x60 };
            StatusRegisterMask = new byte[] { 0xFC, 0x7B, 0xE0 };
            StatusRegisterOtpBits = new byte[] { 0x00, 0x38, 0x00 };
            PageSize = 0x100;
            NumberOfPagesPerSecurityRegister = 1;

            // Calculate the unique DriverId
            DriverId = CalculateDriverId(DeviceId, Version, AlgoTypeVersion, AlgoFlavor);
            ClockSpeed = ClockFrequency.Value25MHz;
            InitTimeoutMs = 3000;
            BusyTimeoutMs = 500;

            // Foot Notes Setup
            FootNotes = "Register definition:" +
                        "\r\n" +
                        "Status Register 1: S7-S0\r\n" +
                        "Bit\t\t\tName\t\t\t\t\tSettings\r\n" +
                        "7\t\t\tStatus Register Protect 0\t\t\t0: Disabled (Default), 1: Enabled\r\n" +
                        "6\t\t\tSector Protect Bit\t\t\t\t0: 64KB Blocks (Default), 1: 4KB Blocks\r\n" +
                        "5\t\t\tTop/Bottom Block Protect\t\t\t0: Top (Default), 1: Bottom\r\n" +
                        "4-2\t\t\tBlock Protect Bits\t\t\t\tDefault: 000b, See Protected Area Table\r\n" +
                        "\r\n" +
                        "Status Register 2: S15-S8\r\n" +
                        "Bit\t\t\tName\t\t\t\t\tSettings\r\n" +
                        "14\t\t\tComplement Protect\t\t\t0: Normal Protection (Default), 1: Reversed\r\n" +
                        "13-11\t\t\tSecurity Register Lock Bits\t\t\t0: Unprotected (Default), 1: Protected (OTP)";

            // With PermanentQuad false, the else branch adds the line that describes Quad Enable
            // as bit 9 with a default of 0.
            if (PermanentQuad)
            {
                FootNotes += "\r\n" +
                             "9\t\t\tQuad Enable\t\t\t\t1: Enabled (Default, cannot be changed)";
            }
            else
            {
                FootNotes += "\r\n" +
                             "9\t\t\tQuad Enable\t\t\t\t0: Disabled (Default), 1: Enabled";
            }

            FootNotes += "\r\n" +
                         "\r\n" +
                         "Status Register 3: S23-S16\r\n" +
                         "Bit\t\t\tName\t\t\t\t\tSettings\r\n" +
                         "23\t\t\t/HOLD or /RESET Function\t\t\t0: /HOLD (Default), 1: /RESET\r\n" +
                         "22-21\t\t\tOutput Driver Strength\t\t\t";
            // Only bits 0x60 of the third default byte choose the text: here 0x60 & 0x60 = 0x60,
            // so "Default: 11b" is appended.
            switch (StatusRegisterDefaultValue[2] & 0x60)
            {
                case 0x00:
                    FootNotes += "Default: 00b, See Output Driver Strength Table";
                    break;
                case 0x20:
                    FootNotes += "Default: 01b, See Output Driver Strength Table";
                    break;
                case 0x40:
                    FootNotes += "Default: 10b, See Output Driver Strength Table";
                    break;
                case 0x60:
                    FootNotes += "Default: 11b, See Output Driver Strength Table";
                    break;
                default:
                    System.Console.WriteLine("Invalid default Driver Strength Setting");
                    break;
            }

            // HasDummySetting is false for this part, so no dummy-cycle line is added.
            if (HasDummySetting)
            {
                FootNotes += "\r\n" +
                             "17-16\t\t\tDummy Cycle\t\t\t\tDefault: 00b, See Dummy Cycle Table";
            }

            // With 4-byte addressing the whole text is rebuilt rather than appended to, which
            // discards everything composed above in favour of the layout with four block protect
            // bits and the dummy-cycle and address-mode lines; the constructor sets
            // Has4ByteAddressing false, so this branch is skipped.
            if (Has4ByteAddressing)
            {
                FootNotes = "Register definition:\r\n" +
                            "Status Register 1: S7-S0\r\n" +
                            "Bit\t\t\tName\t\t\t\t\tSettings\r\n" +
                            "7\t\t\tStatus Register Protect 0\t\t\t0: Disabled (Default), 1: Enabled\r\n" +
                            "6\t\t\tTop/Bottom Block Protect\t\t\t0: Top (Default), 1: Bottom\r\n" +
                            "5-2\t\t\tBlock Protect Bits\t\t\t\tDefault: 0000b, See Protected Area Table\r\n" +
                            "\r\n" +
                            "Status Register 2: S15-S8\r\n" +
                            "Bit\t\t\tName\t\t\t\t\tSettings\r\n" +
                            "14\t\t\tComplement Protect\t\t\t0: Normal Protection (Default), 1: Reversed\r\n" +
                            "13-11\t\t\tSecurity Register Lock Bits\t\t\t0: Unprotected (Default), 1: Protected (OTP)";

                if (PermanentQuad)
                {
                    FootNotes += "\r\n" +
                                 "9\t\t\tQuad Enable\t\t\t\t1: Enabled (Default, cannot be changed)";
                }
                else
                {
                    FootNotes += "\r\n" +
                                 "9\t\t\tQuad Enable\t\t\t\t0: Disabled (Default), 1: Enabled";
                }

                FootNotes += ";\r\n" +
                             "\r\n" +
                             "Status Register 3: S23-S16\r\n" +
                             "Bit\t\t\tName\t\t\t\t\tSettings\r\n" +
                             "23\t\t\t/HOLD or /RESET Function\t\t\t0: /HOLD (Default), 1: /RESET\r\n" +
                             "22-21\t\t\tOutput Driver Strength\t\t\t";
                switch (StatusRegisterDefaultValue[2] & 0x60)
                {
                    case 0x00:
                        FootNotes += "Default: 00b, See Output Driver Strength Table";
                        break;
                    case 0x20:
                        FootNotes += "Default: 01b, See Output Driver Strength Table";
                        break;
                    case 0x40:
                        FootNotes += "Default: 10b, See Output Driver Strength Table";
                        break;
                    case 0x60:
                        FootNotes += "Default: 11b, See Output Driver Strength Table";
                        break;
                    default:
                        System.Console.WriteLine("Invalid default Driver Strength Setting");
                        break;
                }

                FootNotes += "\r\n" +
                "20-19\t\t\tDummy Cycle\t\t\t\tDefault: 00b, See Dummy Cycle Table\r\n" +
                "17\t\t\tPower Up Address Mode\t\t\t0: 3-Byte Address Mode (Default), 1: 4-Byte Address Mode\r\n" +
                "\r\n" +
                "The Status Register can be permanently locked using the 'Permanently Lock Status Register' setting. After \r\n" +
                "this is done the Status Register will no longer be able to be written to, and Flash and Security Registers \r\n" +
                "will remain in the protection state that was defined when the Status Register was locked. \r\n" +
                "\r\n" +
                "If portions of the Flash region are protected when the Status Register is locked, the portions that are not\r\n" +
                "protected can still be written to and erased. \r\n";
            }

            PinResourceFilter = new[] { "EX1&SKIP", "EX9", "EX10", "EX11", "EX12", "EX18" };
            AlgoVersioning = new AlgoVersioning("1.8.9.17", "spi_V04");
        }

        /// <summary>
        /// Null until Init runs; ConstructOperationQueue and CollectDeviceInfo dereference it, so
        /// Init must come first.
        /// </summary>
        public AlgoXm25AlgorithmSettings Parameters { get; set; }

        /// <summary>
        /// Decides whether Init builds its commands with 3-byte or 4-byte addresses, which footnote
        /// layout is used, which status register post-region operation is added, and whether
        /// PreRegionOperations[2] and [3] are queued.
        /// </summary>
        public bool Has4ByteAddressing { get; set; }

        /// <summary>
        /// The Number of pages per security register programming operation.
        /// Should always be 1 with this algo.
        /// </summary>
        public uint NumberOfPagesPerSecurityRegister { get; set; }

        /// <summary>
        /// The default (3 or 4) byte value of the status register.
        /// </summary>
        public byte[] StatusRegisterDefaultValue { get; set; }

        /// <summary>
        /// The bit mask used to set the status register to the correct value.
        /// </summary>
        public byte[] StatusRegisterMask { get; set; }

        /// <summary>
        /// Value that sets the default values for all OTP bits in Status Register 2.
        /// All values not set here must be 0.
        /// </summary>
        public byte[] StatusRegisterOtpBits { get; set; }

        /// <summary>
        /// Determines if the Quad Enable bit is a Non-Volatile Read-Only 1 or a volatile
        /// bit that can be reset through the other SPI commands.
        /// This setting just indicates that information in the Footnote portion of the json.
        /// </summary>
        public bool PermanentQuad { get; set; }

        /// <summary>
        /// Filled by Validate with comma-separated pairs of inclusive start and end byte offsets
        /// for the flash region; AlgoXm25CheckFlashProtection returns early when the string is
        /// empty and otherwise splits it and parses the pairs.
        /// </summary>
        [Configurable("Flash SubRangeIndices", ConfigurationAccess.Default)]
        public string FlashSubRangeIndices { get; set; }

        /// <summary>
        /// Each security register is a separate memory region created in Init; the three differ
        /// only in name and in the last constructor argument, 0x1000, 0x2000 or 0x3000.
        /// </summary>
        public AlgoXm25SecurityRegister securityRegister1 { get; set; }

        public AlgoXm25SecurityRegister securityRegister2 { get; set; }

        public AlgoXm25SecurityRegister securityRegister3 { get; set; }

        public bool HasDummySetting { get; set; }

        /// <summary>
        /// Set by Validate: bits 0x08, 0x10 and 0x20 mark Security Registers 1 to 3 as selected.
        /// </summary>
        public byte OtpDataFlags { get; set; }

        /// <summary>
        /// Initialize the algorithm settings
        /// </summary>
        public override void Init()
        {
            AdapterIds = CreateAdapterListFromAdapterString(AdapterListString);
            PartNames = CreatePartNamesListFromPartNamesString(PartNamesString);

            // A single address size feeds all five command descriptors below, so changing
            // Has4ByteAddressing changes every read and program command together.
            var addressSize = (uint)(Has4ByteAddressing ? 4 : 3);
            // The as-cast yields null if FpgaApi is not an AlgoFpgaApiv04, and this FpgaApiV04
            // value is what every region and operation below receives.
            FpgaApiV04 = FpgaApi as AlgoFpgaApiv04;
            var fastReadDualOutput = new SQspiCommandParameters("Fast Read Dual Output", 0x3B, 1, 1, 2, addressSize, 0, 0x08);
            var fastReadQuadOutput = new SQspiCommandParameters("Fast Read Quad Output", 0x6B, 1, 1, 4, addressSize, 0, 0x08);
            var quadInputPageProgram = new SQspiCommandParameters("Quad Input Page Program", 0x32, 1, 1, 4, addressSize, 0, 0x00, 5, 6, 0xFC, 0x00, 0xFF);
            var readSecurityRegister = new SQspiCommandParameters("Read Security Register", 0x48, 1, 1, 1, addressSize, 0, 0x08);
            var programSecurityRegister = new SQspiCommandParameters("Program Security Register", 0x42, 1, 1, 1, addressSize, 0, 0x00, 5, 6, 0xFC, 0x00, 0xFF);

            // Passing this gives the operations a back-reference, Ref, through which they read
            // FlashSubRangeIndices and OtpDataFlags at run time; one settings instance is shared
            // by every region and operation, so JobOperation set later in ConstructOperationQueue
            // is seen by all of them.
            Parameters = new AlgoXm25AlgorithmSettings(this)
            {
                DutId = DutId,
                PageSize = PageSize,
                OtpPageSize = PageSize,
                NumUserPages = NumUserPages,
                ClockSpeed = ClockSpeed,
                DataWidth = DataWidth,
                DataMode = DataMode,
                IoVoltage = IoVoltage,
                InitTimeoutMs = InitTimeoutMs,
                BusyTimeoutMs = BusyTimeoutMs,
                EraseTimeoutMs = EraseTimeoutMs,
                ChipId = ChipId,
                // ------------- End common code -------------
                BlankState = BlankState,

                Support4ByteAddressing = Has4ByteAddressing,

                StatusRegisterDefaultValue = StatusRegisterDefaultValue,
                StatusRegisterMask = StatusRegisterMask,
                Xm25StatusRegisterOtpBits = StatusRegisterOtpBits
            };

            IDictionary<string, string> userDefinableAttributes = new Dictionary<string, string>();
            // The flash region gets the dual and quad read commands and the quad page program;
            // CheckForSecurityRegisterData and SerializeMemoryRange treat region index 0 as flash
            // and indices 1 to 3 as Security Registers 1 to 3, the order in which the regions are
            // added here.
            FlashCrc32 = new FlashOperationCrc32("Flash", NumUserPages, userDefinableAttributes, FpgaApiV04, Parameters,
                                                 fastReadDualOutput, fastReadQuadOutput, quadInputPageProgram);
            MemoryRegions.Add(FlashCrc32);

            IDictionary<string, string> operationAttributes = new Dictionary<string, string>();
            // The same operationAttributes dictionary instance goes to all three security
            // registers, which also share the read and program security register commands.
            securityRegister1 = new AlgoXm25SecurityRegister("Security Register 1", NumberOfPagesPerSecurityRegister, operationAttributes,
                                                             FpgaApiV04, Parameters, readSecurityRegister, programSecurityRegister,
                                                             0x1000);
            MemoryRegions.Add(securityRegister1);

            securityRegister2 = new AlgoXm25SecurityRegister("Security Register 2", NumberOfPagesPerSecurityRegister, operationAttributes,
                                                             FpgaApiV04, Parameters, readSecurityRegister, programSecurityRegister,
                                                             0x2000);
            MemoryRegions.Add(securityRegister2);

            securityRegister3 = new AlgoXm25SecurityRegister("Security Register 3", NumberOfPagesPerSecurityRegister, operationAttributes,
                                                             FpgaApiV04, Parameters, readSecurityRegister, programSecurityRegister,
                                                             0x3000);
            MemoryRegions.Add(securityRegister3);

            PowerUp = new PowerUpOperation(FpgaApiV04, Parameters);
            PowerDown = new PowerDownOperation(FpgaApiV04, Parameters);
            // The erase operation also receives the pages-per-security-register count, which is 1
            // here.
            EraseOperation = new AlgoXm25EraseWithSecurityRegisters(FpgaApiV04, Parameters, NumberOfPagesPerSecurityRegister);

            // Quad Enable is bit 9 in the footnotes, which is 0x02 in the second byte, so this
            // array sets that bit only when PermanentQuad is true; the same array goes to the
            // clear operation and to whichever status register post-region operation is chosen.
            var permQuadClear = PermanentQuad ? new byte[] { 0x00, 0x02, 0x00 } : new byte[3];

            // ConstructOperationQueue selects these by position, from [0], the ID check, to [5],
            // the security register protection check, so inserting or reordering entries changes
            // which operation each flow runs.
            PreRegionOperations.Add(new IdCheckOperation(FpgaApiV04, Parameters));
            PreRegionOperations.Add(new AlgoXm25ReadUId(FpgaApiV04, Parameters));
            PreRegionOperations.Add(new AlgoXm25Enable4ByteAddressing(FpgaApiV04, Parameters));
            PreRegionOperations.Add(new AlgoXm25CheckFlashProtection(FpgaApiV04, Parameters));
            PreRegionOperations.Add(new AlgoXm25ClearStatusRegister3Bytes(FpgaApiV04, Parameters, permQuadClear));
            PreRegionOperations.Add(new AlgoXm25CheckSecurityRegisterProtection(FpgaApiV04, Parameters));

            // Only one status register post-region operation is added; every flow appends all
            // post-region operations at the end of its queue.
            if (Has4ByteAddressing)
            {
                PostRegionOperations.Add(new AlgoXm25StatusRegister3ByteWithLock(FpgaApiV04, Parameters, permQuadClear));
            }
            else
            {
                PostRegionOperations.Add(new AlgoXm25StatusRegister3Bytes(FpgaApiV04, Parameters, permQuadClear));
            }
        }

        /// <summary>
        /// Read Device Info
        /// </summary>
        /// <returns></returns>
        public override string CollectDeviceInfo()
        {
            // Parameters.UniqueId is formatted into a string, and Otp is an empty object, so the
            // JSON has the shape {Version:1, UniqueId:{Uid:...}, Otp:{}}.
            var deviceUid = new { Uid = FpgaApiV04.CreateStringFromBuffer("", Parameters.UniqueId) };
            var deviceOtp = new { };
            return JsonConvert.SerializeObject(new { Version = 1, UniqueId = deviceUid, Otp = deviceOtp });
        }

        /// <summary>
        /// Returns a ConstructOperationQueue to be executed by DriverWrapper.
        /// </summary>
        /// <returns></returns>
        public virtual Queue<DriverOperation> ConstructOperationQueue(ExecutionFlowType type, int[] enabledRegions)
        {
            var operations = new Queue<DriverOperation>();
            // JobProcessEnum is compared as an integer: 0 sets JobOperation to Read and later
            // queues PrimaryRead then Read; 1 sets CheckBlank and queues only Read; any other
            // value sets CheckBlank and queues no read operation.
            int JobOperationEnum = System.Convert.ToInt32(JobProcessEnum);

            if (type == ExecutionFlowType.Initialization)
            {
                Parameters.JobOperation = JobOperationEnum == 0 ? JobOperation.Read : JobOperation.CheckBlank;

                // The initialization flow always queues the ID check and the unique ID read first.
                operations.Enqueue(
                    new DriverOperation(DriverOperationType.PreRegion, PreRegionOperations [0]));
                operations.Enqueue(
                    new DriverOperation(DriverOperationType.PreRegion, PreRegionOperations [1]));
                // With 3-byte addressing, which the constructor sets, neither the 4-byte enable
                // ([2]) nor the flash protection check ([3]) is queued.
                if (Has4ByteAddressing)
                {
                    operations.Enqueue(
                        new DriverOperation(DriverOperationType.PreRegion, PreRegionOperations[2]));

                    operations.Enqueue(
                        new DriverOperation(DriverOperationType.PreRegion, PreRegionOperations[3]));
                }
                // Clearing the status registers and checking security register protection happen
                // only for the Read job, JobProcessEnum 0.
                if (Parameters.JobOperation == JobOperation.Read)
                {
                    operations.Enqueue(
                        new DriverOperation(DriverOperationType.PreRegion, PreRegionOperations[4]));
                    operations.Enqueue(
                        new DriverOperation(DriverOperationType.PreRegion, PreRegionOperations[5]));
                }

                // The JobBce cases work out as follows: Bce queues Bce, Erase and PowerDown;
                // ObcErase queues Erase and PowerDown; Erase queues Erase only; ObcOnly queues
                // PowerDown only; any other value queues none of these.
                int JobBceEnum = System.Convert.ToInt32(JobBceProcessEnum);
                if (JobBceEnum == (int)JobBce.Bce)
                {
                    operations.Enqueue(
                        new DriverOperation(DriverOperationType.Bce, null, enabledRegions));
                }

                if (JobBceEnum == (int)JobBce.Bce
                    || JobBceEnum == (int)JobBce.ObcErase
                    || JobBceEnum == (int)JobBce.Erase)
                {
                    operations.Enqueue(
                        new DriverOperation(DriverOperationType.Erase, EraseOperation));
                }

                if (JobBceEnum == (int)JobBce.Bce
                    || JobBceEnum == (int)JobBce.ObcErase
                    || JobBceEnum == (int)JobBce.ObcOnly)
                {
                    operations.Enqueue(new DriverOperation(DriverOperationType.PowerDown, null, enabledRegions));
                }

                // A null or empty enabledRegions skips the read steps here without error, while
                // the write-only flow throws in the same case.
                if (enabledRegions != null && enabledRegions.Length > 0)
                {
                    switch (JobOperationEnum)
                    {
                        case 0:
                            operations.Enqueue(
                                new DriverOperation(DriverOperationType.PrimaryRead, null, enabledRegions));
                            operations.Enqueue(
                                new DriverOperation(DriverOperationType.Read, null, enabledRegions));
                            break;

                        case 1:
                            operations.Enqueue(
                                new DriverOperation(DriverOperationType.Read, null, enabledRegions));
                            break;

                        default:
                            break;
                    }
                }
            }
            else if (type == ExecutionFlowType.WriteOnlyDriver)
            {
                // In the write-only flow the only pre-region step is the 4-byte enable, and it is
                // queued only when 4-byte addressing is on.
                if (Has4ByteAddressing)
                {
                    operations.Enqueue(
                        new DriverOperation(DriverOperationType.PreRegion, PreRegionOperations[2]));
                }

                Parameters.JobOperation = JobOperation.WriteOnly;

                // The exception is thrown after any 4-byte enable has been enqueued, so that
                // partial queue is never returned.
                if (enabledRegions != null && enabledRegions.Length > 0)
                {
                    operations.Enqueue(
                        new DriverOperation(DriverOperationType.EraseCheck, null, enabledRegions));
                }
                else
                {
                    throw new ViperExceptions.ViperException(ErrorCodes.ProtocolError,
                                          "ConstructOperationQueue has been called without a region enabled.");
                }
            }

            // Post-region operations are appended for every flow type, so a type other than the
            // two handled above yields a queue holding only these; each one is wrapped with the
            // PreRegion operation type.
            foreach (var operation in PostRegionOperations)
            {
                operations.Enqueue(new DriverOperation(DriverOperationType.PreRegion, operation));
            }

            return operations;
        }

        /// <summary>
        /// Validate the algo settings. throw exception if validation error.
        /// </summary>
        public override bool Validate(ref System.Collections.ObjectModel.Collection<DriverValidationError> errors)
        {
            // Both calls store values that the operations later read through Parameters.Ref:
            // OtpDataFlags for the security register protection check and FlashSubRangeIndices for
            // the flash protection check.
            CheckForSecurityRegisterData(MemoryRanges);
            FlashSubRangeIndices = SerializeMemoryRange(MemoryRanges);
            return ValidateOperations(ref errors, PreRegionOperations, PreRegionOperationsSet2, PostRegionOperations, PostRegionOperationsSet2);
        }

        /// <summary>
        /// Determines which of the three programmable Security Registers are in use, as this
        /// will adjust the behavior of certain operations, like Protection checks.
        /// </summary>
        /// <param name="currentRange"></param>
        public void CheckForSecurityRegisterData(IList<MemoryRange> currentRange)
        {
            // Cleared on each call so a region deselected since an earlier Validate leaves no flag
            // behind; ranges in regions 1 and 3 give 0x08 | 0x20 = 0x28, and a region listed twice
            // sets its bit only once.
            OtpDataFlags = 0;
            foreach (var j in currentRange)
            {
                // These masks match the loop in AlgoXm25CheckSecurityRegisterProtection, which
                // starts at 0x08 and shifts left to test the same bits of Status Register 2 for
                // registers 1 to 3.
                if (j.MemoryRegionIndex == 1)
                {
                    OtpDataFlags |= 0x08;
                }
                if (j.MemoryRegionIndex == 2)
                {
                    OtpDataFlags |= 0x10;
                }
                if (j.MemoryRegionIndex == 3)
                {
                    OtpDataFlags |= 0x20;
                }
            }

            // The flags are logged as two hex digits, for example 0x28.
            Logger.Info(string.Format("Info Row Flag = 0x{0:X2}", OtpDataFlags));
        }

        /// <summary>
        /// Serializes the memory ranges into the V04 needed string format
        /// </summary>
        /// <param name="currentRange"></param>
        public string SerializeMemoryRange(IList<MemoryRange> currentRange)
        {
            // Each flash subrange adds its first and last byte offsets, both inclusive: a subrange
            // at offset 256 with length 512 adds "256,767,", and a second one at 4096 with length
            // 256 makes "256,767,4096,4351," before trimming. Ranges of other regions add nothing.
            string subRangeIndices = "";
            foreach (var i in MemoryRanges)
            {
                if (i.MemoryRegionIndex == 0)
                {
                    foreach (var k in i.SubRangeIndexes)
                    {
                        subRangeIndices += k.FullStartByteOffset.ToString() + ",";
                        subRangeIndices += (k.FullStartByteOffset + k.ByteLength - 1).ToString() + ",";
                    }
                }
            }

            // TrimEnd drops the trailing comma; with no flash subranges the string stays empty,
            // which AlgoXm25CheckFlashProtection treats as nothing to check.
            if (subRangeIndices != "")
                subRangeIndices = subRangeIndices.TrimEnd(new[] { ',' });

            return subRangeIndices;
        }
        
    }
}
