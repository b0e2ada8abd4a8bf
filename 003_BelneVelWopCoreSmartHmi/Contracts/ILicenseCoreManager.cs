namespace WopCore.Contracts
{
    /// <summary>
    /// Licence state of the installed options; null when the option is unknown or not checked yet.
    /// </summary>
    public interface ILicenseCoreManager
    {
        bool? LicenseOptionOk(string optionName);

        bool? IsLicenseRequired(string optionName);
    }
}
