/*
 * Exercises the secure variant of the driver. It checks which jobs turn on security programming,
 * and what Init registers as PKCS#11 mechanisms and object templates. It checks the JSON the
 * device info holds. It also checks how the RPMC step reads a key from the HSM by its handle and
 * prints it, which the test captures by redirecting the console.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AlgoApi;
using AlgoXmpXm25.AlgoXm25R;
using AlgoXmpXm25.Example;
using DataIO.Viper.DriverInterface.Driver;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AlgoXmpXm25.Tests
{
    public class SecureDriverTests
    {
        [Theory]
        [InlineData(JobProgVerifyProcessXm25.SecureProgramVerify, true)]
        [InlineData(JobProgVerifyProcessXm25RTrustX.SecureProgramVerifySerial, true)]
        [InlineData(JobProgVerifyProcessXm25RTrustX.VerifyOnly, false)]
        public void SecurityProgrammingIsEnabledForTheSecureJobsOnly(object job, bool enabled)
        {
            var algo = new AlgoXm25RTrustX { JobProcessEnum = (Enum)job };

            Assert.Equal(enabled, algo.IsSecurityProgrammingEnabled());
        }

        [Fact]
        public void InitMakesTheMechanismAndTheTemplateAndTheDeviceInfoHoldsItsParts()
        {
            var algo = new AlgoXm25RTrustX { FpgaApi = new AlgoFpgaApiv04() };
            algo.Init();

            var mechanism = Assert.IsAssignableFrom<IMechanism>(algo.GetUseCaseMechanism("CKM_AES_CBC_PAD"));
            Assert.Equal((ulong)CKM.CKM_AES_CBC_PAD, mechanism.Type);
            // A mechanism name that Init did not register gives null rather than throwing.
            Assert.Null(algo.GetUseCaseMechanism("CKM_AES_ECB"));
            var template = Assert.IsType<List<IObjectAttribute>>(algo.GetUseCaseObjectTemplate("AES_KEY_TEMPLATE"));
            // The AES key template holds exactly two attributes, one of them the key type set to
            // AES.
            Assert.Equal(2, template.Count);
            Assert.Contains(template, attribute => attribute.Type == (ulong)CKA.CKA_KEY_TYPE && attribute.GetValueAsUlong() == (ulong)CKK.CKK_AES);
            var info = JObject.Parse(algo.CollectDeviceInfo());
            Assert.Equal(1, (int)info["SchemaVersion"]);
            Assert.NotNull(info["AlgoXm25Info"]["UniqueId"]);
            Assert.NotNull(info["U2fTotpKey"]);
        }

        [Fact]
        public void RpmcStepPrintsTheKeyItReadsFromTheHsmByItsHandle()
        {
            var chip = new AlgoFpgaApiv04();
            var algo = new AlgoXm25RTrustX { FpgaApi = chip };
            // With no range and no register selected, the queue holds a single step: the RPMC
            // operation in PostRegionSet1.
            Assert.True(Program.Start(algo, new int[0]));
            var queue = algo.ConstructOperationQueue(ExecutionFlowType.Initialization, new int[0]);
            var step = Assert.Single(queue);
            Assert.Equal(DriverOperationType.PostRegionSet1, step.OperationType);
            var rpmc = (AlgoXm25RTrustXRpmc)step.Operation;
            // The key bytes are stored in the HSM first, and the returned handle is given to the
            // key so that Run can look them up.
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
                // Restoring in finally keeps a failing run from leaving the console redirected for
                // later tests.
                Console.SetOut(console);
            }

            // The two key bytes are expected printed as uppercase hex: 0x01 and 0xAB give 01AB.
            Assert.Contains("Key: 01AB", output.ToString());
            rpmc.PrivateRpmcKey1.Handle = 99;
            // Swapping the handle for one other than the value createDataObject returned must make
            // the lookup in Run fail with KeyNotFoundException.
            Assert.Throws<KeyNotFoundException>(() => rpmc.Run());
        }
    }
}
