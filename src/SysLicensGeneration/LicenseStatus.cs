namespace SysLicensGeneration
{
    /// <summary>
    /// What LicenseDetails.IsFullVersion finds at a launch.
    /// </summary>
    public enum LicenseStatus
    {
        ValidLicense,
        InvalidLicense,
        UnableToUpdateLicensFile,
        DemoVersion,
        FullVersion,
        LicenseExpired,
        DemoVersionExpired,
        FullVersionExpired
    }
}
