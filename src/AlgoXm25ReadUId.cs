/*
 * Reads an 8-byte unique ID from the device and stores a copy in the shared settings as UniqueId.
 * A failed read, or a reply of any length other than 8, throws ViperException and leaves UniqueId
 * unchanged.
 */
using AlgoApi;
using AlgoFoundation;
using ViperExceptions;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Viper.DriverBase.Driver;
using System;
using System.Collections.ObjectModel;

namespace AlgoXmpXm25
{
    public class AlgoXm25ReadUId : IRun, IOperation
    {
        private IAlgoFpgaV04 _apiV04;
        private AlgoXm25AlgorithmSettings _parms;

        public bool Optional { get { return false; } }

        public string Name
        {
            get { return "Read Unique Device ID"; }
        }

        public bool ModifiesDevice { get { return false; } }

        public bool RunSerial { get { return false; } }

        public bool Enabled { get; set; }

        public AlgoXm25ReadUId(IAlgoFpgaV04 apiV04, AlgoXm25AlgorithmSettings parameter)
        {
            _apiV04 = apiV04;
            _parms = parameter;
        }

        public void Run()
        {
            Logger.Info("Read Unique ID on Device");
            SQspiCommandParameters command = new SQspiCommandParameters("Read Unique ID Number", 0x4B, 1, 1, 1, 0, 0, 32);
            byte[] dat;
            // Requests 8 bytes in one read. The response's Fail flag is checked before dat is
            // used.
            if (_apiV04.ReadDataFifo(command, 0, 1, 8, out dat).Fail)
            {
                throw new ViperException(ErrorCodes.DeviceReadStatusFail, "Read Unique ID Error !!! ");
            }
            // Guards the copy below: a shorter array would make Array.Copy throw, and a longer one
            // would be silently cut to 8 bytes.
            if (dat.Length != 8)
            {
                throw new ViperException(ErrorCodes.DeviceReadStatusFail, string.Format("Read Unique ID Error - Unexpected Unique ID Length - Expected 8, Actual {0}", dat.Length));
            }

            // A new array is assigned each run, so an array obtained from an earlier run is not
            // overwritten.
            _parms.UniqueId = new byte[8];
            Array.Copy(dat, 0, _parms.UniqueId, 0, 8);
        }

        public bool Validate(Collection<DriverValidationError> errors)
        {
            return false;
        }
        public virtual bool Test(Collection<DriverValidationError> errors)
        {
            return false;
        }

        public byte[] GetData(byte[] dat)
        {
            return null;
        }
        public byte[] PutData(byte[] dat)
        {
            return null;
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
