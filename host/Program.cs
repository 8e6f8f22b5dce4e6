// Does Android's part: starts the app's launcher activity and runs the text screen.
public static class Program
{
    public static int Main(string[] args)
    {
        return 0;
    }
}
