// Stand-in for the host framework's driver base (AlgoDioBase): the base class a driver derives
// from, the SPI settings, the version and enum types and the use-case mechanisms and templates,
// which are built with the real Pkcs11Interop package.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AlgoApi;
using AlgoDioBase.StdOperations;
using DataIO.Logger;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface.Driver;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;

namespace AlgoDioBase
{
    public enum ManufacturerList
    {
        XMC
    }

    public enum VoltageLevel
    {
        Value3_3V,
        V18
    }

    public enum ClockFrequency
    {
        Value25MHz,
        Freq10Mhz
    }

    public enum DriverFamilyFlag
    {
        SecureSpiNor
    }

    public enum DriverReleaseStatus
    {
        Beta
    }

    /// <summary>
    /// The user's blank check and erase choice; 0 means neither.
    /// </summary>
    public enum JobBce
    {
        Bce = 1,
        ObcErase,
        Erase,
        ObcOnly
    }

    public class AlgoVersioning
    {
        public AlgoVersioning(string version, string apiVersion)
        {
        }
    }

    public class AlgoPerformance
    {
    }

    /// <summary>
    /// The settings the steps of an SPI driver share.
    /// </summary>
    public class StdSpiAlgorithmSettings
    {
        public int DutId;
        public uint PageSize;
        public uint OtpPageSize;
        public uint NumUserPages;
        public ClockFrequency ClockSpeed;
        public int DataWidth;
        public int DataMode;
        public VoltageLevel IoVoltage;
        public int InitTimeoutMs;
        public int BusyTimeoutMs;
        public int EraseTimeoutMs;
        public byte[] ChipId;
        public byte BlankState;
        public bool Support4ByteAddressing;
        public byte[] UniqueId;
        public JobOperation JobOperation;
    }

    /// <summary>
    /// Base of a driver: its identity, the device it is handed, the user's choices and its steps.
    /// </summary>
    public abstract class BaseAlgo
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        public string Name { get; set; }
        public string DriverFeature { get; set; }
        public string Keywords { get; set; }
        public ManufacturerList Manufacturer { get; set; }
        public uint AlgoTypeVersion { get; set; }
        public uint Version { get; set; }
        public uint AlgoFlavor { get; set; }
        public uint DeviceId { get; set; }
        public uint DriverId { get; set; }
        public string MemorySize { get; set; }
        public string DeviceMenuName { get; set; }
        public string PartNamesString { get; set; }
        public List<string> PartNames { get; set; }
        public string DevicePackage { get; set; }
        public string AdapterListString { get; set; }
        public List<int> AdapterIds { get; set; }
        public byte[] ChipId { get; set; }
        public uint NumUserPages { get; set; }
        public uint PageSize { get; set; }
        public VoltageLevel IoVoltage { get; set; }
        public ClockFrequency ClockSpeed { get; set; }
        public int InitTimeoutMs { get; set; }
        public int BusyTimeoutMs { get; set; }
        public int EraseTimeoutMs { get; set; }
        public int DutId { get; set; }
        public int DataWidth { get; set; }
        public int DataMode { get; set; }
        public byte BlankState { get; set; } = 0xFF;
        public string FootNotes { get; set; }
        public string[] PinResourceFilter { get; set; }
        public AlgoVersioning AlgoVersioning { get; set; }
        public AlgoPerformance AlgoPerformance { get; set; }
        public DriverFamilyFlag FamilyFlag { get; set; }
        public DriverReleaseStatus ReleaseStatus { get; set; }
        public AlgoHsmCall HsmCall { get; set; }

        /// <summary>
        /// The programmer's SPI interface the host hands in.
        /// </summary>
        public AlgoFpgaApi FpgaApi { get; set; }
        public AlgoFpgaApiv04 FpgaApiV04 { get; set; }

        /// <summary>
        /// The user's choices: the selected ranges, the job and the blank check or erase.
        /// </summary>
        public List<MemoryRange> MemoryRanges { get; set; } = new List<MemoryRange>();
        public Enum JobProcessEnum { get; set; }
        public Enum JobBceProcessEnum { get; set; }

        public List<MemoryRegionV4> MemoryRegions { get; } = new List<MemoryRegionV4>();
        public FlashOperationCrc32 FlashCrc32 { get; set; }
        public PowerUpOperation PowerUp { get; set; }
        public PowerDownOperation PowerDown { get; set; }
        public IRun EraseOperation { get; set; }
        public List<IRun> PreRegionOperations { get; } = new List<IRun>();
        public List<IRun> PreRegionOperationsSet2 { get; } = new List<IRun>();
        public List<IRun> PostRegionOperations { get; } = new List<IRun>();
        public List<IRun> PostRegionOperationsSet2 { get; } = new List<IRun>();

        public virtual void Init()
        {
        }

        public virtual string CollectDeviceInfo()
        {
            return "{}";
        }

        public virtual bool Validate(ref Collection<DriverValidationError> errors)
        {
            return ValidateOperations(ref errors, PreRegionOperations, PreRegionOperationsSet2, PostRegionOperations, PostRegionOperationsSet2);
        }

        /// <summary>
        /// XXXXYYZZ: the device id, the version and the flavor.
        /// </summary>
        public static uint CalculateDriverId(uint deviceId, uint version, uint algoTypeVersion, uint algoFlavor)
        {
            return (deviceId << 16) | ((version & 0xFF) << 8) | (algoFlavor & 0xFF);
        }

        public static List<int> CreateAdapterListFromAdapterString(string adapters)
        {
            return adapters.Split(',').Select(int.Parse).ToList();
        }

        public static List<string> CreatePartNamesListFromPartNamesString(string partNames)
        {
            return partNames.Split(',').ToList();
        }

        /// <summary>
        /// Validates every step of the lists; true when any step reported an error.
        /// </summary>
        public static bool ValidateOperations(ref Collection<DriverValidationError> errors, params List<IRun>[] operationLists)
        {
            bool failed = false;
            foreach (var operation in operationLists.SelectMany(list => list))
            {
                failed |= operation.Validate(errors);
            }
            return failed;
        }
    }

    /// <summary>
    /// Makes the PKCS#11 mechanisms a secure driver offers.
    /// </summary>
    public class AlgoUseCaseMechanisms
    {
        public IMechanism GetMechanismObject(CKM mechanism)
        {
            return new Pkcs11InteropFactories().MechanismFactory.Create(mechanism);
        }
    }

    /// <summary>
    /// Makes the PKCS#11 object templates a secure driver offers.
    /// </summary>
    public class AlgoUseCaseTemplates
    {
        /// <summary>
        /// An AES secret key; its value length only when length is above 0.
        /// </summary>
        public List<IObjectAttribute> GetAesKeyAttributes(int length)
        {
            var factory = new Pkcs11InteropFactories().ObjectAttributeFactory;
            var attributes = new List<IObjectAttribute>
            {
                factory.Create(CKA.CKA_CLASS, CKO.CKO_SECRET_KEY),
                factory.Create(CKA.CKA_KEY_TYPE, CKK.CKK_AES)
            };
            if (length > 0)
            {
                attributes.Add(factory.Create(CKA.CKA_VALUE_LEN, (ulong)length));
            }
            return attributes;
        }
    }
}
