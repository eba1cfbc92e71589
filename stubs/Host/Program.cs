// Stand-in for the phone and its Xamarin.Forms platform: the console program; starts the app and reads commands from standard input.
using System;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var phone = new Phone(Console.Out);
            phone.Start();
            string line;
            while (!phone.Quit && (line = Console.ReadLine()) != null)
            {
                Console.Out.WriteLine("> " + line.Trim());
                phone.Run(line);
            }
            Console.Out.Flush();
            return 0;
        }
    }
}
