// Stand-in for the host's HSM (hardware security module): a store of data objects by handle. The
// host puts a key in and hands its handle to the driver.
using System.Collections.Generic;

namespace AlgoDioBase
{
    /// <summary>
    /// The driver's access to the HSM's data objects.
    /// </summary>
    public class AlgoHsmCall
    {
        private readonly Dictionary<ulong, byte[]> _dataObjects = new Dictionary<ulong, byte[]>();

        public AlgoHsmCall(BaseAlgo algo)
        {
        }

        /// <summary>
        /// Stores a data object and returns its new handle.
        /// </summary>
        public ulong createDataObject(byte[] value)
        {
            ulong handle = (ulong)_dataObjects.Count + 1;
            _dataObjects[handle] = value;
            return handle;
        }

        /// <summary>
        /// The data object with this handle; an unknown handle throws KeyNotFoundException.
        /// </summary>
        public byte[] getDataObject(ulong handle)
        {
            return _dataObjects[handle];
        }
    }
}
