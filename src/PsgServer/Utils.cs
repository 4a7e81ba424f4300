/*
 * Static fields holding a shared server and a decimal separator.
 */
namespace PsgServer
{
    public class Utils
    {
        public static Server server;
        public static string NumberDecimalSeparator;
    }
}
