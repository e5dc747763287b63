/*
 * Runs the WriteOnlyDriver queue on an emulated chip and checks what it leaves behind. 256 bytes
 * written to security register 3 must land at offset 0x3000, and a later verify against other data
 * must fail. With 4-byte addressing, the flow must leave status register 3 at 0x61.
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
    public class ProgramTests
    {
        [Fact]
        public void ProgramAndVerifyPutTheDataAtTheRegistersAddressAndOtherDataFailsTheVerify()
        {
            var chip = new AlgoFpgaApiv04();
            var algo = new AlgoXm25 { FpgaApi = chip };
            Assert.True(Program.Start(algo, new[] { 3 }));
            // Bytes 0 to 255 make every position distinct, so a shifted or partial write would not
            // compare equal.
            var data = Enumerable.Range(0, 0x100).Select(i => (byte)i).ToArray();

            Program.RunQueue(chip, algo, algo.ConstructOperationQueue(ExecutionFlowType.WriteOnlyDriver, new[] { 3 }), data);

            Assert.Equal(data, chip.SecurityRegisters.Skip(0x3000).Take(0x100));
            var verify = algo.securityRegister3.Operations.OfType<AlgoXm25SecRegVerifyOperation>().Single();
            // 256 zero bytes match the written data only at its first byte, so the verify must
            // throw.
            var e = Assert.Throws<ViperException>(() => Program.Consume(chip, algo.securityRegister3, verify, new byte[0x100]));
            Assert.Equal(ErrorCodes.DeviceVerifyFlashSectionFail, e.ErrorCode);
        }

        [Fact]
        public void TheWriteOnlyFlowWith4ByteAddressingEntersTheMode()
        {
            var chip = new AlgoFpgaApiv04();
            var algo = new AlgoXm25 { FpgaApi = chip, Has4ByteAddressing = true };
            Assert.True(Program.Start(algo, new[] { 1 }));

            Program.RunQueue(chip, algo, algo.ConstructOperationQueue(ExecutionFlowType.WriteOnlyDriver, new[] { 1 }), new byte[0x100]);

            Assert.Equal(0x61, chip.StatusRegisters[2]);
        }
    }
}
