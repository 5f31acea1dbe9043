// Stand-in for the common paths library.
using System.IO;

namespace Intel.SSR.Common.Paths
{
    public static class Paths
    {
        public static string CurrentDirectory
        {
            get { return Directory.GetCurrentDirectory(); }
        }
    }
}
