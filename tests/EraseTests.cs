/*
 * Checks erase and blank check on an emulated chip. A CheckBlank job with BCE Erase, run through
 * the Initialization queue, must leave the flash and every unlocked security register at 0xFF. A
 * blank check consumed on one register must pass until a byte in it is programmed. Security
 * register n is expected at SecurityRegisters offset n × 0x1000, 0x100 bytes long.
 */
using System;
using System.Linq;
using AlgoApi;
using AlgoDioBase;
using AlgoFoundation;
using AlgoXmpXm25.Example;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;
using Xunit;

namespace AlgoXmpXm25.Tests
{
    public class EraseTests
    {
        [Fact]
        public void EraseSetsFlashAndUnlockedSecurityRegistersToFfAndKeepsALockedOne()
        {
            var chip = new AlgoFpgaApiv04();
            // Zeroes 256 bytes of flash at 0x1F0000, and the next line zeroes registers 1 to 3
            // (0x1000 through 0x3FFF), so only an erase can bring them back to 0xFF.
            Array.Fill(chip.Flash, (byte)0x00, 0x1F0000, 0x100);
            Array.Fill(chip.SecurityRegisters, (byte)0x00, 0x1000, 0x3000);
            // Bit 4 of status register 2 locks register 2, which must stay at 0x00. The selected
            // register 1 is unlocked, so the run must not throw.
            chip.StatusRegisters[1] = 0x10;
            var algo = new AlgoXm25 { FpgaApi = chip, JobProcessEnum = JobOperation.CheckBlank, JobBceProcessEnum = JobBce.Erase };
            Assert.True(Program.Start(algo, new[] { 1 }));

            Program.RunQueue(chip, algo, algo.ConstructOperationQueue(ExecutionFlowType.Initialization, new[] { 1 }), null);

            Assert.True(chip.Flash.All(b => b == 0xFF));
            Assert.True(chip.SecurityRegisters.Skip(0x1000).Take(0x100).All(b => b == 0xFF));
            Assert.True(chip.SecurityRegisters.Skip(0x2000).Take(0x100).All(b => b == 0x00));
            // Only register 1 is selected, yet unlocked register 3 is expected to be erased as
            // well.
            Assert.True(chip.SecurityRegisters.Skip(0x3000).Take(0x100).All(b => b == 0xFF));
        }

        [Fact]
        public void BlankCheckPassesOnAnErasedRegisterAndThrowsOnAProgrammedOne()
        {
            var chip = new AlgoFpgaApiv04();
            var algo = new AlgoXm25 { FpgaApi = chip };
            Assert.True(Program.Start(algo, new[] { 1 }));
            var check = algo.securityRegister1.BlankCheckOperation.Single();
            Program.Consume(chip, algo.securityRegister1, check, check.RepeatData);

            // 0x1080 lies inside register 1 (0x1000 to 0x10FF), so the second blank check must
            // fail.
            chip.SecurityRegisters[0x1080] = 0x7F;

            var e = Assert.Throws<ViperException>(() => Program.Consume(chip, algo.securityRegister1, check, check.RepeatData));
            Assert.Equal(ErrorCodes.DeviceDataBlankCheckFail, e.ErrorCode);
        }
    }
}
