// Stand-in for the stlibs logging library: a plain logger to the console.
using System;

namespace stlibs
{
    public delegate void IInfoEventHandler(string s);

    public class stlibs
    {
        /// <summary>Raised with each info line.</summary>
        public event IInfoEventHandler Wtinfo;

        public void wtdebug(string format, params object[] args)
        {
            Console.WriteLine("DEBUG: " + (args == null || args.Length == 0 ? format : string.Format(format, args)));
        }

        public void wtwarning(string s)
        {
            Console.WriteLine("WARNING: " + s);
        }

        public void wterror(string s)
        {
            Console.Error.WriteLine("ERROR: " + s);
        }

        public void wtinfo(string s)
        {
            Console.WriteLine("INFO: " + s);
            IInfoEventHandler handler = Wtinfo;
            if (handler != null)
            {
                handler(s);
            }
        }
    }
}
