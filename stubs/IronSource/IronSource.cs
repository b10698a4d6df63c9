// Stand-in for the IronSource ads SDK agent: calls are only recorded, in a public list.
using System.Collections.Generic;

public class IronSource
{
    static readonly IronSource agent = new IronSource();

    public static readonly List<string> Calls = new List<string>();

    public static IronSource Agent
    {
        get { return agent; }
    }

    public void validateIntegration()
    {
        Calls.Add("validateIntegration");
    }
}
