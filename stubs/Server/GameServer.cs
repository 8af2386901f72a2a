// Stand-in for the game's backend (api.example) and its storage bucket (example-bucket): hosting and routes.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public static class GameServer
{
    public static WebApplication Start(int _port, string _dataDir)
    {
        Backend backend = new Backend(Path.GetFullPath(_dataDir));
        backend.Init(Path.Combine(AppContext.BaseDirectory, "data"), DateTime.UtcNow);

        WebApplicationBuilder builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, _port));
        WebApplication app = builder.Build();

        Post(app, backend, "/lup", backend.UploadLevel);
        Post(app, backend, "/rup", backend.UploadReplay);
        Post(app, backend, "/trup", backend.UploadTournamentReplay);
        Post(app, backend, "/lrate", backend.RateLevel);
        Post(app, backend, "/getrating", backend.GetRating);
        Post(app, backend, "/tpos", backend.TournamentPosition);
        Post(app, backend, "/pname", backend.RenamePlayer);
        app.MapGet("/example-bucket/{**key}", (RequestDelegate)(ctx => GetBucketFile(ctx, backend, (string)ctx.Request.RouteValues["key"])));

        app.Start();
        return app;
    }

    static void Post(WebApplication _app, Backend _backend, string _path, Func<IFormCollection, string> _handler)
    {
        _app.MapPost(_path, (RequestDelegate)(async ctx =>
        {
            string reply;
            if (!ctx.Request.HasFormContentType)
                reply = "fail no form data";
            else
            {
                IFormCollection form = await ctx.Request.ReadFormAsync();
                try { lock (_backend) reply = _handler(form); }
                catch (Exception e) when (e is FormatException || e is OverflowException || e is IOException) { reply = "fail bad request: " + e.Message; }
            }
            ctx.Response.ContentType = "text/plain; charset=utf-8";
            await ctx.Response.WriteAsync(reply);
        }));
    }

    static Task GetBucketFile(HttpContext _ctx, Backend _backend, string _key)
    {
        string path = _backend.BucketPath(_key ?? string.Empty);
        if (path == null || !File.Exists(path))
        {
            _ctx.Response.StatusCode = 404;
            _ctx.Response.ContentType = "application/xml";
            // RequestId and HostId are fixed here; real bucket replies carry new ones per request.
            return _ctx.Response.WriteAsync("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<Error><Code>NoSuchKey</Code><Message>The specified key does not exist.</Message><Key>"
                + WebUtility.HtmlEncode(_key) + "</Key><RequestId>0000000000000000</RequestId><HostId>stand-in</HostId></Error>");
        }
        string ext = Path.GetExtension(path);
        // Picked by extension here; a real bucket sends the type stored with the object.
        _ctx.Response.ContentType = ext == ".jpg" ? "image/jpeg" : ext == ".txt" ? "text/plain" : "application/octet-stream";
        byte[] bytes;
        lock (_backend) bytes = File.ReadAllBytes(path);
        return _ctx.Response.Body.WriteAsync(bytes).AsTask();
    }
}
