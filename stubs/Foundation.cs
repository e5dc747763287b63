// Stand-in for the host framework's error codes (AlgoFoundation), its exception (ViperExceptions)
// and its logger (DataIO.Logger), which writes to the console.
using System;

namespace AlgoFoundation
{
    /// <summary>
    /// Error codes a driver reports to the host.
    /// </summary>
    public enum ErrorCodes
    {
        ProtocolError,
        DeviceReadStatusFail,
        DeviceProgramFlashSectionFail,
        DeviceReadStatusRegisterFail,
        DeviceVerifyFlashSectionFail,
        DeviceDataBlankCheckFail,
        DeviceEraseFlashSectionFail,
        ProtectedOperation,
        ReadError,
        DataVerifyFailed
    }
}

namespace ViperExceptions
{
    using AlgoFoundation;

    /// <summary>
    /// A driver failure, with its error code.
    /// </summary>
    public class ViperException : Exception
    {
        public ViperException(ErrorCodes errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public ErrorCodes ErrorCode { get; }
    }
}

namespace DataIO.Logger
{
    /// <summary>
    /// Writes log lines to the console.
    /// </summary>
    public class DAIOLogger
    {
        public void Info(string message)
        {
            Console.WriteLine(message);
        }

        public void Info(string format, params object[] args)
        {
            Console.WriteLine(format, args);
        }
    }

    /// <summary>
    /// Hands out loggers.
    /// </summary>
    public static class DAIOLogManager
    {
        public static DAIOLogger GetCurrentClassLogger()
        {
            return new DAIOLogger();
        }
    }
}
