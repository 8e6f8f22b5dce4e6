// Does Android's part: starts the app's launcher activity and runs the text screen.
using System;
using System.Reflection;

public static class Program
{
    public static int Main(string[] args)
    {
        StandIn.Terminal.Start(Assembly.Load("BraroZo"));
        return StandIn.Terminal.RunConsole(Console.In, Console.Out);
    }
}
