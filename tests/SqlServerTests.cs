/*
 * Tests the SqlServer helpers against the stub TDS server, which each test starts on a free
 * loopback port with a setup login and an sa login. Other tests check the sqlservr.exe search
 * against a fake folder tree in a fresh temp working directory. The login tests open real
 * SqlClient connections, so stub state such as a disabled or renamed sa is seen by the next call.
 */
namespace ZenlaNia.Citavi.DbServer.Setup.Tests
{
  using System;
  using System.Collections.Generic;
  using System.Data.SqlClient;
  using System.IO;
  using System.Net;
  using System.Net.Sockets;
  using SqlServerStub;
  using Xunit;

  /// <summary>
  /// Search changes Environment.CurrentDirectory for the whole process, so tests running in
  /// parallel would see each other's directories.
  /// </summary>
  [CollectionDefinition("WorkingDirectory", DisableParallelization = true)]
  public class WorkingDirectoryCollection { }

  [Collection("WorkingDirectory")]
  public class SqlServerTests
  {
    #region Helpers

    private class ListProgress : List<string>, IProgress<string>
    {
      public void Report(string value) { Add(value); }
    }

    /// <summary>
    /// For example, ("C:\Program Files", "MSSQL15.CITAVI") gives C:\Program Files, Microsoft SQL
    /// Server, MSSQL15.CITAVI, MSSQL, Binn joined with the platform's separator.
    /// </summary>
    private static string Binn(string root, string folder)
    {
      return Path.Combine(root, "Microsoft SQL Server", folder, "MSSQL", "Binn");
    }

    private static string Search(string instance, ListProgress progress, params string[] binns)
    {
      string previous = Environment.CurrentDirectory;
      string temp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
      Directory.CreateDirectory(temp);
      // Binn paths that are not rooted, as C: names are not on Unix, resolve against this
      // directory, so each run gets its own tree and the finally block removes it.
      Environment.CurrentDirectory = temp;
      try
      {
        foreach (var binn in binns)
        {
          Directory.CreateDirectory(binn);
          // An empty file is enough, so the search depends only on the file being there.
          File.WriteAllText(Path.Combine(binn, "sqlservr.exe"), "");
        }
        return SqlServer.SearchApplicationPathOfSqlServer(new SetupParameters { InstanceName = instance }, progress);
      }
      finally
      {
        Environment.CurrentDirectory = previous;
        Directory.Delete(temp, true);
      }
    }

    private static string Login(int port, string user, string password)
    {
      // Pooling=false makes each call log in again, so a login disabled a moment ago fails at once
      // instead of reusing an open connection. The short timeout keeps the closed-port case quick.
      return $"Data Source=127.0.0.1,{port};User ID={user};Password={password};Pooling=false;Connect Timeout=2";
    }

    private static Server StartServer()
    {
      // Port 0 lets the system pick a free port, which the Port property reads back.
      var server = new Server(0, new[] { "setup:setup-pw", "sa:sa-pw" });
      server.Start();
      return server;
    }

    #endregion

    #region Tests

    [Fact]
    public void IsRunningNeedsAListenerAndAGoodLogin()
    {
      int port = StartServer().Port;
      // Binding and stopping a listener yields a port that was just free and now has no listener.
      var listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      int closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
      listener.Stop();

      Assert.True(SqlServer.IsRunning(Login(port, "setup", "setup-pw")));
      Assert.False(SqlServer.IsRunning(Login(port, "setup", "wrong")));
      Assert.False(SqlServer.IsRunning(Login(closedPort, "setup", "setup-pw")));
    }

    [Fact]
    public void SaIsDisabledThenRenamedOnce()
    {
      int port = StartServer().Port;
      string setup = Login(port, "setup", "setup-pw");

      Assert.True(SqlServer.IsRunning(Login(port, "sa", "sa-pw")));
      Assert.True(SqlServer.DisableSALogin(setup));
      Assert.False(SqlServer.IsRunning(Login(port, "sa", "sa-pw")));
      Assert.True(SqlServer.RenameSALogin(setup));
      // The stub removed the old name on the first rename, so the second finds no such login and
      // the call returns false instead of throwing.
      Assert.False(SqlServer.RenameSALogin(setup));
    }

    [Fact]
    public void CreateConnectionStringUsesWindowsLoginOnMaster()
    {
      var builder = new SqlConnectionStringBuilder(
        SqlServer.CreateConnectionString(new SetupParameters { InstanceName = "CITAVI" }));

      Assert.Equal(Environment.MachineName + @"\CITAVI", builder.DataSource);
      Assert.True(builder.IntegratedSecurity);
      Assert.Equal("master", builder.InitialCatalog);
    }

    [Fact]
    public void SearchPrefersProgramFilesOverX86()
    {
      string x64 = Binn(@"C:\Program Files", "MSSQL15.CITAVI");
      string x86 = Binn(@"C:\Program Files (x86)", "MSSQL15.CITAVI");
      var progress = new ListProgress();

      Assert.Equal(Path.Combine(x64, "sqlservr.exe"), Search("CITAVI", progress, x64, x86));
      // The search reports the Microsoft SQL Server folder, then the instance folder, then the
      // file, and never reaches the x86 tree.
      Assert.Equal(new[] {
        Path.Combine(@"C:\Program Files", "Microsoft SQL Server"),
        Path.Combine(@"C:\Program Files", "Microsoft SQL Server", "MSSQL15.CITAVI"),
        Path.Combine(x64, "sqlservr.exe") }, progress);
      // With only the x86 tree present, the search falls back to it.
      Assert.Equal(Path.Combine(x86, "sqlservr.exe"), Search("CITAVI", new ListProgress(), x86));
    }

    [Fact]
    public void SearchGivesNullWithoutSqlservrOrMssqlFolder()
    {
      var progress = new ListProgress();

      Assert.Null(Search("CITAVI", progress));
      // Two reports still arrive even though nothing exists.
      Assert.Equal(2, progress.Count);
      // A folder named OTHER.CITAVI is not accepted even though it holds sqlservr.exe.
      Assert.Null(Search("CITAVI", new ListProgress(), Binn(@"C:\Program Files", "OTHER.CITAVI")));
    }

    #endregion
  }
}
