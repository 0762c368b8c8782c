// Starts the stand-in phone and reads a person's commands, one a line, from standard input.
using System;
using Android.App;
using StandInPhone;

var phone = new Phone();
Console.WriteLine(Phone.Help);
Console.Write(phone.Screen());
while (Device.Top != null)
{
    if (!Console.IsInputRedirected) Console.Write("phone> ");
    string line = Console.ReadLine();
    if (line == null || line.Trim() == "quit") break;
    if (line.Trim() == "") continue;
    if (Console.IsInputRedirected) Console.WriteLine("phone> " + line);
    Console.Write(phone.Do(line));
}
