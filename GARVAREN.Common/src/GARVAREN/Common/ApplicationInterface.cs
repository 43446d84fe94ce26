namespace GARVAREN.Common
{
    /// <summary>
    /// What an application offers to the tools that share GARVAREN.
    /// </summary>
    public interface ApplicationInterface
    {
        void ReleaseAllLicenses(string applicationName);
    }
}
