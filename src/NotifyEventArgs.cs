/*
 * Event data that carries a notification kind and message text, with factory helpers for error and
 * information notifications.
 */
namespace ZenlaNia.Citavi.DbServer.Setup
{
  using System;
  public class NotifyEventArgs : EventArgs
  {
    #region ctor
    /// <summary>
    /// Every public constructor chains here, so Message starts as an empty string rather than null
    /// when no message is given.
    /// </summary>
    private NotifyEventArgs()
    {
      Type = NotifyType.None;
      Message = String.Empty;
    }
    public NotifyEventArgs(NotifyType notifyType) : this() { Type = notifyType; }
    public NotifyEventArgs(NotifyType notifyType, String message) : this(notifyType) { Message = message; }
    #endregion
    #region Properties
    public String Message { get; private set; }
    public NotifyType Type { get; private set; }
    /// <summary>
    /// Each access returns a new instance with type None and an empty message.
    /// </summary>
    public static NotifyEventArgs Empty { get { return new NotifyEventArgs(); } }
    #endregion
    #region Methods
    public static NotifyEventArgs Error(string message) { return new NotifyEventArgs(NotifyType.Error, message); }
    public static NotifyEventArgs Information(string message) { return new NotifyEventArgs(NotifyType.Information, message); }
    #endregion
  }
}
