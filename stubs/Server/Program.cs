// Stand-in for the game's backend and storage bucket: `dotnet run --project stubs/Server -- --port P --data DIR`.
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;

static class Program
{
    public static void Main(string[] _args)
    {
        int port = 5080;
        string data = "serverdata";
        for (int i = 0; i + 1 < _args.Length; i += 2)
        {
            if (_args[i] == "--port") port = int.Parse(_args[i + 1]);
            else if (_args[i] == "--data") data = _args[i + 1];
        }
        WebApplication app = GameServer.Start(port, data);
        Console.WriteLine("Server stand-in on http://127.0.0.1:" + port + ", data in " + System.IO.Path.GetFullPath(data));
        app.WaitForShutdown();
    }
}
