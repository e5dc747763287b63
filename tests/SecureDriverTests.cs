using System;
using System.Collections.Generic;
using System.IO;
using AlgoApi;
using AlgoXmpXm25.AlgoXm25R;
using AlgoXmpXm25.Example;
using DataIO.Viper.DriverInterface.Driver;
using Xunit;

namespace AlgoXmpXm25.Tests
{
    public class SecureDriverTests
    {
        [Fact]
        public void RpmcStepPrintsTheKeyItReadsFromTheHsmByItsHandle()
        {
            var chip = new AlgoFpgaApiv04();
            var algo = new AlgoXm25RTrustX { FpgaApi = chip };
            Assert.True(Program.Start(algo, new int[0]));
            var queue = algo.ConstructOperationQueue(ExecutionFlowType.Initialization, new int[0]);
            var step = Assert.Single(queue);
            Assert.Equal(DriverOperationType.PostRegionSet1, step.OperationType);
            var rpmc = (AlgoXm25RTrustXRpmc)step.Operation;
            rpmc.PrivateRpmcKey1.Handle = algo.HsmCall.createDataObject(new byte[] { 0x01, 0xAB });

            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Program.RunQueue(chip, algo, queue, null);
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Contains("Key: 01AB", output.ToString());
            rpmc.PrivateRpmcKey1.Handle = 99;
            Assert.Throws<KeyNotFoundException>(() => rpmc.Run());
        }
    }
}
