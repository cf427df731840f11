// A plain stand-in for the uTorrent / BitTorrent client's WebUI. Its copy BitTorrent runs the same.
// Usage: uTorrent PORT USERNAME PASSWORD FILE, FILE holding list=1's rows [hash, status bits, name, size, per mille, downloaded].
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

var rows = JsonNode.Parse(File.ReadAllText(args[3])).AsArray();
var credentials = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(args[1] + ":" + args[2]));
var token = Guid.NewGuid().ToString();
var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{args[0]}/gui/");
listener.Start();
Console.WriteLine("Listening on port " + args[0]);
while (true)
{
    var context = listener.GetContext();
    var query = context.Request.QueryString;
    var body = "";
    if (context.Request.Headers["Authorization"] != credentials)
    {
        context.Response.StatusCode = 401;
    }
    else if (context.Request.Url.AbsolutePath.EndsWith("/token.html"))
    {
        body = $"<html><div id='token' style='display:none;'>{token}</div></html>";
    }
    else if (query["token"] != token)
    {
        context.Response.StatusCode = 400;
    }
    else if (query["list"] == "1")
    {
        body = new JsonObject { ["torrents"] = rows.DeepClone() }.ToJsonString();
    }
    else if (query["action"] == "removedata")
    {
        var row = rows.FirstOrDefault(r => (string)r[0] == query["hash"]);
        if (rows.Remove(row))
        {
            Console.WriteLine(row[2]);
        }
    }
    context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(body));
    context.Response.Close();
}
