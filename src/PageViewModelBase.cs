namespace ZenlaNia.Citavi.DbServer.Setup
{
  /// <summary>
  /// Base of the wizard's page view models; the pages themselves belong to the caller.
  /// </summary>
  public abstract class PageViewModelBase
  {
    #region Properties

    public SetupPageCollection SetupPages { get; set; }

    #endregion
  }
}
