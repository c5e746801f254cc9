// Compile-only stand-in for the interop of the Windows Firewall COM type library, which exists
// only on Windows. It holds just what Firewall.cs uses; nothing implements it, since COM
// activation cannot happen here. On Windows a COM reference to the type library replaces it.
namespace NetFwTypeLib
{
  using System.Collections;

  public enum NET_FW_ACTION_
  {
    NET_FW_ACTION_BLOCK = 0,
    NET_FW_ACTION_ALLOW = 1
  }

  public enum NET_FW_RULE_DIRECTION_
  {
    NET_FW_RULE_DIR_IN = 1,
    NET_FW_RULE_DIR_OUT = 2
  }

  public interface INetFwMgr
  {
    INetFwPolicy LocalPolicy { get; }
  }

  public interface INetFwPolicy
  {
    INetFwProfile CurrentProfile { get; }
  }

  public interface INetFwProfile
  {
    bool FirewallEnabled { get; set; }
  }

  public interface INetFwPolicy2
  {
    INetFwRules Rules { get; }
  }

  public interface INetFwRules : IEnumerable
  {
    int Count { get; }
    void Add(INetFwRule rule);
  }

  public interface INetFwRule
  {
    NET_FW_ACTION_ Action { get; set; }
    string ApplicationName { get; set; }
    NET_FW_RULE_DIRECTION_ Direction { get; set; }
    bool EdgeTraversal { get; set; }
    bool Enabled { get; set; }
    string InterfaceTypes { get; set; }
    string LocalAddresses { get; set; }
    string Name { get; set; }
    int Profiles { get; set; }
    int Protocol { get; set; }
    string RemoteAddresses { get; set; }
  }
}
