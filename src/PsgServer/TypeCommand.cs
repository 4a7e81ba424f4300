/*
 * Holds the two command-type strings; RunCommand compares the lowercased type with CSharpPlus.
 */
namespace PsgServer
{
    public class TypeCommand
    {
        public static string CSharp = "csharp";
        public static string CSharpPlus = "csharp+";

        public TypeCommand()
        {
        }
    }
}
