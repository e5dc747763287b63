// The host's part, on the stand-ins of stubs/: creates the device and a driver, sets the user's
// choices, calls Init, Validate and ConstructOperationQueue, and runs the queued steps.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AlgoApi;
using AlgoDioBase;
using AlgoXmpXm25.AlgoXm25R;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface.Driver;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using ViperExceptions;

namespace AlgoXmpXm25.Example
{
    /// <summary>
    /// Every command returns an exit code: 0 when it finishes, 1 when a driver throws a
    /// ViperException or validation reports errors, and 2 with the usage text when the arguments
    /// don't match or don't parse.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The lock form is accepted only with --4byte, and trustx only without it, as the when
        /// clauses in Main require.
        /// </summary>
        private const string Usage = "Usage: [--4byte] read | [--4byte] program N HEX | [--4byte] registers B1 B2 B3 | --4byte registers B1 B2 B3 lock | trustx KEYHEX";

        public static int Main(string[] args)
        {
            var chip = new AlgoFpgaApiv04();
            // --4byte counts only as the first argument, and it is removed so that the command
            // word is always args[0].
            bool has4ByteAddressing = args.FirstOrDefault() == "--4byte";
            args = args.Skip(has4ByteAddressing ? 1 : 0).ToArray();
            try
            {
                // When no case matches, for example on an unknown command or a wrong argument
                // count, control leaves the switch and reaches the usage text.
                switch (args.FirstOrDefault())
                {
                    case "read":
                        return Read(chip, new AlgoXm25 { FpgaApi = chip, Has4ByteAddressing = has4ByteAddressing });
                    // The pattern binds to args[1], so int.Parse only ever sees "1", "2" or "3",
                    // while FromHexString throws FormatException on odd-length or non-hex text.
                    case "program" when args.Length == 3 && args[1] is "1" or "2" or "3":
                        return ProgramRegister(chip, new AlgoXm25 { FpgaApi = chip, Has4ByteAddressing = has4ByteAddressing }, int.Parse(args[1]), Convert.FromHexString(args[2]));
                    // Because && binds tighter than ||, this matches either exactly four
                    // arguments, or five with "lock" and --4byte; a byte such as "100" throws
                    // OverflowException.
                    case "registers" when args.Length == 4 || args.Length == 5 && args[4] == "lock" && has4ByteAddressing:
                        return Registers(new AlgoXm25 { FpgaApi = chip, Has4ByteAddressing = has4ByteAddressing }, args.Skip(1).Take(3).Select(b => Convert.ToByte(b, 16)).ToArray(), args.Length == 5);
                    case "trustx" when args.Length == 2 && !has4ByteAddressing:
                        return TrustX(chip, new AlgoXm25RTrustX { FpgaApi = chip }, Convert.FromHexString(args[1]));
                }
            }
            catch (ViperException e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
            }
            // Reached after a FormatException or OverflowException is swallowed, or when no case
            // matched.
            Console.WriteLine(Usage);
            return 2;
        }

        private static int Read(AlgoFpgaApiv04 chip, AlgoXm25 algo)
        {
            // These are indexes into the driver's MemoryRegions list.
            int[] regions = { 1, 2, 3 };
            algo.JobProcessEnum = JobOperation.Read;
            if (!Start(algo, regions))
            {
                return 1;
            }
            Console.WriteLine(algo.FootNotes);
            // Read steps take no host data, so null is passed.
            RunQueue(chip, algo, algo.ConstructOperationQueue(ExecutionFlowType.Initialization, regions), null);
            Console.WriteLine(algo.CollectDeviceInfo());
            return 0;
        }

        /// <summary>
        /// Blank check and erase, then program and verify Security Register N, then read it back.
        /// </summary>
        private static int ProgramRegister(AlgoFpgaApiv04 chip, AlgoXm25 algo, int register, byte[] data)
        {
            int[] regions = { register };
            // Pads the user's bytes with 0xFF and cuts them to one page; with a PageSize of 256
            // and 2 bytes given, the page is those 2 bytes followed by 254 bytes of 0xFF.
            byte[] page = data.Concat(Enumerable.Repeat((byte)0xFF, (int)algo.PageSize)).Take((int)algo.PageSize).ToArray();
            // Set before Start so that Init and Validate see the blank check and erase choice.
            algo.JobBceProcessEnum = JobBce.Bce;
            if (!Start(algo, regions))
            {
                return 1;
            }
            RunQueue(chip, algo, algo.ConstructOperationQueue(ExecutionFlowType.Initialization, regions), page);
            RunQueue(chip, algo, algo.ConstructOperationQueue(ExecutionFlowType.WriteOnlyDriver, regions), page);
            // Cleared before the third queue is built, so the read-back queue is constructed
            // without the blank check and erase choice.
            algo.JobBceProcessEnum = null;
            RunQueue(chip, algo, algo.ConstructOperationQueue(ExecutionFlowType.Initialization, regions), page);
            return 0;
        }

        /// <summary>
        /// Sets the status register step's configurable values, programs and verifies them, then
        /// reads the chip's values back.
        /// </summary>
        private static int Registers(AlgoXm25 algo, byte[] values, bool statusRegisterLock)
        {
            PrintDriver(algo);
            // Unlike Start, no memory ranges are added here.
            algo.Init();
            foreach (var step in algo.PostRegionOperations)
            {
                for (int i = 0; i < 3; i++)
                {
                    // Copies values[0] to values[2] into StatusReg1 to StatusReg3 by reflection,
                    // so every step in PostRegionOperations must expose those properties.
                    step.GetType().GetProperty("StatusReg" + (i + 1)).SetValue(step, values[i]);
                }
                if (statusRegisterLock)
                {
                    step.GetType().GetProperty("StatusRegLock").SetValue(step, true);
                }
            }
            if (!Validate(algo))
            {
                return 1;
            }
            // The steps run twice, first to program and verify and then to collect info, with the
            // job switched through algo.Parameters.
            foreach (var job in new[] { JobOperation.ProgramVerify, JobOperation.CollectInfo })
            {
                algo.Parameters.JobOperation = job;
                // chip is null because every entry is PostRegionSet1, which goes to the default
                // branch of RunQueue, and only the Bce and EraseCheck branches use chip.
                RunQueue(null, algo, algo.PostRegionOperations.Select(step => new DriverOperation(DriverOperationType.PostRegionSet1, step)), null);
            }
            foreach (var step in algo.PostRegionOperations)
            {
                // Prints the values as left by the CollectInfo pass, each as two hex digits; for
                // example, 0x60 prints as "60".
                Console.WriteLine("Status registers: " + string.Join(" ", Enumerable.Range(1, 3).Select(i => string.Format("{0:X2}", step.GetType().GetProperty("StatusReg" + i).GetValue(step)))));
            }
            return 0;
        }

        private static int TrustX(AlgoFpgaApiv04 chip, AlgoXm25RTrustX algo, byte[] key)
        {
            // No region is selected for this job.
            if (!Start(algo, new int[0]))
            {
                return 1;
            }
            Console.WriteLine("Security programming enabled: " + algo.IsSecurityProgrammingEnabled());
            var mechanism = (IMechanism)algo.GetUseCaseMechanism("CKM_AES_CBC_PAD");
            Console.WriteLine("Mechanism CKM_AES_CBC_PAD: " + (CKM)mechanism.Type);
            var template = (List<IObjectAttribute>)algo.GetUseCaseObjectTemplate("AES_KEY_TEMPLATE");
            Console.WriteLine("Template AES_KEY_TEMPLATE: " + string.Join(", ", template.Select(a => string.Format("{0}=0x{1:X}", (CKA)a.Type, a.GetValueAsUlong()))));
            // The key is stored first and its handle is given to the single RPMC step before the
            // queue runs; Single throws if there is no such step or more than one.
            algo.PostRegionOperations.OfType<AlgoXm25RTrustXRpmc>().Single().PrivateRpmcKey1.Handle = algo.HsmCall.createDataObject(key);
            RunQueue(chip, algo, algo.ConstructOperationQueue(ExecutionFlowType.Initialization, new int[0]), null);
            Console.WriteLine(algo.CollectDeviceInfo());
            return 0;
        }

        private static void PrintDriver(BaseAlgo algo)
        {
            // The DriverId is printed as eight hex digits.
            Console.WriteLine("{0} - {1} - DriverId 0x{2:X8}", algo.Name, algo.DeviceMenuName, algo.DriverId);
        }

        /// <summary>
        /// Prints the driver, selects the regions, calls Init and Validate; false on a validation
        /// error.
        /// </summary>
        public static bool Start(AlgoXm25 algo, int[] regions)
        {
            PrintDriver(algo);
            // Each region becomes a range with no sub-ranges, appended to any ranges already
            // present.
            algo.MemoryRanges.AddRange(regions.Select(region => new MemoryRange { MemoryRegionIndex = region }));
            algo.Init();
            return Validate(algo);
        }

        private static bool Validate(AlgoXm25 algo)
        {
            // Success is judged by whether the collection is empty, not by the value that
            // algo.Validate returns.
            var errors = new Collection<DriverValidationError>();
            algo.Validate(ref errors);
            foreach (var error in errors)
            {
                Console.WriteLine(error.Message);
            }
            return errors.Count == 0;
        }

        /// <summary>
        /// Runs each queued step; the data steps get a slice of each enabled region, with data as
        /// the user's data to program and verify.
        /// </summary>
        public static void RunQueue(AlgoFpgaApiv04 chip, AlgoXm25 algo, IEnumerable<DriverOperation> queue, byte[] data)
        {
            foreach (var step in queue)
            {
                Console.WriteLine("{0} {1}", step.OperationType, step.Operation?.Name);
                // Indexes from the entry go straight into MemoryRegions, and a null Regions
                // becomes an empty list.
                var regions = (step.Regions ?? new int[0]).Select(index => algo.MemoryRegions[index]).ToList();
                switch (step.OperationType)
                {
                    case DriverOperationType.Bce:
                        foreach (var region in regions)
                        {
                            try
                            {
                                // Each check consumes its own repeated pattern, not the user's
                                // data.
                                region.BlankCheckOperation.ForEach(check => Consume(chip, region, check, check.RepeatData));
                            }
                            catch (ViperException e)
                            {
                                // A failing region is reported and the loop goes on to the next
                                // region instead of ending the run.
                                Console.WriteLine("{0} is not blank: {1}", region.Name, e.Message);
                            }
                        }
                        break;
                    case DriverOperationType.PrimaryRead:
                    case DriverOperationType.Read:
                        regions.ForEach(region => Console.WriteLine("{0}: {1}", region.Name, Convert.ToHexString(ReadRegion(region))));
                        break;
                    case DriverOperationType.EraseCheck:
                        // Runs every consuming step of each region, which means program and
                        // verify, with the caller's data.
                        regions.ForEach(region => region.Operations.OfType<IConsumeDataV3>().ToList().ForEach(consume => Consume(chip, region, consume, data)));
                        break;
                    case DriverOperationType.PowerDown:
                        break;
                    default:
                        // A step is skipped only when it is both Optional and an IOperation with
                        // Enabled false; a step without IOperation always runs.
                        if (step.Operation.Optional && step.Operation is IOperation { Enabled: false })
                        {
                            Console.WriteLine("  skipped");
                        }
                        else
                        {
                            step.Operation.Run();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the whole region through its read step.
        /// </summary>
        public static byte[] ReadRegion(MemoryRegionV4 region)
        {
            // One slice per page, so the buffer covers the whole region; for example, 4 pages of
            // 256-byte slices gives 1024 bytes.
            var slice = new MultiSlice { NumberOfSlices = region.NumberOfPages, Length = region.NumberOfPages * region.SliceSizeBytes };
            slice.Data = new byte[slice.Length];
            // Each read step fills the same buffer from slice 0.
            foreach (var read in region.Operations.OfType<IProduceDataV3>())
            {
                read.BeginRange(region, 0);
                read.Read(slice);
                read.EndRange();
            }
            return slice.Data;
        }

        /// <summary>
        /// Loads data into the programmer and runs a consuming step (program, verify or blank
        /// check) over the whole region.
        /// </summary>
        public static void Consume(AlgoFpgaApiv04 chip, MemoryRegionV4 region, IConsumeDataV3 step, byte[] data)
        {
            // Length is the length of the data, not the region size.
            var slice = new MultiSlice { NumberOfSlices = region.NumberOfPages, Length = data.Length, Data = data };
            Console.WriteLine("  " + step.Name);
            // Must be set before BeginWrite, because the chip's write copies from DataBuffer and
            // its verify compares against it modulo its length, so a one-byte pattern is checked
            // against every byte of the region.
            chip.DataBuffer = data;
            step.BeginRange(region, 0);
            step.BeginWrite(slice);
            step.EndWrite(slice);
            step.EndRange();
        }
    }
}
