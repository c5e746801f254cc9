/*
 * Kinds of setup notification; None is the kind of the empty notification.
 */
namespace ZenlaNia.Citavi.DbServer.Setup
{
  public enum NotifyType
  {
    None,
    Information,
    Error
  }
}
