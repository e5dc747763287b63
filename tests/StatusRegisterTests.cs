/*
 * Checks the steps that handle the three status registers on an emulated chip. It covers clearing
 * during initialization, and writing or checking the configured values depending on the job. It
 * also covers the lock variant used with 4-byte addressing, which sets bit 0 of status register 2
 * and keeps later values from being written.
 */
using System.Linq;
using AlgoApi;
using AlgoFoundation;
using AlgoXmpXm25.Example;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;
using Xunit;

namespace AlgoXmpXm25.Tests
{
    public class StatusRegisterTests
    {
        [Fact]
        public void ClearingSetsTheDefaultsAndKeepsTheSecurityRegisterLockBits()
        {
            var chip = new AlgoFpgaApiv04();
            chip.StatusRegisters[0] = 0x1C;
            chip.StatusRegisters[1] = 0x4A;
            chip.StatusRegisters[2] = 0x20;
            var algo = new AlgoXm25 { FpgaApi = chip };
            Assert.True(Program.Start(algo, new int[0]));

            Program.RunQueue(chip, algo, algo.ConstructOperationQueue(ExecutionFlowType.Initialization, new int[0]), null);

            // 0x4A has bits 6, 3 and 1 set. Only bit 3, the lock bit of security register 1,
            // survives, giving 0x08. Status registers 1 and 3 end at 0x00 and 0x60.
            Assert.Equal(new byte[] { 0x00, 0x08, 0x60 }, chip.StatusRegisters);
        }

        [Fact]
        public void ProgramVerifyWritesTheValuesVerifyOnlyChecksThemAndCollectInfoReadsThem()
        {
            var chip = new AlgoFpgaApiv04();
            var algo = new AlgoXm25 { FpgaApi = chip };
            Assert.True(Program.Start(algo, new int[0]));
            // Without 4-byte addressing, the only post-region step is the plain three-register
            // one, and the cast fails if that changes.
            var step = (AlgoXm25StatusRegister3Bytes)algo.PostRegionOperations.Single();
            step.StatusReg1 = 0x1C;
            step.StatusReg2 = 0x02;
            step.StatusReg3 = 0x40;

            // The same step writes for ProgramVerify, compares for VerifyOnly and reads back for
            // CollectInfo, so the job is switched on the parameters between runs.
            algo.Parameters.JobOperation = JobOperation.ProgramVerify;
            step.Run();
            Assert.Equal(new byte[] { 0x1C, 0x02, 0x40 }, chip.StatusRegisters);

            // Clearing status register 2 on the chip makes it differ from the configured 0x02, so
            // VerifyOnly must report DataVerifyFailed.
            chip.StatusRegisters[1] = 0x00;
            algo.Parameters.JobOperation = JobOperation.VerifyOnly;
            Assert.Equal(ErrorCodes.DataVerifyFailed, Assert.Throws<ViperException>(step.Run).ErrorCode);

            algo.Parameters.JobOperation = JobOperation.CollectInfo;
            step.Run();
            // CollectInfo copies the chip's values into the step, so status register 2 now reads
            // 0x00.
            Assert.Equal(new byte[] { 0x1C, 0x00, 0x40 }, new[] { step.StatusReg1, step.StatusReg2, step.StatusReg3 });
        }

        [Fact]
        public void TheLockSetsBit0OfStatusRegister2AndALockedChipIsNotWritten()
        {
            var chip = new AlgoFpgaApiv04();
            var algo = new AlgoXm25 { FpgaApi = chip, Has4ByteAddressing = true };
            Assert.True(Program.Start(algo, new int[0]));
            var step = (AlgoXm25StatusRegister3ByteWithLock)algo.PostRegionOperations.Single();
            step.StatusReg1 = 0x1C;
            step.StatusRegLock = true;
            algo.Parameters.JobOperation = JobOperation.ProgramVerify;

            step.Run();
            // The lock shows as bit 0 of status register 2 (0x01) next to the written 0x1C, and
            // status register 3 holds 0x60.
            Assert.Equal(new byte[] { 0x1C, 0x01, 0x60 }, chip.StatusRegisters);

            step.StatusReg1 = 0x00;
            Assert.Equal(ErrorCodes.DataVerifyFailed, Assert.Throws<ViperException>(step.Run).ErrorCode);
            // The chip keeps 0x1C in status register 1 after the lock, so the new 0x00 is not
            // written and the readback check fails.
            Assert.Equal(0x1C, chip.StatusRegisters[0]);
        }
    }
}
