// Stand-in: the phone's console: dotnet run --project stubs/Device -- [DATA FOLDER] [KEY=VALUE preferences...], then one command a line.
using System;
using System.Linq;

namespace Callavio.Device
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Phone phone = new Phone(args.FirstOrDefault(Whr => !Whr.Contains("=")) ?? "data", args.Where(Whr => Whr.Contains("=")).ToArray());
            Console.WriteLine(phone.Screen());
            string line;
            while (phone.Running && (line = Console.ReadLine()) != null)
            {
                Console.WriteLine("> " + line);
                Console.WriteLine(phone.Run(line));
            }
        }
    }
}
