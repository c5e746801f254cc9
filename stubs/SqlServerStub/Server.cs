// Stand-in for SQL Server, which cannot be had on these machines: a small TDS server on 127.0.0.1
// with its own table of SQL logins, speaking just enough of the protocol for Mono's managed
// SqlClient. It logs in, and runs ALTER LOGIN <name> DISABLE and ALTER LOGIN <name> WITH NAME.
// Start: SqlServerStub.exe <port> <name:password>...
namespace SqlServerStub
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Net;
  using System.Net.Sockets;
  using System.Text;
  using System.Text.RegularExpressions;
  using System.Threading;

  public class Server
  {
    #region Fields

    private class Login
    {
      public string Password;
      public bool Enabled = true;
    }

    private readonly Dictionary<string, Login> logins = new Dictionary<string, Login>(StringComparer.OrdinalIgnoreCase);
    private readonly TcpListener listener;

    #endregion

    #region ctor

    public Server(int port, IEnumerable<string> logins)
    {
      foreach (var login in logins.Select(l => l.Split(new[] { ':' }, 2)))
        this.logins[login[0]] = new Login { Password = login[1] };
      listener = new TcpListener(IPAddress.Loopback, port);
    }

    #endregion

    #region Properties

    public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

    #endregion

    #region Methods

    public static void Main(string[] args)
    {
      var server = new Server(int.Parse(args[0]), args.Skip(1));
      server.Start();
      Console.WriteLine($"Listening on 127.0.0.1:{server.Port}");
      Thread.Sleep(Timeout.Infinite);
    }

    public void Start()
    {
      listener.Start();
      new Thread(() =>
      {
        while (true)
        {
          var client = listener.AcceptTcpClient();
          new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
      }) { IsBackground = true }.Start();
    }

    private void Serve(TcpClient client)
    {
      using (client)
      {
        var stream = client.GetStream();
        var reader = new BinaryReader(stream);
        try
        {
          for (var message = new MemoryStream(); ; )
          {
            byte[] header = reader.ReadBytes(8);
            if (header.Length < 8)
              return;
            byte[] body = reader.ReadBytes((header[2] << 8 | header[3]) - 8);
            message.Write(body, 0, body.Length);
            if ((header[1] & 1) == 0)
              continue;

            // Only pre-login, login and SQL batch packets get a proper reply. Any other type, such
            // as an RPC request, gets an error token here, where SQL Server would process it.
            byte[] reply = header[0] == 0x12 ? PreLogin()
              : header[0] == 0x10 ? LogIn(message.ToArray())
              : header[0] == 0x01 ? Execute(message.ToArray())
              : Error(0, 16, "Unsupported message.");
            int length = reply.Length + 8;
            stream.Write(new byte[] { 4, 1, (byte)(length >> 8), (byte)length, 0, 0, 1, 0 }, 0, 8);
            stream.Write(reply, 0, reply.Length);
            message.SetLength(0);
          }
        }
        catch (IOException)
        {
        }
      }
    }

    /// <summary>
    /// Options VERSION (at offset 11, 6 bytes) and ENCRYPTION (at 17, 1 byte: 2, not supported),
    /// so that the client sends its login in clear.
    /// </summary>
    private static byte[] PreLogin()
    {
      return new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 15, 0, 0, 0, 0, 0, 2 };
    }

    private byte[] LogIn(byte[] message)
    {
      string user = Field(message, 40, b => b);
      string password = Field(message, 44, b => (byte)((b ^ 0xA5) << 4 | (b ^ 0xA5) >> 4));
      Login login;
      lock (logins)
        if (!logins.TryGetValue(user, out login) || !login.Enabled || login.Password != password)
          return Error(18456, 14, $"Login failed for user '{user}'.");

      // The reply is only a LOGINACK with a fixed server name and version. SQL Server also sends
      // environment-change tokens, such as the current database, and here the database in the
      // connection string is never used.
      return Tokens(0, w => Token(w, 0xAD, t =>
      {
        t.Write((byte)1);
        t.Write(new byte[] { 0x74, 0, 0, 4 });
        Text(t, "SqlServerStub", 1);
        t.Write(new byte[] { 15, 0, 0, 0 });
      }));
    }

    private byte[] Execute(byte[] message)
    {
      int headers = BitConverter.ToInt32(message, 0);
      string sql = Encoding.Unicode.GetString(message, headers, message.Length - headers).Trim();
      // Only these two ALTER LOGIN forms are understood, and no permission is checked. SQL Server
      // runs any batch and requires ALTER ANY LOGIN permission to alter another login.
      var match = Regex.Match(sql, @"^ALTER LOGIN \[?(\w+)\]? (?:(DISABLE)|WITH NAME = \[(.+)\])$", RegexOptions.IgnoreCase);
      if (!match.Success)
        return Error(102, 15, $"Incorrect syntax near '{sql}'.");

      string name = match.Groups[1].Value;
      Login login;
      lock (logins)
      {
        if (!logins.TryGetValue(name, out login))
          return Error(15151, 16, $"Cannot alter the login '{name}', because it does not exist or you do not have permission.");
        if (match.Groups[2].Success)
        {
          login.Enabled = false;
        }
        else
        {
          logins.Remove(name);
          logins[match.Groups[3].Value] = login;
        }
      }
      return Tokens(0, w => { });
    }

    private static string Field(byte[] message, int at, Func<byte, byte> decode)
    {
      int offset = BitConverter.ToUInt16(message, at), length = BitConverter.ToUInt16(message, at + 2);
      return Encoding.Unicode.GetString(message.Skip(offset).Take(2 * length).Select(decode).ToArray());
    }

    private static byte[] Error(int number, byte severity, string text)
    {
      return Tokens(2, w => Token(w, 0xAA, t =>
      {
        t.Write(number);
        t.Write((byte)1);
        t.Write(severity);
        Text(t, text, 2);
        Text(t, "SqlServerStub", 1);
        Text(t, "", 1);
        t.Write(0);
      }));
    }

    /// <summary>
    /// The tokens, then DONE with the status (2 = error), cur cmd and an 8-byte row count.
    /// </summary>
    private static byte[] Tokens(ushort status, Action<BinaryWriter> write)
    {
      var stream = new MemoryStream();
      var writer = new BinaryWriter(stream);
      write(writer);
      writer.Write((byte)0xFD);
      writer.Write(status);
      writer.Write((ushort)0);
      writer.Write(0L);
      return stream.ToArray();
    }

    private static void Token(BinaryWriter writer, byte token, Action<BinaryWriter> write)
    {
      var body = new MemoryStream();
      write(new BinaryWriter(body));
      writer.Write(token);
      writer.Write((ushort)body.Length);
      writer.Write(body.ToArray());
    }

    /// <summary>
    /// UTF-16 text behind its length in characters, in one byte (B_VARCHAR) or two (US_VARCHAR).
    /// </summary>
    private static void Text(BinaryWriter writer, string text, int lengthBytes)
    {
      if (lengthBytes == 1)
        writer.Write((byte)text.Length);
      else
        writer.Write((ushort)text.Length);
      writer.Write(Encoding.Unicode.GetBytes(text));
    }

    #endregion
  }
}
