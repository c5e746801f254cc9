/*
 * Setup choices and results: the instance name, used to build the connection string and to find
 * sqlservr.exe, plus flags and error text for installation and firewall steps.
 */
namespace ZenlaNia.Citavi.DbServer.Setup
{
  public class SetupParameters
  {
    #region Properties

    public string InstanceName { get; set; }
    public bool IsSetupInstallationAllowed { get; set; }
    public bool IsSetupInstallationSuccesed { get; set; }
    public bool IsFirewallConfigServiceAllowed { get; set; }
    public bool IsFirewallConfigServiceSuccessed { get; set; }
    public string ErrorDataSetupInstallation { get; set; }
    public string ErrorDataFirewallConfiguration { get; set; }

    #endregion
  }
}
