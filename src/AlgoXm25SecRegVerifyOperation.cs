/*
 * Verifies one security register region. For each slice group, BeginWrite starts a device read and
 * compare with BeginVerifyData, and EndWrite waits for the outcome. Either step throws
 * ViperException with DeviceVerifyFlashSectionFail. It keeps no state between slices.
 * AlgoXm25SecurityRegister builds it with the same read command and offset that it gives the read
 * and blank-check operations.
 */
using System;
using AlgoFoundation;
using DataIO.Viper.DriverInterface.Driver;
using AlgoApi;
using DataIO.Logger;
using System.Collections.ObjectModel;
using ViperExceptions;

namespace AlgoXmpXm25
{
    [Serializable]
    public class AlgoXm25SecRegVerifyOperation : IConsumeDataV3
    {
        private AlgoXm25AlgorithmSettings _parms;
        private IAlgoFpgaV04 _apiV04;
        private readonly SQspiCommandParameters _readCommand;
        private readonly uint _memOffset;
        private readonly string _regionName;

        public bool Optional { get { return true; } }

        private bool _enabled = true;
        public bool Enabled { get { return _enabled; } set { _enabled = value; } }

        public string Name
        {
            get { return string.Format("Verify {0}", _regionName); }
        }

        public bool ModifiesDevice { get { return false; } }

        /// <summary>
        /// Always one OtpPageSize page; there is no setter.
        /// </summary>
        public long SliceSize
        {
            get { return _parms.OtpPageSize; }
        }

        public AlgoXm25SecRegVerifyOperation(IAlgoFpgaV04 apiV04,
                                   AlgoXm25AlgorithmSettings parameters,
                                   SQspiCommandParameters readCommand, string regionName, uint memOffset)
        {
            _parms = parameters;
            _apiV04 = apiV04;
            _readCommand = readCommand;
            _regionName = regionName;
            // Divided by 256 and added to each slice.SliceOffset. For example, 0x3000 gives 0x30,
            // so slice 0 is verified from 0x30.
            _memOffset = memOffset / 256;
            _enabled = true;
        }

        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
        }

        public void BeginWrite(IMultiSlice slice)
        {
            // OtpPageSize is passed as page size, slice size and length. The error message reports
            // the slice offset without the region offset.
            spiApiResponse response = _apiV04.BeginVerifyData(_readCommand, slice.NumberOfSlices, _parms.OtpPageSize, SliceSize, slice.SliceOffset + _memOffset, _parms.OtpPageSize);

            if (response.Fail)
            {
                throw new ViperException(ErrorCodes.DeviceVerifyFlashSectionFail, string.Format("{0} Verify - Page: {1} - {2}", _regionName, slice.SliceOffset, response.ResponseString));
            }
        }

        public void EndWrite(IMultiSlice slice)
        {
            // Timeout argument 9000. A pass here completes the pair begun in BeginWrite.
            spiApiResponse response = _apiV04.EndVerifyData(9000);

            if (response.Fail)
            {
                throw new ViperException(ErrorCodes.DeviceVerifyFlashSectionFail, string.Format("{0} Verify {1}", _regionName, response.ResponseString));
            }
        }
        /// <summary>
        /// Range boundaries need no work, because every slice call carries its own offsets.
        /// </summary>
        public void EndRange(int[] rangeCrcs){}
        public void EndRange(){}

        public bool Validate(Collection<DriverValidationError> errors)
        {
            return false;
        }
        public virtual bool Test(Collection<DriverValidationError> errors)
        {
            return false;
        }
        public string Get(string msg)
        {
            return null;
        }
        public string Put(string cmd)
        {
            return null;
        }

        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
    }
}
