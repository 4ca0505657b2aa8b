// The stand-in phone's console: the phone's folder is the first argument; each line of standard
// input is a command (tap NAME, type NAME TEXT, pick N, answer TEXT, sleep, resume, quit).
using System;
using System.Threading;

namespace Phone
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Phone FOLDER");
                return 2;
            }
            var phone = new Phone(args[0]);
            phone.Start();
            string line;
            while (!phone.Stopped && (line = Console.ReadLine()) != null)
            {
                if (string.IsNullOrWhiteSpace(line))
                    continue;
                try
                {
                    phone.Run(line.Trim());
                }
                catch (Exception e)
                {
                    phone.Print("!! " + e.Message);
                }
            }
            // Like a phone, it keeps running until it is told to quit.
            while (!phone.Stopped)
                Thread.Sleep(200);
            return 0;
        }
    }
}
