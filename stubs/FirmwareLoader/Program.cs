// Stand-in for the maker's firmware loader program: it loads no firmware, it shows the
// communication settings that OneWire Tool started it with and waits for Enter.
using System;

namespace FirmwareLoader
{
    static class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("Firmware loader (stand-in): no firmware is loaded.");
            string[] names = { "Port", "Baud rate", "Parity", "Stop bits", "Slave address" };
            for (int i = 0; i < names.Length; i++)
                Console.WriteLine("{0}: {1}", names[i], i < args.Length ? args[i] : "(not given)");
            Console.WriteLine("Press Enter to return to OneWire Tool.");
            Console.ReadLine();
        }
    }
}
