/*
 * Checks what Program.Start and Validate derive from the selection: the OTP flags, the flash
 * subrange list and the error reported when a status register value sets bits outside the usable
 * mask.
 */
using System.Collections.ObjectModel;
using AlgoApi;
using AlgoXmpXm25.Example;
using DataIO.Viper.DriverInterface.Driver;
using Xunit;

namespace AlgoXmpXm25.Tests
{
    public class ValidateTests
    {
        [Fact]
        public void SelectedRegionsSetOtpDataFlagsAndFlashSubRangeIndices()
        {
            var algo = new AlgoXm25 { FpgaApi = new AlgoFpgaApiv04() };
            algo.MemoryRanges.Add(new MemoryRange
            {
                MemoryRegionIndex = 0,
                SubRangeIndexes =
                {
                    new SubRangeIndex { FullStartByteOffset = 0, ByteLength = 0x100 },
                    new SubRangeIndex { FullStartByteOffset = 0x1000, ByteLength = 0x1000 }
                }
            });

            Assert.True(Program.Start(algo, new[] { 1, 3 }));

            // Registers 1 and 3 set bits 3 and 5, giving 0x28.
            Assert.Equal(0x28, algo.OtpDataFlags);
            // Each subrange is listed as its first and last byte offset. The first runs from 0 to
            // 0 + 0x100 - 1 = 255, and the second from 0x1000 = 4096 to 0x1000 + 0x1000 - 1 =
            // 8191.
            Assert.Equal("0,255,4096,8191", algo.FlashSubRangeIndices);
        }

        [Theory]
        [InlineData(false, 0x83, 0x00, "Status Register 1")]
        [InlineData(true, 0x00, 0x84, "Status Register 2")]
        public void AStatusRegisterValueOutsideTheUsableMaskIsReported(bool has4ByteAddressing, byte statusReg1, byte statusReg2, string register)
        {
            var algo = new AlgoXm25 { FpgaApi = new AlgoFpgaApiv04(), Has4ByteAddressing = has4ByteAddressing };
            algo.Init();
            // The two configurations hold different step types, so dynamic lets one test set
            // StatusReg1 and StatusReg2 on either.
            dynamic step = algo.PostRegionOperations[0];
            step.StatusReg1 = statusReg1;
            step.StatusReg2 = statusReg2;
            var errors = new Collection<DriverValidationError>();

            // Validate returns true when it has reported an error. Exactly one is expected, and
            // its message names the register at fault.
            Assert.True(algo.Validate(ref errors));

            Assert.Contains("Invalid value in " + register, Assert.Single(errors).Message);
        }
    }
}
