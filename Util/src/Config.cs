/*
 * Holds process-wide mutable static switches, and CustomDebug reads DEBUG on each call.
 */
namespace Util
{
    public class Config
    {
        public static bool DEBUG = true;
        public static bool USE_MEMFILE = true;
    }
}
