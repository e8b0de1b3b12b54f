// Stand-in for the network time service the game asks for "now": this machine's current time.
using System;

public static class NISTTime
{
    public static DateTime GetTime() { return DateTime.Now; }
}
