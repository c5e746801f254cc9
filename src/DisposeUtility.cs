/*
 * Extension that disposes any non-null object and swallows every exception its Dispose throws, so
 * cleanup never fails the caller.
 */
namespace ZenlaNia.Citavi.DbServer.Setup
{
  using System;

  public static class DisposeUtility
  {
    #region Methods

    public static void SafeDispose(this IDisposable disposeable)
    {
      try
      {
        if (disposeable != null)
          disposeable.Dispose();
      }
      catch (Exception)
      {
      }
      finally
      {
        disposeable = null;
      }
    }

    #endregion

  }
}
