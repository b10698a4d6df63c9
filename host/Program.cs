// The start (host); filled in by the host issue.
public static class Program
{
    public static int Main(string[] args)
    {
        return 0;
    }
}
