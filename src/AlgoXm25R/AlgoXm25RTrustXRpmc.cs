/*
 * Exposes four configurable RPMC private key fields as an IRun/IOperation step, and when run reads
 * the first key's data back from the HSM and writes it to the console. The constructor gives each
 * key property an AES-template key feature, and the SecurityConfigurable attributes make those
 * properties user-editable. Run then resolves PrivateRpmcKey1's handle through the settings' HSM
 * call. Validate, Test and the data exchange methods only return false or null.
 */
using System;
using System.Security.Cryptography;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Viper.DriverInterface.Driver.SpecialFeature;
using AlgoApi;
using System.Collections.ObjectModel;





namespace AlgoXmpXm25.AlgoXm25R
{
    public class AlgoXm25RTrustXRpmc : IRun, IOperation
    {
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        /// <summary>
        /// Settings kept from the constructor; Run reaches the HSM through its Ref.HsmCall.
        /// </summary>
        protected AlgoXm25AlgorithmSettings _params;
        /// <summary>
        /// FPGA API, used only in Run to turn the fetched key bytes into text.
        /// </summary>
        protected IAlgoFpgaV04 _api;

        #region Properties

        [SecurityConfigurable("RPMC Private Key 1", ConfigurationAccess.ReadWrite, "Private Key Data to Initialize RPMC", ConfigurationPresentation.AesKeyEditor)]
        public KeySpecialFeature PrivateRpmcKey1 { get; set; }

        [SecurityConfigurable("RPMC Private Key 2", ConfigurationAccess.ReadWrite, "Private Key Data to Initialize RPMC", ConfigurationPresentation.AesKeyEditor)]
        public KeySpecialFeature PrivateRpmcKey2 { get; set; }

        [SecurityConfigurable("RPMC Private Key 3", ConfigurationAccess.ReadWrite, "Private Key Data to Initialize RPMC", ConfigurationPresentation.AesKeyEditor)]
        public KeySpecialFeature PrivateRpmcKey3 { get; set; }

        [SecurityConfigurable("RPMC Private Key 4", ConfigurationAccess.ReadWrite, "Private Key Data to Initialize RPMC", ConfigurationPresentation.AesKeyEditor)]
        public KeySpecialFeature PrivateRpmcKey4 { get; set; }

        #endregion

        #region IRun Members

        public bool Optional { get { return false; } }

        public string Name { get { return "RPMC Private Key Fields"; } }

        public bool ModifiesDevice { get { return false; } }

        #endregion

        #region IOperation Members

        public bool RunSerial { get { return false; } }

        public bool Enabled { get; set; }

        #endregion

        /// <summary>
        /// Stores the API and settings, then gives each of the four key properties its own new
        /// KeySpecialFeature with identical arguments, all tagged with the AES_KEY_TEMPLATE use
        /// case.
        /// </summary>
        public AlgoXm25RTrustXRpmc(IAlgoFpgaV04 api, AlgoXm25AlgorithmSettings parameters)
        {
            _api = api;
            _params = parameters;
            PrivateRpmcKey1 = new KeySpecialFeature(SecurityDataUser.Application, true) { UseCaseTemplateKey = "AES_KEY_TEMPLATE" };
            PrivateRpmcKey2 = new KeySpecialFeature(SecurityDataUser.Application, true) { UseCaseTemplateKey = "AES_KEY_TEMPLATE" };
            PrivateRpmcKey3 = new KeySpecialFeature(SecurityDataUser.Application, true) { UseCaseTemplateKey = "AES_KEY_TEMPLATE" };
            PrivateRpmcKey4 = new KeySpecialFeature(SecurityDataUser.Application, true) { UseCaseTemplateKey = "AES_KEY_TEMPLATE" };
        }


        public void Run()
        {
            Console.WriteLine("************************** AlgoXm25TrustXRpmc Test **************************");

            Console.WriteLine("AES Key: " + PrivateRpmcKey1.Id);

            // Only the first key is read: its Handle is passed to the HSM to fetch the raw bytes,
            // so Run depends on PrivateRpmcKey1 holding a handle the HSM accepts.
            byte[] aes = _params.Ref.HsmCall.getDataObject(PrivateRpmcKey1.Handle);
            Console.WriteLine("Key: {0}", _api.CreateStringFromBuffer("", aes));
        }



        /// <summary>
        /// Always returns false and adds nothing to errors.
        /// </summary>
        public bool Validate(Collection<DriverValidationError> errors)
        {
            return false;
        }

        public virtual bool Test(Collection<DriverValidationError> errors)
        {
            return false;
        }

        /// <summary>
        /// GetData, PutData, Get and Put return null for any input.
        /// </summary>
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
    }
}
