// Stand-in for the platform's HTTP back-end servers (see Backend.cs): serves them on this machine, at the
// address or port given (default http://localhost:12150/, the address of quant.exe.config), until Enter.
using System;
using System.Linq;

namespace Server
{
    class Program
    {
        static void Main(string[] args)
        {
            string address = args.Length == 0 ? "http://localhost:12150/" : args[0].All(char.IsDigit) ? "http://localhost:" + args[0] + "/" : args[0];
            using (var backend = new Backend(address))
            {
                Console.WriteLine("Serving " + backend.Address + " (ServerAddress of quant.exe.config); Enter stops.");
                Console.ReadLine();
            }
        }
    }
}
