// Stand-in, on loopback, for the SF traceability platform API and the MOM service, which can't be
// had here. The platform part checks each upload's signature with the appkey it holds for the appid;
// the MOM part keeps the traces posted to it. It prints each request it gets.
// Start: dotnet run --project stubs/SfServer -- http://127.0.0.1:5080/ APPID=APPKEY [APPID=APPKEY ...]
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Web;

public static class SfStandIn
{
    public static readonly List<string> Requests = new List<string>();
    public static readonly List<NameValueCollection> Traces = new List<NameValueCollection>();
    private static Dictionary<string, string> appkeys;

    public static void Main(string[] args)
    {
        Start(args[0], args.Skip(1).Select(a => a.Split('=', 2)).ToDictionary(p => p[0], p => p[1]));
        Console.WriteLine("listening on " + args[0]);
        Thread.Sleep(Timeout.Infinite);
    }

    public static void Start(string url, Dictionary<string, string> keys)
    {
        appkeys = keys;
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        new Thread(() => { while (true) Serve(listener.GetContext()); }) { IsBackground = true }.Start();
    }

    private static void Serve(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        string body = new StreamReader(request.InputStream).ReadToEnd();
        string line = string.Format("{0} {1} appid={2} hash={3} {4}", request.HttpMethod, request.Url.AbsolutePath, request.Headers["appid"], request.Headers["hash"], body);
        Console.WriteLine(line);
        Requests.Add(line);
        string reply = "not found";
        context.Response.StatusCode = 404;
        if (request.HttpMethod == "POST" && request.Url.AbsolutePath == "/hostpital/addPrescriptionHash")
        {
            context.Response.StatusCode = 200;
            reply = AddPrescriptionHash(request.Headers["appid"], request.Headers["hash"], body);
        }
        else if (request.HttpMethod == "POST" && request.Url.AbsolutePath == "/api/v1/product/traces")
        {
            NameValueCollection trace = HttpUtility.ParseQueryString(body);
            if (string.IsNullOrEmpty(trace["data_hash"]))
            {
                context.Response.StatusCode = 400;
                reply = "no data_hash";
            }
            else
            {
                context.Response.StatusCode = 200;
                reply = "ok";
                Traces.Add(trace);
                Console.WriteLine("MOM trace: data_hash={0} clinic_id={1} gtins={2}", trace["data_hash"], trace["clinic_id"], trace["gtins"]);
            }
        }
        byte[] bytes = Encoding.UTF8.GetBytes(reply);
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    private static string AddPrescriptionHash(string appid, string hash, string body)
    {
        Dictionary<string, string> post;
        try
        {
            post = JsonSerializer.Deserialize<Dictionary<string, string>>(body) ?? new Dictionary<string, string>();
        }
        catch (JsonException)
        {
            // A body that is not JSON of strings counts as one with no fields.
            post = new Dictionary<string, string>();
        }
        string missing = new[] { "enterpriseCode", "prescriptionNo", "eventTime", "hostpitalID", "dataHash" }
            .FirstOrDefault(f => !post.TryGetValue(f, out string v) || string.IsNullOrEmpty(v));
        string error = null;
        if (appid == null || !appkeys.ContainsKey(appid))
        {
            error = "unknown appid " + appid;
        }
        else if (missing != null)
        {
            error = "missing field " + missing;
        }
        else if (!string.Equals(hash, Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(appkeys[appid] + "," + post["dataHash"]))), StringComparison.OrdinalIgnoreCase))
        {
            error = "wrong hash";
        }
        return JsonSerializer.Serialize(new { status = error == null ? "200" : "400", isOk = error == null, data = error == null ? post["dataHash"] : null, errMsg = error });
    }
}
