/*
 * Reads one security register region into the caller's slice buffer. BeginRange must run before
 * Read, because it stores the region whose SliceSizeBytes Read passes on, plus the start offset
 * Read logs. Read issues a single ReadData for every slice in the group, starting at the slice
 * offset plus the stored region offset. It then resets the command interface.
 */
using System;
using DataIO.Viper.DriverInterface.Driver;
using System.Collections.ObjectModel;
using AlgoApi;
using DataIO.Logger;
using AlgoFoundation;

namespace AlgoXmpXm25
{
    [Serializable]
    public class AlgoXm25SecRegReadOperation : IProduceDataV3
    {
        private IAlgoFpgaV04 _apiV04;
        private AlgoXm25AlgorithmSettings _parms;
        /// <summary>
        /// Set only by BeginRange. Read dereferences it, so calling Read first throws
        /// NullReferenceException.
        /// </summary>
        private IMemoryRegion _currentRegion;
        private readonly SQspiCommandParameters _readCommand;
        private readonly uint _memOffset;
        private readonly string _regionName;
        /// <summary>
        /// Starts at OtpPageSize and backs SliceSize, which callers may change. Read itself uses
        /// OtpPageSize and the region's SliceSizeBytes instead.
        /// </summary>
        private long _pageSize;
        /// <summary>
        /// Byte offset of the range start, used only in Read's log line. For example, index 2 with
        /// 256-byte pages gives 0x200.
        /// </summary>
        private uint _startOffset;
        public bool Optional { get { return true; } }

        public bool Enabled { get; set; }

        public string Name
        {
            get { return string.Format("Read {0}", _regionName); }
        }

        public bool ModifiesDevice { get { return false; } }

        public AlgoXm25SecRegReadOperation(IAlgoFpgaV04 apiV04, AlgoXm25AlgorithmSettings parameters,
                                 SQspiCommandParameters readCommand, string regionName, uint memOffset)
        {
            _apiV04 = apiV04;
            _parms = parameters;
            _pageSize = _parms.OtpPageSize;
            _readCommand = readCommand;
            _regionName = regionName;
            // Integer division by 256, as in the other security register operations. For example,
            // 0x2000 becomes 0x20.
            _memOffset = memOffset / 256;
            Enabled = true;
        }

        public void Read(IMultiSlice dataSlice)
        {
            Logger.Info("   DUT{0}  **** {1} Read Operation **** - Read @ 0x{2:X} - Page Size: 0x{3:X} ", _parms.DutId,
                                _regionName, _startOffset, _parms.OtpPageSize);
            Logger.Info("   DUT{0}  **** {1} Read Operation **** - Length:0x{2:X}, NumOfSlice:0x{3:X}, SliceOffset:{4:X} ", _parms.DutId, _regionName, dataSlice.Length, dataSlice.NumberOfSlices, dataSlice.SliceOffset);

            Logger.Info(string.Format("Reading at 0x{0:X}", dataSlice.SliceOffset + _memOffset));
            // Data goes straight into dataSlice.Data. The start is SliceOffset plus the stored
            // offset, and BusyTimeoutMs is the wait limit.
            _apiV04.ReadData(_readCommand, (uint)dataSlice.SliceOffset + _memOffset, (uint)dataSlice.NumberOfSlices, (uint)_currentRegion.SliceSizeBytes, (uint)_parms.OtpPageSize, dataSlice.Data, (uint)_parms.BusyTimeoutMs);
            // Runs after every read, whatever ReadData returned.
            _apiV04.ResetCommandInterface();
        }

        public void BeginRange(IMemoryRegion region, long startSliceIndex)
        {
            _currentRegion = region;
            _startOffset = (uint)(startSliceIndex * _parms.OtpPageSize);
        }

        public void EndRange()
        {
        }
        public void EndRange(int[] rangeCrcs) { }

        public long SliceSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }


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
