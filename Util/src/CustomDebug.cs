/*
 * Reads the shared Config.DEBUG flag on each call to gate debug messages.
 */
namespace Util
{
    public class CustomDebug
    {
        public static void ShowDebugMessage(string message)
        {
            if (Config.DEBUG == true)
            {
            }
        }
    }
}
