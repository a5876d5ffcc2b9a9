// Starts the stand-in phone: `dotnet run --project stubs/Phone -- [--data DIR] [--pref KEY=VALUE]...`, then one command a line.
string? data = null;
var preferences = new List<(string, string)>();
for (var i = 0; i < args.Length - 1; i++)
{
    if (args[i] == "--data") data = args[++i];
    else if (args[i] == "--pref" && args[++i].Split('=', 2) is [var key, var value]) preferences.Add((key, value));
}

var phone = new StandIn.Phone(data, preferences);
Console.Write(phone.Screen());
while (Console.ReadLine() is { } line && line.Trim() != "quit")
{
    if (line.Trim().Length == 0) continue;
    Console.WriteLine("> " + line);
    Console.Write(phone.Run(line));
}
