/*
 * Turns a SetupParameters object into a readable error report for WPF binding, with one section
 * for each setup step that was allowed but did not succeed.
 */
namespace ZenlaNia.Citavi.DbServer.Setup
{
  using System;
  using System.Globalization;
  using System.Text;
  using System.Windows.Data;
  using ZenlaNia.Resources;

  public class ErrorDataToStringConverter : IValueConverter
  {
    #region Methods

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      SetupParameters parameters = value as SetupParameters;
      // Any other value, including null, gives null, so the binding shows nothing.
      if (parameters == null)
        return null;
      var builder = new StringBuilder();

      // Each failed step adds a blank line, its upper-cased heading, another blank line and then
      // its stored error text; when both steps succeeded or were not allowed, the result is an
      // empty string.
      if (parameters.IsSetupInstallationAllowed && !parameters.IsSetupInstallationSuccesed)
      {
        builder.AppendLine();
        builder.AppendLine(DbServerManager.DbServerManager_Setup_MsSQLInstallation.ToUpper());
        builder.AppendLine();
        builder.AppendLine(parameters.ErrorDataSetupInstallation);
      }

      if (parameters.IsFirewallConfigServiceAllowed && !parameters.IsFirewallConfigServiceSuccessed)
      {
        builder.AppendLine();
        builder.AppendLine(DbServerManager.DbServerManager_Setup_MsWindowsFirewallConfig.ToUpper());
        builder.AppendLine();
        builder.AppendLine(parameters.ErrorDataFirewallConfiguration);
      }

      return builder.ToString();
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // The converter only supports binding from source to target; converting back always throws.
      throw new NotImplementedException();
    }

    #endregion

  }
}
