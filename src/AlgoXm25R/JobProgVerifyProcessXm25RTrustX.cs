/*
 * Lists the programming and verification modes a job can run for this device, each with a display
 * description.
 */
using System.ComponentModel;

namespace AlgoXmpXm25.AlgoXm25R
{
    public enum JobProgVerifyProcessXm25RTrustX
    {
        [Description("Programming and Verify")]
        ProgrammingVerify = 0,
        [Description("Verify Only")]
        VerifyOnly = 1,
        /// <summary>
        /// Values are explicit and skip 2 and 3, so each mode keeps a fixed number.
        /// </summary>
        [Description("Programming, Certificate Provisioning, and Verify")]
        SecureProgramVerify = 4,
        [Description("Certificate Provisioning and Verify Only")]
        SecureVerifyOnly = 5,
        [Description("Serial Programming, Certificate Provisioning, and Verify")]
        SecureProgramVerifySerial = 6
    }
}
