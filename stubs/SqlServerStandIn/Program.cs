// A stand-in for Microsoft SQL Server, for running this project here (no SQL Server runs on these
// machines). It listens on 127.0.0.1, speaks the part of TDS 7.4 that Mono's System.Data.SqlClient
// uses (Tds.cs), and hands every statement to SQLite after translating the project's T-SQL (TSql.cs).
// Each db/<catalog>.sql script (followed by any db/<catalog>.<part>.sql, in name order) becomes a
// fresh in-memory SQLite database at every start. The LOGIN7 database name (Initial Catalog) picks
// the catalog; "master" or none means bwp_portal.
//
//   dotnet stubs/SqlServerStandIn/bin/Release/net10.0/SqlServerStandIn.dll [--port 14330] [--scripts db]
//
// It prints "listening on 127.0.0.1:PORT" once the catalogs are loaded and it accepts connections.
using System.Net;
using System.Net.Sockets;
using SqlServerStandIn;

int port = 14330;
string scripts = null;
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--port") port = int.Parse(args[i + 1]);
    else if (args[i] == "--scripts") scripts = args[i + 1];
    else { Console.Error.WriteLine($"unknown option {args[i]}; usage: --port N --scripts DIR"); return 2; }
}
// default: db/ in the current folder, else db/ of the repository this program was built in
scripts ??= Directory.Exists("db") ? "db" : Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../db"));
if (!Directory.Exists(scripts)) { Console.Error.WriteLine($"scripts folder {scripts} not found"); return 2; }

// db/<catalog>.sql first, then any db/<catalog>.<part>.sql (e.g. the procedures) in name order
var catalogs = new Dictionary<string, Catalog>(StringComparer.OrdinalIgnoreCase);
var files = Directory.GetFiles(scripts, "*.sql")
    .Select(f => (file: f, name: Path.GetFileName(f)[..Path.GetFileName(f).IndexOf('.')]))
    .OrderBy(x => x.name, StringComparer.Ordinal).ThenBy(x => Path.GetFileName(x.file).Length > x.name.Length + 4).ThenBy(x => x.file, StringComparer.Ordinal);
foreach (var (file, name) in files)
{
    if (!catalogs.TryGetValue(name, out var cat)) catalogs[name] = cat = Catalog.Open(name);
    var batches = TSql.SplitGo(File.ReadAllText(file));
    for (int b = 0; b < batches.Count; b++)
    {
        try { new Executor(cat, new NoResults()).RunBatch(batches[b]); }
        catch (SqlError e)
        {
            Console.Error.WriteLine($"{file}: batch {b + 1}: error {e.Number}: {e.Message}");
            return 1;
        }
    }
    Console.WriteLine($"catalog {cat.Name}: {file} ({batches.Count} batches, {cat.Procs.Count} procedures so far)");
}

Catalog Find(string db) =>
    catalogs.TryGetValue(string.IsNullOrEmpty(db) || db.Equals("master", StringComparison.OrdinalIgnoreCase) ? "bwp_portal" : db, out var c) ? c : null;

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"listening on 127.0.0.1:{port}");
int spid = 50;
while (true)
{
    var client = listener.AcceptTcpClient();
    client.NoDelay = true;
    var session = new Session(client, Find, Interlocked.Increment(ref spid));
    new Thread(session.Run) { IsBackground = true }.Start();
}
