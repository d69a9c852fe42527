/*
 * Lists four license check outcomes: not found, not activated, activated, and activated with a
 * mismatch.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Rhino;
using System.Net.Http;
using System.Security.Cryptography;

namespace QuateTia
{
    /// <summary>
    /// License validation result
    /// </summary>
    public enum LicenseValidationResult
    {
        NotFound,
        NotActivated,
        Activated,
        ActivatedMismatch
    }
}
