// Stand-in for the host framework's memory region (DataIO.Viper.DriverBase.Driver): a named run
// of pages with the data steps the host runs on it.
using System.Collections.Generic;
using DataIO.Viper.DriverInterface.Driver;

namespace DataIO.Viper.DriverBase.Driver
{
    /// <summary>
    /// A memory region of numberOfPages pages; the host reads, programs, verifies and blank-checks
    /// it through Operations and BlankCheckOperation.
    /// </summary>
    public class MemoryRegionV4 : IMemoryRegion
    {
        public MemoryRegionV4(string name, long numberOfPages, long pageSize, long startAddress, byte blankValue,
                              long sliceSizeBytes, bool readOnly, int flags, IDictionary<string, string> regionFeature)
        {
            Name = name;
            NumberOfPages = numberOfPages;
            SliceSizeBytes = sliceSizeBytes;
        }

        public string Name { get; }

        public long NumberOfPages { get; }

        public long SliceSizeBytes { get; }

        /// <summary>
        /// The read, program and verify steps, each an IProduceDataV3 or an IConsumeDataV3.
        /// </summary>
        public List<object> Operations { get; } = new List<object>();

        public List<IRepeatDataV3> BlankCheckOperation { get; } = new List<IRepeatDataV3>();
    }
}
