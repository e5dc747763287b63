using System.Collections.ObjectModel;
using AlgoApi;
using DataIO.Viper.DriverInterface.Driver;
using Xunit;

namespace AlgoXmpXm25.Tests
{
    public class ReadTests
    {
        [Fact]
        public void InitializationReadsTheUniqueIdIntoTheDeviceInfo()
        {
            var chip = new AlgoFpgaApiv04 { UniqueId = new byte[] { 0x12, 0x34, 0x56, 0x78, 0x9A, 0xBC, 0xDE, 0xF0 } };
            var algo = new AlgoXm25 { FpgaApi = chip };
            algo.MemoryRanges.Add(new MemoryRange { MemoryRegionIndex = 1 });
            algo.Init();
            var errors = new Collection<DriverValidationError>();
            Assert.False(algo.Validate(ref errors));

            foreach (var step in algo.ConstructOperationQueue(ExecutionFlowType.Initialization, new[] { 1 }))
            {
                step.Operation?.Run();
            }

            Assert.Equal(chip.UniqueId, algo.Parameters.UniqueId);
            Assert.Contains("123456789ABCDEF0", algo.CollectDeviceInfo());
        }
    }
}
