/*
 * COM identifiers used by Firewall: two ProgIDs for the policy and rule objects and a CLSID for
 * the manager.
 */
namespace ZenlaNia.Citavi.DbServer.Setup
{
  public static class FirewallProgIds
  {
    #region Properties

    public static string FwPolicy2 { get { return "HNetCfg.FwPolicy2"; } }
    public static string FwRule { get { return "HNetCfg.FwRule"; } }
    public static string NetFwMgr { get { return "{304CE942-6E39-40D8-943A-B913C40C9CD4}"; } }

    #endregion
  }
}
