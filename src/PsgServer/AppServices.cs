using System.IO;

namespace PsgServer
{
    /// <summary>
    /// Methods that commands of type csharp+ run by name.
    /// </summary>
    public class AppServices
    {
        /// <summary>
        /// Saves a web service's code: param[0] is its name, param[1] its code in base64.
        /// </summary>
        public string PSGSAVECS(object[] param)
        {
            string name = param[0].ToString();
            name = name.Substring(1, name.Length - 2);
            string code = param[1].ToString();
            code = code.Substring(1, code.Length - 2);

            if (name.IndexOfAny(new char[] { '/', '\\' }) >= 0)
                return "Invalid web service name '" + name + "'.";
            string pathLibrary = Utils.server.pathLibrary;
            File.WriteAllText(pathLibrary + name + ".cs", Server.DecodeFrom64(code));
            File.Delete(pathLibrary + name + ".dll");
            return "OK";
        }
    }
}
