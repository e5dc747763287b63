/*
 * Checks reads from an emulated chip. The unique ID read during initialization must reach the
 * parameters and the device info. A security register must read back its 256 bytes from offset n ×
 * 0x1000. A unique ID that is not eight bytes long must throw DeviceReadStatusFail.
 */
using System.Collections.ObjectModel;
using System.Linq;
using AlgoApi;
using AlgoFoundation;
using AlgoXmpXm25.Example;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;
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
            // Init and Validate are called by hand instead of through Program.Start. Validate
            // returning false means no error was reported.
            algo.Init();
            var errors = new Collection<DriverValidationError>();
            Assert.False(algo.Validate(ref errors));

            foreach (var step in algo.ConstructOperationQueue(ExecutionFlowType.Initialization, new[] { 1 }))
            {
                // Steps with no operation carry only a type, so they are skipped.
                step.Operation?.Run();
            }

            Assert.Equal(chip.UniqueId, algo.Parameters.UniqueId);
            // The eight ID bytes are expected in the device info as one uppercase hex string with
            // no separators.
            Assert.Contains("123456789ABCDEF0", algo.CollectDeviceInfo());
        }

        [Fact]
        public void ASecurityRegisterReadsBackWhatTheChipHolds()
        {
            var chip = new AlgoFpgaApiv04();
            // Marking the first and last byte of register 2 shows that the read covers 0x2000
            // through 0x20FF, neither shifted nor cut short.
            chip.SecurityRegisters[0x2000] = 0x5A;
            chip.SecurityRegisters[0x20FF] = 0xA5;
            var algo = new AlgoXm25 { FpgaApi = chip };
            Assert.True(Program.Start(algo, new[] { 2 }));

            Assert.Equal(chip.SecurityRegisters.Skip(0x2000).Take(0x100), Program.ReadRegion(algo.securityRegister2));
        }

        [Fact]
        public void AUniqueIdOfAnotherLengthThanEightThrows()
        {
            var chip = new AlgoFpgaApiv04 { UniqueId = new byte[4] };
            var algo = new AlgoXm25 { FpgaApi = chip };
            Assert.True(Program.Start(algo, new[] { 1 }));

            var e = Assert.Throws<ViperException>(() => Program.RunQueue(chip, algo, algo.ConstructOperationQueue(ExecutionFlowType.Initialization, new[] { 1 }), null));
            Assert.Equal(ErrorCodes.DeviceReadStatusFail, e.ErrorCode);
        }
    }
}
