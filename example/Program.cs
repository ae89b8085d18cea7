using System;
using System.Text;

namespace TeldeRen.Example
{
    /// <summary>
    /// Does the calling program's part: TeldeRen.Example PRODUCT VERSION BITNESS TOGGLE [HOST].
    /// PRODUCT and VERSION go to StepInitialize as null-terminated 8-bit strings in the system's
    /// default code page; HOST, when given, replaces LSIHOST before the other steps run in order.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static unsafe void Main(string[] args)
        {
            byte[] product = Encoding.Default.GetBytes(args[0] + "\0");
            byte[] version = Encoding.Default.GetBytes(args[1] + "\0");
            TeldeRenClass teldeRen = new TeldeRenClass();

            fixed (byte* productBytes = product, versionBytes = version)
            {
                teldeRen.StepInitialize(Convert.ToInt32(args[3]), (sbyte*)productBytes, (sbyte*)versionBytes,
                                        Convert.ToInt32(args[2]));
            }

            if (args.Length > 4)
                teldeRen.LSIHOST = args[4];

            teldeRen.StepRegistry();
            teldeRen.StepReadVersionRelease();
            teldeRen.StepCompareMessage();
        }
    }
}
