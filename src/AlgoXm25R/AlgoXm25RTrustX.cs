using AlgoXmpXm25;
using AlgoApi;
using AlgoDioBase;
using AlgoDioBase.StdOperations;
using AlgoFoundation;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using Newtonsoft.Json;
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using static AlgoFoundation.ErrorCodes;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;

namespace AlgoXmpXm25.AlgoXm25R
{
    /// <summary>
    /// Test driver for secure programming with counter support; its only queued steps are the
    /// post-region operations.
    /// </summary>
    [Serializable]
    public class AlgoXm25RTrustX : AlgoXm25, IDriverOperationQueue, IDriverUseCaseDefinitions
    {
        [XmlIgnore]
        public Dictionary<string, IMechanism> TrustxMechanisms;

        [XmlIgnore]
        public Dictionary<string, List<IObjectAttribute>> TrustxAttributes;

        /// <summary>
        /// True for both secure job variants of either process enum, compared as integers because
        /// JobProcessEnum is a plain Enum.
        /// </summary>
        public virtual bool IsSecurityProgrammingEnabled()
        {
            int job = Convert.ToInt32(JobProcessEnum);
            if (job == (int)JobProgVerifyProcessXm25.SecureProgramVerify ||
                job == (int)JobProgVerifyProcessXm25.SecureProgramVerifySerial ||
                job == (int)JobProgVerifyProcessXm25RTrustX.SecureProgramVerify ||
                job == (int)JobProgVerifyProcessXm25RTrustX.SecureProgramVerifySerial)
            {
                return true;
            }
            return false;
        }

        public AlgoXm25RTrustX()
        {
            // Metadata
            FamilyFlag = DriverFamilyFlag.SecureSpiNor;
            ReleaseStatus = DriverReleaseStatus.Beta;
            Name = "XMC XM25Rxxx Support";                 // Optional friendly name of the algorithm - displayed in SDR Operations panel - defaults to DeviceMenuName if not defined
            DriverFeature = "RPMC Support";             // Special notes about the algorithm e.g. FIB logger only
            Keywords = "Serial Flash Memory";       // Search keywords for the algorithm Json file
            Manufacturer = ManufacturerList.XMC;
            AlgoTypeVersion = 1;                   // Algorithm type version, must be major.minor formated where major must be 1 until type is deprecated (unsigned 32-bit integer)
            Version = 0;                    // Driver version (unsigned 32-bit integer) - 0 indicates pre-release / beta
            AlgoFlavor = 0;         // Driver flavor (unsigned 32-bit integer) - 0 indicates not specified
            DeviceId = 10000;
            // Device Specifications
            MemorySize = "256Mbit";                 // Top level menu name for the algo: Size + Voltage + Core (as applicable) + Brand i.e. 16Mb XT25F16B 3.3V
            DeviceMenuName = "TESTALGONOTFORDEVICE-FAMILYFLAG-SecureSpiNor";

            PartNamesString = "TESTALGONOTFORDEVICE";         // Comma delimited list of part names
            DevicePackage = "QFN8";                 // Package formats supported by all parts:  USON - LGA/LAG/LCC, SOIC - OSOP, DIP - PDIP
            AdapterListString = "120104";            // Comma delimited list of all adapter Ids used by all parts 120104,990102,990101 (NOTE: Comma delimited numbers!)
            ChipId = new byte[] { 0x00, 0x00, 0x00 };       // Chip / Manufacturer ID - Read (3 byte) Manufacturer ID and Memory Interface Type (byte 0) and Memory Density (byte 1)
            NumUserPages = 0;                     // Number of user pages, use 0 if not applicable
            IoVoltage = VoltageLevel.V18;           // Device Voltage
            CertificateSize = 0;
            PageSize = 256; // Spi Normal Pg Size 256
            // Depends on DeviceId, Version, AlgoTypeVersion and AlgoFlavor, so it must stay after
            // they are set.
            DriverId = CalculateDriverId(DeviceId, Version, AlgoTypeVersion, AlgoFlavor); // Driver ID, equal to XXXXYYZZ; where XXXX is the part number YY is the version and ZZ is the flavor

            ClockSpeed = ClockFrequency.Freq10Mhz;   // Maximum device frequency speed
            InitTimeoutMs = 3000;                   // operation timeout
            BusyTimeoutMs = 500;                   // operation timeout
            FootNotes = "Register Definition: Implement";
            PinResourceFilter = new string[] { "EX1&SKIP", "EX9", "EX10", "EX11", "EX12", "EX18"};
            AlgoVersioning = new AlgoVersioning("1.8.9.19", "spi_V04");
            AlgoPerformance = new AlgoPerformance();
            AlgoUseCaseMech = new AlgoUseCaseMechanisms();
            AlgoUseCaseAttr = new AlgoUseCaseTemplates();

            HsmCall = new AlgoHsmCall(this);

            // Execution flow type, each driver can only handle ONE job process, otherwise driver must fail in Test Method.
            JobProcessEnum = JobProgVerifyProcessXm25RTrustX.SecureProgramVerify;
        }

        public int CertificateSize { get; set; }
        [XmlIgnore]
        public AlgoUseCaseMechanisms AlgoUseCaseMech { get; set; }
        [XmlIgnore]
        public AlgoUseCaseTemplates AlgoUseCaseAttr { get; set; }

        /// <summary>
        /// Must run after construction or deserialization; mechanisms, templates and operations are
        /// built here, not in the constructor.
        /// </summary>
        public override void Init()

        {
            // Internal post instance construction and serialization initialization
            AdapterIds = CreateAdapterListFromAdapterString(AdapterListString);
            PartNames = CreatePartNamesListFromPartNamesString(PartNamesString);

            // Set Fpga API, Any driver utilizing the AlgoSpi foundation class requires SPI FPGA API Version 04
            FpgaApiV04 = FpgaApi as AlgoFpgaApiv04;

            // Parameter initialization per algo requirement
            Parameters = new AlgoXm25AlgorithmSettings(this)
            {
                DutId = DutId,               // 1,2,4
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
                BlankState = BlankState   // 255 - Erased, 0 - Programmed
            };

            PowerUp = new PowerUpOperation(FpgaApiV04, Parameters);
            PowerDown = new PowerDownOperation(FpgaApiV04, Parameters);

            // This counter operation is the only entry ConstructOperationQueue turns into work.
            PostRegionOperations.Add(new AlgoXm25RTrustXRpmc(FpgaApiV04, Parameters));

            Console.WriteLine("Got to TrustX Mechanisms and Attributes");
            Console.WriteLine("Got to TrustX Mechanisms and Attributes Dictionary definitions");

            // Lookups by key come from GetUseCaseMechanism, so the key strings must match what
            // callers ask for.
            TrustxMechanisms = new Dictionary<string, IMechanism>
            {
                {"CKM_AES_CBC_PAD" , AlgoUseCaseMech.GetMechanismObject(CKM.CKM_AES_CBC_PAD)}
            };

            TrustxAttributes = new Dictionary<string, List<IObjectAttribute>>
            { 
                //fill in templates with  attributes for the following standard 
                {"AES_KEY_TEMPLATE", AlgoUseCaseAttr.GetAesKeyAttributes(0)}, // decryption key
                {"AES_GENERATE_KEY_TEMPLATE", AlgoUseCaseAttr.GetAesKeyAttributes(16)} //encryption key
            };
        }

        public override string CollectDeviceInfo()
        {
            var parms = new { UniqueId = FpgaApiV04.CreateStringFromBuffer("", Parameters.UniqueId) };

            // An empty object still serializes as {}, so the U2fTotpKey field is always present in
            // the JSON.
            var u2fTotpKey = new { };

            var algoInfo = new
            {
                SchemaVersion = 1,
                AlgoXm25Info = parms,
                U2fTotpKey = u2fTotpKey
            };

            return JsonConvert.SerializeObject(algoInfo);
        }

        /// <summary>
        /// The type argument is ignored; every call builds a new queue of post-region set 1
        /// operations.
        /// </summary>
        public override Queue<DriverOperation> ConstructOperationQueue(ExecutionFlowType type, int[] enabledRegions)
        {
            Queue<DriverOperation> queue = new Queue<DriverOperation>();

            foreach (IRun op in PostRegionOperations)
            {
                queue.Enqueue(new DriverOperation(DriverOperationType.PostRegionSet1, op, enabledRegions));
            }

            return queue;
        }


        public override bool Validate(ref Collection<DriverValidationError> errors)
        {


            // The security register data check runs before the ranges are serialized, and the
            // serialized indices are stored before operations are validated.
            CheckForSecurityRegisterData(MemoryRanges);
            FlashSubRangeIndices = SerializeMemoryRange(MemoryRanges);

            return ValidateOperations(ref errors,
                                     PreRegionOperations,
                                     PreRegionOperationsSet2,
                                     PostRegionOperations,
                                     PostRegionOperationsSet2);
        }
        public object GetUseCaseMechanism(string key)
        {

            IMechanism mechanism;
            // A missing key returns null instead of throwing, and so does a lookup before Init
            // fills the dictionaries.
            if (!TrustxMechanisms.TryGetValue(key, out mechanism)) { return null; }
            return mechanism;

        }

        public object GetUseCaseObjectTemplate(string key)
        {
            List<IObjectAttribute> attributes;
            if (!TrustxAttributes.TryGetValue(key, out attributes)) { return null; }
            return attributes;
        }
    }
}
