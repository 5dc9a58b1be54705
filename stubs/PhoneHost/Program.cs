// Stand-in for the phone: starts the app and reads the user's commands from standard input, one a
// line, each run on the UI thread once the dispatcher's queue is empty. End of input is quit.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace PhoneHost
{
    public static class Program
    {
        public static void Main()
        {
            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true };

            Phone phone = Phone.Start();
            reader.Start();
            while (true)
            {
                string line;
                while (!lines.TryTake(out line, 20))
                {
                    if (lines.IsCompleted)
                    {
                        phone.Quit();
                        return;
                    }
                    phone.Settle();
                }
                if (!phone.Run(line))
                    return;
            }
        }
    }
}
