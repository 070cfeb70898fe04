// The host example: plays the phone (or tablet) that runs QuataTix.App on the stand-ins.
// dotnet run --project stubs/Host -- tablet|phone [android|ios]; then commands on standard input (see README).
using System;
using QuataTix.Host;
using Xamarin.Forms;

var idiom = args.Length > 0 ? args[0] : "tablet";
var platform = args.Length > 1 && args[1].ToLowerInvariant() == "ios" ? Device.iOS : Device.Android;
using var phone = Phone.Start(idiom, platform);
Console.WriteLine(phone.Screen());
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
        continue;
    Console.WriteLine();
    Console.WriteLine("> " + line.Trim());
    try
    {
        Console.WriteLine(phone.Do(line));
    }
    catch (Exception e)
    {
        Console.WriteLine("! " + e.Message);
    }
}
