/*
 * Defines a security register memory region and attaches its four operations. Program, read and
 * verify go into Operations, and blank check goes into BlankCheckOperation. All four receive the
 * same device API, settings, region name and page offset. Read, verify and blank check share
 * readCommand, while program uses writeCommand.
 */
using System.Collections.Generic;
using AlgoApi;
using DataIO.Viper.DriverBase.Driver;

namespace AlgoXmpXm25
{
    public class AlgoXm25SecurityRegister : MemoryRegionV4
    {
        public AlgoXm25SecurityRegister(string name, long otpPages, IDictionary<string, string> regionFeature,
                        IAlgoFpgaV04 apiV04,
                        AlgoXm25AlgorithmSettings parameters,
                        SQspiCommandParameters readCommand,
                        SQspiCommandParameters writeCommand, uint memPageOffset)
             : base(name, otpPages, parameters.OtpPageSize, 0, 0xFF, parameters.OtpPageSize, false, 0, regionFeature)
        {
            // Operations are added in the order program, read, verify. Each one divides
            // memPageOffset by 256 itself.
            Operations.Add(new AlgoXm25SecRegWriteOperation(apiV04, parameters, writeCommand, name, memPageOffset));
            Operations.Add(new AlgoXm25SecRegReadOperation(apiV04, parameters, readCommand, name, memPageOffset));
            Operations.Add(new AlgoXm25SecRegVerifyOperation(apiV04, parameters, readCommand, name, memPageOffset));
            BlankCheckOperation.Add(new AlgoXm25SecRegBlanckCheckOperation(apiV04, parameters, readCommand, name, memPageOffset));
        }
    }
}
