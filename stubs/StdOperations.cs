// Stand-in for the host framework's standard SPI steps (AlgoDioBase.StdOperations): the flash
// region, power up and down, and the JEDEC ID check.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AlgoApi;
using AlgoFoundation;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;

namespace AlgoDioBase.StdOperations
{
    /// <summary>
    /// The main flash array as a region of numberOfPages pages; it has no steps of its own.
    /// </summary>
    public class FlashOperationCrc32 : MemoryRegionV4
    {
        public FlashOperationCrc32(string name, long numberOfPages, IDictionary<string, string> regionFeature,
                                   IAlgoFpgaV04 apiV04, StdSpiAlgorithmSettings parameters,
                                   SQspiCommandParameters fastReadDualOutput, SQspiCommandParameters fastReadQuadOutput,
                                   SQspiCommandParameters quadInputPageProgram)
            : base(name, numberOfPages, parameters.PageSize, 0, 0xFF, parameters.PageSize, false, 0, regionFeature)
        {
        }
    }

    public class PowerUpOperation
    {
        public PowerUpOperation(IAlgoFpgaV04 apiV04, StdSpiAlgorithmSettings parameters)
        {
        }
    }

    public class PowerDownOperation
    {
        public PowerDownOperation(IAlgoFpgaV04 apiV04, StdSpiAlgorithmSettings parameters)
        {
        }
    }

    /// <summary>
    /// Reads the JEDEC ID and fails when it differs from the settings' ChipId.
    /// </summary>
    public class IdCheckOperation : IRun
    {
        private readonly IAlgoFpgaV04 _apiV04;
        private readonly StdSpiAlgorithmSettings _parms;

        public IdCheckOperation(IAlgoFpgaV04 apiV04, StdSpiAlgorithmSettings parameters)
        {
            _apiV04 = apiV04;
            _parms = parameters;
        }

        public string Name
        {
            get { return "Check Device ID"; }
        }

        public bool Optional
        {
            get { return false; }
        }

        public void Run()
        {
            var command = new SQspiCommandParameters("Read JEDEC ID", 0x9F, 1, 1, 1, 0, 0, 0);
            byte[] id;
            if (_apiV04.ReadDataFifo(command, 0, 1, 3, out id).Fail)
            {
                throw new ViperException(ErrorCodes.ReadError, "Read JEDEC ID Error");
            }
            if (!id.SequenceEqual(_parms.ChipId))
            {
                throw new ViperException(ErrorCodes.ProtocolError, string.Format("Device ID Error - Expected: {0}, Actual: {1}",
                    _apiV04.CreateStringFromBuffer("", _parms.ChipId), _apiV04.CreateStringFromBuffer("", id)));
            }
        }

        public bool Validate(Collection<DriverValidationError> errors)
        {
            return false;
        }
    }
}
