/*
 * Carries the status register default, mask and OTP bit arrays, plus a back-reference to the
 * owning AlgoXm25 that operations read through Ref.
 */
namespace AlgoXmpXm25
{
    using AlgoDioBase;
    using DataIO.Viper.DriverInterface.Driver;
    using Newtonsoft.Json;

    public class AlgoXm25AlgorithmSettings : StdSpiAlgorithmSettings
    {
        public AlgoXm25AlgorithmSettings(AlgoXm25 classRef)
        {
            Ref = classRef;
        }

        public AlgoXm25 Ref;
        public byte[] StatusRegisterDefaultValue;
        public byte[] StatusRegisterMask;
        public byte[] Xm25StatusRegisterOtpBits;
    }
}
