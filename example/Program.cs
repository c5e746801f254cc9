/*
 * Runs the setup steps against one SQL Server instance and prints each result. It prints the
 * connection string built from the instance name and searches for sqlservr.exe, printing each path
 * it searches. It then checks the login, disables the sa login and renames it, all through the
 * connection string given as the second argument. On Windows, if the firewall can be configured,
 * it adds a rule for the found sqlservr.exe when no rule for it exists.
 */
namespace ZenlaNia.Citavi.DbServer.Setup.Example
{
  using System;

  /// <summary>
  /// The setup steps in the setup program's order. Arguments: an instance name and a connection
  /// string for that instance.
  /// </summary>
  public static class Program
  {
    #region Helpers

    private class ConsoleProgress : IProgress<string>
    {
      /// <summary>
      /// The search calls this once for each folder or file it reaches, so the console shows how
      /// far it got.
      /// </summary>
      public void Report(string value) { Console.WriteLine($"Searching {value}"); }
    }

    private static void Notify(bool succeeded, string step)
    {
      var notify = succeeded ? NotifyEventArgs.Information($"{step} succeeded.") : NotifyEventArgs.Error($"{step} failed.");
      Console.WriteLine($"{notify.Type}: {notify.Message}");
    }

    #endregion

    #region Methods

    public static void Main(string[] args)
    {
      // Both arguments are needed; with fewer than two, the array index throws before any step
      // runs.
      var parameters = new SetupParameters { InstanceName = args[0] };
      string connectionString = args[1];
      // This string uses Windows login on master and is only printed; the login steps use args[1].
      Console.WriteLine($"Connection string: {SqlServer.CreateConnectionString(parameters)}");

      string sqlservr = SqlServer.SearchApplicationPathOfSqlServer(parameters, new ConsoleProgress());
      Console.WriteLine(sqlservr == null ? "No sqlservr.exe found." : $"Found {sqlservr}");

      Notify(SqlServer.IsRunning(connectionString), "Connecting to the instance");
      // Disabling runs before renaming; in the tests a rename succeeds only once, after which no
      // login has the old name.
      Notify(SqlServer.DisableSALogin(connectionString), "Disabling the sa login");
      Notify(SqlServer.RenameSALogin(connectionString), "Renaming the sa login");

      // By this point the SQL steps have already run, so leaving here skips only the firewall
      // part.
      if (Environment.OSVersion.Platform != PlatformID.Win32NT)
      {
        Console.WriteLine("Windows Firewall is not on this system.");
        return;
      }
      if (!Firewall.CanConfig())
      {
        Console.WriteLine("Windows Firewall cannot be configured.");
        return;
      }
      Console.WriteLine($"Windows Firewall enabled: {Firewall.IsEnabled()}");
      // When no sqlservr.exe was found there is no path for a rule; an existing rule for the path
      // is not added twice.
      if (sqlservr != null && !Firewall.ExistRule(sqlservr))
      {
        Firewall.CreateRule(sqlservr);
        Console.WriteLine($"Firewall rule created for {sqlservr}");
      }
    }

    #endregion
  }
}
