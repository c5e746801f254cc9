/*
 * Wraps the Windows Firewall COM API. It creates the firewall manager and policy objects from the
 * identifiers in FirewallProgIds and reports whether both could be created. It also reads whether
 * the firewall is on for the current profile, and adds or looks up an inbound allow rule for a
 * program path. Each method creates fresh COM objects, so no state is kept between calls.
 */
using NetFwTypeLib;
using System;
using System.Linq;
namespace ZenlaNia.Citavi.DbServer.Setup
{
  public static class Firewall
  {
    #region Methods

    public static INetFwMgr GetManager()
    {
      return Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid(FirewallProgIds.NetFwMgr))) as INetFwMgr;
    }

    public static INetFwPolicy2 GetPolicy()
    {
      return Activator.CreateInstance(Type.GetTypeFromProgID(FirewallProgIds.FwPolicy2)) as INetFwPolicy2;
    }

    /// <summary>
    /// Allows inbound traffic for the given executable on every interface, from every address and
    /// over any protocol. It does not look for an existing rule, so a second call adds a duplicate;
    /// ExistRule can be checked first.
    /// </summary>
    public static void CreateRule(string applicationName)
    {
      Type objType = Type.GetTypeFromProgID(FirewallProgIds.FwRule);
      var fwRule = Activator.CreateInstance(objType) as INetFwRule;
      var fwPolicy2 = GetPolicy();

      fwRule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
      fwRule.ApplicationName = applicationName;
      fwRule.Direction = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
      fwRule.EdgeTraversal = false;
      fwRule.Enabled = true;
      fwRule.InterfaceTypes = "All";
      fwRule.LocalAddresses = "*";
      fwRule.Name = "Microsoft SQL Server Express for Citavi";
      fwRule.Profiles = 3; // domain and private
      fwRule.Protocol = 256; // 256=any
      fwRule.RemoteAddresses = "*";
      fwPolicy2.Rules.Add(fwRule);
    }

    public static bool CanConfig()
    {
      var manager = GetManager();
      var policy = GetPolicy();
      return manager != null && policy != null;
    }
    
    public static bool IsEnabled()
    {
      var manager = GetManager();
      
      if (manager == null)
        return false;

      // Only the firewall state of the currently active profile is reported, not the state of
      // every profile.
      return manager.LocalPolicy.CurrentProfile.FirewallEnabled;
    }

    public static bool ExistRule(string applicationName)
    {
      var policy = GetPolicy();

      if (policy == null)
        return false;

      if (policy.Rules.Count == 0)
        return false;

      // Rules are matched only by their application path, ignoring case; rules with no application
      // name are skipped.
      return policy.Rules
        .Cast<INetFwRule>()
        .Where(rule => rule != null && !String.IsNullOrEmpty(rule.ApplicationName))
        .Select(rule => rule.ApplicationName)
        .ToList()
        .Any(name => name.Equals(applicationName, StringComparison.OrdinalIgnoreCase));
    }

    #endregion
  }
}
