namespace WopCore.Contracts
{
    /// <summary>
    /// Service of part 003 that gives other components the licence manager.
    /// </summary>
    public interface ILicenseCoreProvider
    {
        ILicenseCoreManager LicenseManager { get; }
    }
}
