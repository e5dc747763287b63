/*
 * Checks the protection steps of the Initialization queue. A selected security register whose lock
 * bit is set must throw ProtectedOperation. A selected flash range inside the area set by status
 * registers 1 and 2 must throw ProtocolError. Each case records the exception instead of asserting
 * a throw, so one test body covers both outcomes.
 */
using AlgoApi;
using AlgoFoundation;
using AlgoXmpXm25.Example;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;
using Xunit;

namespace AlgoXmpXm25.Tests
{
    public class ProtectionTests
    {
        [Theory]
        // Security Register 1 is selected: its lock bit throws, the others' do not.
        [InlineData(0x08, true)]
        [InlineData(0x30, false)]
        public void ASelectedSecurityRegisterThatIsLockedThrows(byte statusRegister2, bool throws)
        {
            var chip = new AlgoFpgaApiv04();
            // In 0x08, bit 3 is register 1's lock bit. 0x30 sets bits 4 and 5, which lock
            // registers 2 and 3 and leave the selected register open.
            chip.StatusRegisters[1] = statusRegister2;
            var algo = new AlgoXm25 { FpgaApi = chip };
            Assert.True(Program.Start(algo, new[] { 1 }));
            var queue = algo.ConstructOperationQueue(ExecutionFlowType.Initialization, new[] { 1 });

            var e = Record.Exception(() => Program.RunQueue(chip, algo, queue, null));

            Assert.Equal(throws, e is ViperException { ErrorCode: ErrorCodes.ProtectedOperation });
            // This catches a case that should not throw but threw some other exception, which the
            // previous assert would let pass.
            Assert.Equal(throws, e != null);
        }

        [Theory]
        // Status register 1 bits 5-2 give the protected size (1: the top 64 KB, 6: the whole
        // array); status register 2 bit 0 turns the check on and bit 6 inverts the area.
        [InlineData(0x04, 0x00, 0x1F0000, false)]
        [InlineData(0x04, 0x01, 0x1F0000, true)]
        [InlineData(0x04, 0x01, 0x100000, false)]
        [InlineData(0x18, 0x01, 0x000000, true)]
        [InlineData(0x04, 0x41, 0x100000, true)]
        public void ASelectedFlashRangeInsideTheProtectedAreaThrows(byte statusRegister1, byte statusRegister2, long start, bool throws)
        {
            var chip = new AlgoFpgaApiv04();
            chip.StatusRegisters[0] = statusRegister1;
            // Worked cases: 0x04 gives size 1, the top 64 KB from 0x1F0000, so 0x100000 is outside
            // it. 0x18 gives size 6, the whole array, so offset 0 throws. 0x41 adds bit 6,
            // flipping the area so that 0x100000 throws. A status register 2 of 0x00 leaves the
            // check off.
            chip.StatusRegisters[1] = statusRegister2;
            // 4-byte addressing is set because only then does the queue include the flash
            // protection step.
            var algo = new AlgoXm25 { FpgaApi = chip, Has4ByteAddressing = true };
            algo.MemoryRanges.Add(new MemoryRange { SubRangeIndexes = { new SubRangeIndex { FullStartByteOffset = start, ByteLength = 0x100 } } });
            Assert.True(Program.Start(algo, new int[0]));
            var queue = algo.ConstructOperationQueue(ExecutionFlowType.Initialization, new int[0]);

            var e = Record.Exception(() => Program.RunQueue(chip, algo, queue, null));

            Assert.Equal(throws, e is ViperException { ErrorCode: ErrorCodes.ProtocolError });
            Assert.Equal(throws, e != null);
        }
    }
}
