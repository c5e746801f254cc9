/*
 * Helpers for the local SQL Server instance. They build a Windows-authentication connection string
 * to the master database of a named instance on this machine, test whether that instance accepts
 * connections, and disable or rename the sa login. They also locate the instance's sqlservr.exe
 * under the Program Files folders. The connection methods report any failure as false instead of
 * throwing.
 */
namespace ZenlaNia.Citavi.DbServer.Setup
{
  using System;
  using System.Data.SqlClient;
  using System.IO;
  using System.Linq;

  internal static class SqlServer
  {
    #region Methods

    /// <summary>
    /// True only means that a connection could be opened; a wrong server name, a refused login or
    /// any other exception gives false.
    /// </summary>
    public static bool IsRunning(string connectionString)
    {
      try
      {
        using (var conn = new SqlConnection(connectionString))
        {
          conn.Open();
          conn.Close();
          return true;
        }
      }
      catch (Exception)
      {
      }

      return false;
    }

    /// <summary>
    /// The connecting account must be allowed to alter logins; any failure of the statement gives
    /// false.
    /// </summary>
    public static bool DisableSALogin(string connectionString)
    {
      try
      {
        using (var conn = new SqlConnection(connectionString))
        {
          conn.Open();
          var command = conn.CreateCommand();
          command.CommandText = "ALTER LOGIN sa DISABLE";
          command.ExecuteNonQuery();
          conn.Close();
          return true;
        }
      }
      catch (Exception)
      {
      }

      return false;
    }

    public static bool RenameSALogin(string connectionString)
    {
      try
      {
        using (var conn = new SqlConnection(connectionString))
        {
          conn.Open();
          var command = conn.CreateCommand();
          // After this rename no login called sa exists, so calling DisableSALogin afterwards
          // fails and returns false.
          command.CommandText = "ALTER LOGIN sa WITH NAME = [sa_disabled]";
          command.ExecuteNonQuery();
          conn.Close();
          return true;
        }
      }
      catch (Exception)
      {
      }
      
      return false;
    }

    public static string CreateConnectionString(SetupParameters parameters)
    {
      var sqlConnectionStringBuilder = new SqlConnectionStringBuilder()
      {
        DataSource          = $@"{Environment.MachineName}\{parameters.InstanceName}",
        IntegratedSecurity  = true,
        InitialCatalog      = "master"
      };
      return sqlConnectionStringBuilder.ConnectionString;
    }

    /// <summary>
    /// Searches the 64-bit Program Files folder first and then the x86 one; returns null when
    /// neither contains the executable.
    /// </summary>
    public static string SearchApplicationPathOfSqlServer(SetupParameters parameters, IProgress<string> progress)
    {
      string queryPath = SearchApplication(@"C:\Program Files", parameters.InstanceName, progress);
      if (queryPath != null)
        return queryPath;

      queryPath = SearchApplication(@"C:\Program Files (x86)", parameters.InstanceName, progress);
      if (queryPath != null)
        return queryPath;

      return null;
    }
    private static string SearchApplication(string rootPath, string instanceName, IProgress<string> progress)
    {
      var sqlServerRootPath = Path.Combine(rootPath, "Microsoft SQL Server");
      // Every path that is checked is reported to progress, so progress must not be null.
      progress.Report(sqlServerRootPath);

      if (Directory.Exists(sqlServerRootPath))
      {
        // Keeps folders whose names end in a dot plus the instance name. The root path and
        // separator are cut off, and the first folder whose name starts with mssql, ignoring case,
        // is taken, such as MSSQL15.CITAVI. Other folders with the same suffix are skipped.
        string[] directories = Directory.EnumerateDirectories(sqlServerRootPath, $"*.{instanceName}").ToArray();
        var mssqlDirectoryPath = directories.FirstOrDefault(x => x.Substring(sqlServerRootPath.Length + 1).ToLower().StartsWith("mssql"));
        if (mssqlDirectoryPath == null)
          return null;
        progress.Report(mssqlDirectoryPath);

        var sqlservrPath = Path.Combine(mssqlDirectoryPath, "MSSQL", "Binn", "sqlservr.exe");
        progress.Report(sqlservrPath);
        if (File.Exists(sqlservrPath))
          return sqlservrPath;
      }

      return null;
    }

    #endregion
  }
}
