/*
 * Ordered list of setup page view models in which each added page gets a reference back to the
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenlaNia.Citavi.DbServer.Setup
{
  public class SetupPageCollection : List<PageViewModelBase>
  {

    #region Methods

    public void Add(PageViewModelBase setupPageViewModel)
    {
      base.Add(setupPageViewModel);
      setupPageViewModel.SetupPages = this;
    }

    /// <summary>
    /// Matches the exact runtime type, not subclasses, and returns -1 when no page has that type.
    /// </summary>
    public int IndexOf(Type type)
    {
      PageViewModelBase setupPageViewModel = this.FirstOrDefault(p => p.GetType() == type);
      if (setupPageViewModel != null)
      {
        return IndexOf(setupPageViewModel);
      }

      return -1;
    }

    #endregion

  }
}
