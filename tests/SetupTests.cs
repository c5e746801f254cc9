/*
 * Checks, without a database, that adding pages to a SetupPageCollection links each page back to
 * the collection and that IndexOf matches pages by exact type. It also checks the type and message
 * of each NotifyEventArgs factory, and that SafeDispose neither passes on exceptions nor fails on
 * null.
 */
namespace ZenlaNia.Citavi.DbServer.Setup.Tests
{
  using System;
  using Xunit;

  public class SetupTests
  {
    #region Helpers

    private class FirstPage : PageViewModelBase { }
    private class SecondPage : PageViewModelBase { }
    /// <summary>
    /// A subtype of SecondPage, so the IndexOf test can show that subtypes do not count as a match.
    /// </summary>
    private class DerivedPage : SecondPage { }

    private class ThrowingDisposable : IDisposable
    {
      public void Dispose() { throw new InvalidOperationException(); }
    }

    #endregion

    #region Tests

    [Fact]
    public void PageCollectionLinksPagesAndFindsExactType()
    {
      var pages = new SetupPageCollection();
      var first = new FirstPage();
      var derived = new DerivedPage();
      pages.Add(first);
      pages.Add(derived);
      pages.Add(new SecondPage());

      Assert.Same(pages, first.SetupPages);
      Assert.Same(pages, derived.SetupPages);
      // Index 1 holds a DerivedPage, which is also a SecondPage, yet the answer is 2, so only the
      // exact type matches.
      Assert.Equal(2, pages.IndexOf(typeof(SecondPage)));
      // Every page derives from the base type, but none is exactly it, so the result is -1.
      Assert.Equal(-1, pages.IndexOf(typeof(PageViewModelBase)));
    }

    [Fact]
    public void NotifyEventArgsCarryTypeAndMessage()
    {
      Assert.Equal(NotifyType.Error, NotifyEventArgs.Error("e").Type);
      Assert.Equal("e", NotifyEventArgs.Error("e").Message);
      Assert.Equal(NotifyType.Information, NotifyEventArgs.Information("i").Type);
      Assert.Equal("i", NotifyEventArgs.Information("i").Message);
      Assert.Equal(NotifyType.None, NotifyEventArgs.Empty.Type);
      Assert.Equal(String.Empty, NotifyEventArgs.Empty.Message);
    }

    [Fact]
    public void SafeDisposeSwallowsExceptionsAndIgnoresNull()
    {
      // The test passes only if no exception escapes. The null call works because SafeDispose is
      // an extension method, not an instance call.
      new ThrowingDisposable().SafeDispose();
      ((IDisposable)null).SafeDispose();
    }

    #endregion
  }
}
