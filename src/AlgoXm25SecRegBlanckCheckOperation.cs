/*
 * Blank check for one security register region. RepeatData and RepeatLength describe one
 * OtpPageSize page of 0xFF bytes. For each slice group, BeginWrite starts a device read and
 * compare with BeginVerifyData, and EndWrite waits for the result. Either step throws
 * ViperException with DeviceDataBlankCheckFail on failure. Addresses are slice offsets plus the
 * region's stored offset.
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
    public class AlgoXm25SecRegBlanckCheckOperation : IRepeatDataV3
    {
        private AlgoXm25AlgorithmSettings _parms;
        private IAlgoFpgaV04 _apiV04;
        private readonly SQspiCommandParameters _readCommand;
        private readonly uint _memOffset;
        private readonly string _regionName;

        /// <summary>
        /// One page filled with 255 in the constructor and returned unchanged by RepeatData.
        /// </summary>
        private byte[] buffer;

        public bool Optional { get { return true; } }

        private bool _enabled = true;
        public bool Enabled { get { return _enabled; } set { _enabled = value; } }

        public string Name
        {
            get { return string.Format("BlankCheck {0}", _regionName); }
        }

        public bool ModifiesDevice { get { return false; } }

        public long SliceSize
        {
            get { return _parms.OtpPageSize; }
        }

        public long RepeatLength
        {
            get { return _parms.OtpPageSize; }
            // The setters of RepeatLength and RepeatData discard the value. Both properties
            // therefore always reflect OtpPageSize and the 0xFF buffer.
            set { }
        }

        public byte[] RepeatData
        {
            get
            {
                return buffer;
            }
            set { }
        }

        public AlgoXm25SecRegBlanckCheckOperation(IAlgoFpgaV04 apiV04,
                                    AlgoXm25AlgorithmSettings parameters,
                                    SQspiCommandParameters readCommand, string regionName, uint memOffset)
        {
            _parms = parameters;
            _apiV04 = apiV04;
            _readCommand = readCommand;
            _regionName = regionName;
            // Integer division by 256, added later to each slice offset. Example: 0x1000 and
            // 0x1080 both become 0x10.
            _memOffset = memOffset / 256;
            _enabled = true;

            buffer = new byte[_parms.OtpPageSize];
            for ( int n = 0 ; n < (int)_parms.OtpPageSize ; n++ )
                buffer[n] = 255;
        }

        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
        }

        public void BeginWrite(IMultiSlice slice) 
        {
            // Passes the slice count, OtpPageSize as page and length, and the shifted start. The
            // error message logs slice.SliceOffset alone, without _memOffset.
            spiApiResponse response = _apiV04.BeginVerifyData(_readCommand, slice.NumberOfSlices, _parms.OtpPageSize, SliceSize, slice.SliceOffset + _memOffset, _parms.OtpPageSize);

            if (response.Fail)
            {
                throw new ViperException(ErrorCodes.DeviceDataBlankCheckFail, string.Format("{0} BlankCheck - Page: {1} - {2}", _regionName, slice.SliceOffset, response.ResponseString));
            }
        }

        
        public void EndWrite(IMultiSlice slice)
        {
            // Waits, with timeout argument 9000, for the compare started in BeginWrite.
            spiApiResponse response = _apiV04.EndVerifyData(9000);

            if (response.Fail)
            {
                throw new ViperException(ErrorCodes.DeviceDataBlankCheckFail, string.Format("{0} BlankCheck {1}", _regionName, response.ResponseString));
            }
        }

        public void EndRange(){}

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
    }
}
