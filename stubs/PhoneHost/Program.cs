// Stands in for the phone, on a console: prints the screen, reads one command a line (a file can be piped in).
using PhoneHost;

using var d = new Driver { Interactive = true };
try
{
    d.Start();
    Console.Write(d.Screen());
    string line;
    while (!d.Closed && (line = Console.ReadLine()) != null)
    {
        try { Console.Write(d.Exec(line)); }
        catch (Exception e) when (e is ArgumentException or InvalidOperationException { InnerException: null } or FormatException or FileNotFoundException or TimeoutException)
        {
            Console.WriteLine("?? " + e.Message);
        }
    }
    if (d.Closed) Console.Write(d.Screen().Split("== ")[0]);
}
catch (Exception e)
{
    Console.WriteLine("!! " + e.Message + "\n" + (e.InnerException ?? e));
    return 1;
}
return 0;
