/*
 * Pins down the operation queue that ConstructOperationQueue builds for each mix of 4-byte
 * addressing, job, BCE job and flow. It compares a joined list of step types and operation class
 * names. It also checks that the write-only flow refuses to build when nothing is selected.
 */
using System.Linq;
using AlgoApi;
using AlgoDioBase;
using AlgoXmpXm25.Example;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;
using Xunit;

namespace AlgoXmpXm25.Tests
{
    public class QueueTests
    {
        /// <summary>
        /// Against the first Read row, a CheckBlank job without a BCE job drops the clearing, the
        /// security register protection check and PrimaryRead. 4-byte addressing adds the mode
        /// switch and the flash protection check, and it swaps in the status register step with the
        /// lock.
        /// </summary>
        [Theory]
        [InlineData(false, JobOperation.Read, JobBce.Bce, ExecutionFlowType.Initialization,
            "PreRegion IdCheckOperation, PreRegion AlgoXm25ReadUId, PreRegion AlgoXm25ClearStatusRegister3Bytes, PreRegion AlgoXm25CheckSecurityRegisterProtection, " +
            "Bce , Erase AlgoXm25EraseWithSecurityRegisters, PowerDown , PrimaryRead , Read , PreRegion AlgoXm25StatusRegister3Bytes")]
        [InlineData(false, JobOperation.CheckBlank, (JobBce)0, ExecutionFlowType.Initialization,
            "PreRegion IdCheckOperation, PreRegion AlgoXm25ReadUId, Read , PreRegion AlgoXm25StatusRegister3Bytes")]
        [InlineData(true, JobOperation.Read, (JobBce)0, ExecutionFlowType.Initialization,
            "PreRegion IdCheckOperation, PreRegion AlgoXm25ReadUId, PreRegion AlgoXm25Enable4ByteAddressing, PreRegion AlgoXm25CheckFlashProtection, " +
            "PreRegion AlgoXm25ClearStatusRegister3Bytes, PreRegion AlgoXm25CheckSecurityRegisterProtection, PrimaryRead , Read , PreRegion AlgoXm25StatusRegister3ByteWithLock")]
        [InlineData(false, JobOperation.Read, (JobBce)0, ExecutionFlowType.WriteOnlyDriver,
            "EraseCheck , PreRegion AlgoXm25StatusRegister3Bytes")]
        public void TheQueueHoldsTheStepsOfTheJob(bool has4ByteAddressing, JobOperation job, JobBce bce, ExecutionFlowType flow, string expected)
        {
            var algo = new AlgoXm25 { FpgaApi = new AlgoFpgaApiv04(), Has4ByteAddressing = has4ByteAddressing, JobProcessEnum = job, JobBceProcessEnum = bce };
            Assert.True(Program.Start(algo, new[] { 1 }));

            var queue = algo.ConstructOperationQueue(flow, new[] { 1 });

            // A step without an operation yields null from the ?. access, which concatenates as
            // empty, so such steps read as their type plus a space, as in "Bce " and "Read ".
            Assert.Equal(expected, string.Join(", ", queue.Select(step => step.OperationType + " " + step.Operation?.GetType().Name)));
        }

        [Fact]
        public void TheWriteOnlyFlowWithoutARegionThrows()
        {
            var algo = new AlgoXm25 { FpgaApi = new AlgoFpgaApiv04() };
            Assert.True(Program.Start(algo, new int[0]));

            // With neither a memory range nor a security register selected, building the
            // write-only queue must throw.
            Assert.Throws<ViperException>(() => algo.ConstructOperationQueue(ExecutionFlowType.WriteOnlyDriver, new int[0]));
        }
    }
}
