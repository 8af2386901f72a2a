// The start: `dotnet run --project host` builds the scene and plays it with typed input lines on stdin.
using System;

public static class Program
{
    public static int Main(string[] _args)
    {
        GameHost host = GameHost.Start();
        Console.WriteLine("Ready. Commands: tap X Y | drag X1 Y1 X2 Y2 [frames] | pinch X Y D1 D2 [frames] | press PATH METHOD [ARG] | type PATH TEXT | wait FRAMES | screen | quit");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim() == "quit")
            {
                break;
            }
            try
            {
                string output = host.Execute(line);
                if (output.Length > 0)
                {
                    Console.WriteLine(output);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
            }
        }
        host.Quit();
        return 0;
    }
}
