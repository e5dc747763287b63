/*
 * Programs one security register region. BeginWrite starts BeginWriteData for the slice group at
 * the slice offset plus the stored region offset, and EndWrite waits for completion. Each step
 * throws ViperException with DeviceProgramFlashSectionFail on failure. Unlike the read, verify and
 * blank-check operations, it reports ModifiesDevice as true.
 */
using System;
using AlgoFoundation;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using System.Collections.ObjectModel;
using AlgoApi;
using ViperExceptions;

namespace AlgoXmpXm25
{
    [Serializable]
    public class AlgoXm25SecRegWriteOperation : IConsumeDataV3
    {
        private AlgoXm25AlgorithmSettings _parms;
        private IAlgoFpgaV04 _apiV04;
        /// <summary>
        /// Write command supplied by AlgoXm25SecurityRegister. It is separate from the read command
        /// the other region operations share.
        /// </summary>
        private readonly SQspiCommandParameters _writeCommand;
        private readonly uint _memOffset;
        private readonly string _regionName;

        public string Name
        {
            get { return string.Format("Program {0}", _regionName); }
        }

        public bool Optional { get { return true; } }

        private bool enabled = true;
        public bool Enabled { get { return enabled; } set { enabled = value; } }

        public bool ModifiesDevice { get { return true; } }

        public long SliceSize
        {
            get { return _parms.OtpPageSize; }
        }

        public AlgoXm25SecRegWriteOperation(IAlgoFpgaV04 apiV04,
                               AlgoXm25AlgorithmSettings parameters,
                               SQspiCommandParameters writeCommand, string regionName, uint memOffset)
        {
            _parms = parameters;
            _apiV04 = apiV04;
            _writeCommand = writeCommand;
            _regionName = regionName;
            // Integer division by 256 drops the remainder. For example, 0x1080 becomes 0x10.
            _memOffset = memOffset / 256;
            enabled = true;
        }

        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
        }

        public void BeginWrite(IMultiSlice slice)
        {
            // Passes the slice count, OtpPageSize as page size and length, and the shifted start.
            // The failure message prints that shifted address.
            spiApiResponse response = _apiV04.BeginWriteData(_writeCommand, slice.NumberOfSlices, _parms.OtpPageSize, slice.SliceOffset + _memOffset, _parms.OtpPageSize);

            if (response.Fail)
            {
                throw new ViperException(ErrorCodes.DeviceProgramFlashSectionFail, string.Format("{0} Program - Address: {1} - {2}", _regionName, slice.SliceOffset + _memOffset, response.ResponseString));
            }
        }

        public void EndWrite(IMultiSlice slice)
        {
            // Wait for the write to complete.
            spiApiResponse response = _apiV04.EndVerifyData(9000);
            if (response.Fail)
            {
                // Adds ResponseValue as eight hex digits; for example, a value of 42 prints
                // Status:0x0000002A.
                throw new ViperException(ErrorCodes.DeviceProgramFlashSectionFail, string.Format("{0} Program {1} - Status:0x{2:X8}", _regionName, response.ResponseString, response.ResponseValue));
            }
        }

        public void EndRange(){}
        /// <summary>
        /// Nothing to close per range, because each slice group is begun and ended on its own.
        /// </summary>
        public void EndRange(int[] rangeCrcs){}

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
