using System.ComponentModel;

namespace AlgoXmpXm25
{
    /// <summary>
    /// The secure job processes of the XM25 drivers; the values match those of
    /// JobProgVerifyProcessXm25RTrustX.
    /// </summary>
    public enum JobProgVerifyProcessXm25
    {
        [Description("Programming, Certificate Provisioning, and Verify")]
        SecureProgramVerify = 4,
        [Description("Serial Programming, Certificate Provisioning, and Verify")]
        SecureProgramVerifySerial = 6
    }
}
