// Stand-in for the host framework's driver interface (DataIO.Viper.DriverInterface.Driver): the
// step interfaces, the queue entries, the user's memory ranges and the configuration attributes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DataIO.Viper.DriverInterface.Driver
{
    /// <summary>
    /// A step the host runs.
    /// </summary>
    public interface IRun
    {
        string Name { get; }

        bool Optional { get; }

        void Run();

        bool Validate(Collection<DriverValidationError> errors);
    }

    /// <summary>
    /// A step the host can switch off.
    /// </summary>
    public interface IOperation
    {
        bool Enabled { get; set; }
    }

    /// <summary>
    /// A memory region as the data steps see it.
    /// </summary>
    public interface IMemoryRegion
    {
        long SliceSizeBytes { get; }
    }

    /// <summary>
    /// A run of slices with the host's data buffer.
    /// </summary>
    public interface IMultiSlice
    {
        long NumberOfSlices { get; }

        long SliceOffset { get; }

        long Length { get; }

        byte[] Data { get; }
    }

    /// <summary>
    /// The slices the host hands to a data step.
    /// </summary>
    public class MultiSlice : IMultiSlice
    {
        public long NumberOfSlices { get; set; }

        public long SliceOffset { get; set; }

        public long Length { get; set; }

        public byte[] Data { get; set; }
    }

    /// <summary>
    /// A step that takes the host's data: program, verify or blank check.
    /// </summary>
    public interface IConsumeDataV3
    {
        string Name { get; }

        void BeginRange(IMemoryRegion region, long startSliceIndex);

        void BeginWrite(IMultiSlice slice);

        void EndWrite(IMultiSlice slice);

        void EndRange();
    }

    /// <summary>
    /// A step that gives data to the host: read.
    /// </summary>
    public interface IProduceDataV3
    {
        string Name { get; }

        void BeginRange(IMemoryRegion region, long startSliceIndex);

        void Read(IMultiSlice dataSlice);

        void EndRange();
    }

    /// <summary>
    /// A consuming step whose data is one repeated pattern.
    /// </summary>
    public interface IRepeatDataV3 : IConsumeDataV3
    {
        byte[] RepeatData { get; }
    }

    /// <summary>
    /// A fault in the user's settings.
    /// </summary>
    public class DriverValidationError
    {
        public DriverValidationError(int code, string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    public enum DriverOperationType
    {
        PreRegion,
        PostRegionSet1,
        Bce,
        Erase,
        PowerDown,
        PrimaryRead,
        Read,
        EraseCheck
    }

    public enum ExecutionFlowType
    {
        Initialization,
        WriteOnlyDriver
    }

    public enum JobOperation
    {
        Read,
        CheckBlank,
        WriteOnly,
        ProgramVerify,
        VerifyOnly,
        CollectInfo
    }

    /// <summary>
    /// One entry of a driver's queue: its type, the step to run and the regions it covers.
    /// </summary>
    public class DriverOperation
    {
        public DriverOperation(DriverOperationType operationType, IRun operation, int[] regions = null)
        {
            OperationType = operationType;
            Operation = operation;
            Regions = regions;
        }

        public DriverOperationType OperationType { get; }

        public IRun Operation { get; }

        public int[] Regions { get; }
    }

    public interface IDriverOperationQueue
    {
        Queue<DriverOperation> ConstructOperationQueue(ExecutionFlowType type, int[] enabledRegions);
    }

    public interface IDriverUseCaseDefinitions
    {
        object GetUseCaseMechanism(string key);

        object GetUseCaseObjectTemplate(string key);
    }

    public enum ConfigurationAccess
    {
        Default,
        ReadWrite
    }

    public enum ConfigurationPresentation
    {
        Hex,
        Boolean,
        AesKeyEditor
    }

    /// <summary>
    /// Marks a value the host shows the user for a job.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ConfigurableAttribute : Attribute
    {
        public ConfigurableAttribute(string name, ConfigurationAccess access, string description = "",
                                     ConfigurationPresentation presentation = ConfigurationPresentation.Hex)
        {
        }
    }

    /// <summary>
    /// Marks a secret value the host takes from the job's security configuration.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SecurityConfigurableAttribute : ConfigurableAttribute
    {
        public SecurityConfigurableAttribute(string name, ConfigurationAccess access, string description,
                                             ConfigurationPresentation presentation)
            : base(name, access, description, presentation)
        {
        }
    }

    /// <summary>
    /// The bytes of a memory region the user selected.
    /// </summary>
    public class MemoryRange
    {
        public int MemoryRegionIndex { get; set; }

        public List<SubRangeIndex> SubRangeIndexes { get; set; } = new List<SubRangeIndex>();
    }

    /// <summary>
    /// One selected run of bytes inside a region.
    /// </summary>
    public class SubRangeIndex
    {
        public long FullStartByteOffset { get; set; }

        public long ByteLength { get; set; }
    }
}

namespace DataIO.Viper.DriverInterface.Driver.SpecialFeature
{
    public enum SecurityDataUser
    {
        Application
    }

    /// <summary>
    /// A key the host keeps in its HSM; the driver gets its handle.
    /// </summary>
    public class KeySpecialFeature
    {
        public KeySpecialFeature(SecurityDataUser user, bool required)
        {
        }

        public string UseCaseTemplateKey { get; set; }

        public string Id { get; set; }

        public ulong Handle { get; set; }
    }
}
