/*
 * Receives commands of the form name#arg1,arg2,...,'login' and runs them one of three ways.
 * RunCommandPsgDev executes a few fixed row edits directly, and RunCommand with type csharp+ calls
 * the same-named public method of AppServices. Otherwise RunCommand wraps the named source file
 * from the csharpdll folder in a template, compiles it with csc and invokes the method by
 * reflection. Load, save and serialize helpers find classes by name in this assembly and exchange
 * DataTables as XML files named from cname and PsgGuid. Messages and connection data go to a host
 * object through reflection unless debug is on.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PsgServer;
using System.Data;
using System.Windows.Forms;
using System.Globalization;
using System.Reflection;
using System.Data.SqlClient;
using System.IO;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Threading;
using System.Data.Odbc;

namespace PsgServer
{
    /// <summary>
    /// Defines a Server class for Csharp-Code in  PostgreSql
    /// </summary>
    public class Server
    {
        #region Static Fields
        /// <summary>
        /// These are static, so they are shared by every Server instance: each constructor resets
        /// the directories, and RunCommand resets the login and guid.
        /// </summary>
        public static string CurrentDirectory = Directory.GetCurrentDirectory();
        public static string SqlDirectory;
        public static string UploadDirectory;
        public static string WorkDirectory;
        public static string PsgGuid = string.Empty;
        public static string loginname = string.Empty;
        #endregion

        #region Instance Fields
        /// <summary>
        /// Ends with a separator so command file names can be appended directly.
        /// </summary>
        public string pathLibrary = Path.Combine(Application.StartupPath, "csharpdll") + Path.DirectorySeparatorChar;

        private string command = string.Empty;
        /// <summary>
        /// Set by InvokeAppServices and combined with PsgGuid to name output files.
        /// </summary>
        public string cname = string.Empty;
        /// <summary>
        /// Lets LoadInternal fall back to DefaultDataTable when no class matches the entity name.
        /// </summary>
        public bool ViewGenerate = true;

        public UserConnection usercon;
        public SqlConnection sqlcon;
        public DefaultDataTable psgDataTable;

        /// <summary>
        /// Host object reached by reflection in smsg, main_connection, accept and getuserprop;
        /// while it is null those calls skip the host.
        /// </summary>
        public object obj = null;
        public object objDebug = null;
        /// <summary>
        /// Returned by main_connection when debug is on or no host is set; RunCommand replaces it
        /// with its mc argument.
        /// </summary>
        public string mainConnection = "Driver={PostgreSQL ODBC Driver(UNICODE)};Server=localhost;Database=elt;Port=5432;Uid=postgres;Pwd=<password>;SSL=No;";
        /// <summary>
        /// When true, smsg, main_connection, accept and getuserprop ignore the host object.
        /// </summary>
        public bool debug = false;
        #endregion

        #region Constructors
        public string Test(string str)
        {
            return str + "modi";
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Server"/> class.
        /// </summary>
        public Server()
        {
            // Must come before new DefaultDataTable(), whose constructor reads Utils.server and
            // that server's sqlcon.
            Utils.server = this;

            sqlcon = new SqlConnection(this);
            psgDataTable = new DefaultDataTable();
            usercon = new UserConnection();

            debug = false;

            PsgServer.Server.CurrentDirectory = Directory.GetCurrentDirectory();
            // The folders sit beside the current directory, e.g. C:\app\bin gives
            // C:\app\bin\..\sql\ for SqlDirectory.
            SqlDirectory = PsgServer.Server.CurrentDirectory + "\\..\\sql\\";
            UploadDirectory = PsgServer.Server.CurrentDirectory + "\\..\\uploads\\";
            WorkDirectory = PsgServer.Server.CurrentDirectory + "\\..\\work_\\";

            // Copies the new UserConnection's host object, which is null at this point.
            obj = usercon.obj;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Server"/> class.
        /// </summary>
        /// <param name="serverCurrentDirectory">The server current directory.</param>
        public Server(string serverCurrentDirectory)
        {
            Utils.server = this;

            sqlcon = new SqlConnection(this);
            psgDataTable = new DefaultDataTable();
            usercon = new UserConnection();

            PsgServer.Server.CurrentDirectory = serverCurrentDirectory;
            debug = false;
            SqlDirectory = PsgServer.Server.CurrentDirectory + "\\..\\sql\\";
            UploadDirectory = PsgServer.Server.CurrentDirectory + "\\..\\uploads\\";
            WorkDirectory = PsgServer.Server.CurrentDirectory + "\\..\\work_\\";
            obj = usercon.obj;
        }

        public Server(bool _debug)
        {
            // Unlike the other constructors this one leaves psgDataTable null, and Utils.server
            // and UploadDirectory keep whatever they held before.
            sqlcon = new SqlConnection(this);
            usercon = new UserConnection();
            debug = _debug;
            PsgServer.Server.CurrentDirectory = Directory.GetCurrentDirectory();
            SqlDirectory = PsgServer.Server.CurrentDirectory + "\\..\\sql\\";
            WorkDirectory = PsgServer.Server.CurrentDirectory + "\\..\\work_\\";

            obj = usercon.obj;
        }
        #endregion

        /// <summary>
        /// Runs one of a few fixed row edits. For example, updatefield#'orders','id',7,'qty',3
        /// builds an update of orders setting qty where id matches, passing 3 and then 7 to
        /// AddValue in the order of the ? marks. Arguments are split on commas, so no value may
        /// contain one, and quotes are stripped from table and column names but kept in values.
        /// Returns OK, the exception text on any failure including too few arguments, or an empty
        /// string for psginsert2 and unknown names.
        /// </summary>
        public string RunCommandPsgDev(string cmd , Object obj)
        {
            string returnvalue = string.Empty;
            string commandPsgDev = cmd.Split('#')[0];

            // debug stays true afterwards, so later smsg and similar calls on this instance no
            // longer reach the host.
            debug = true;
            try
            {
                // Opened once before the switch and closed in finally, whichever branch runs.
                sqlcon.Open();
                switch (commandPsgDev.ToLower())
                {
                    case "deleterecord":
                        {
                            string[] args = cmd.Split('#')[1].Split(',');
                            string tablename = args[0].Replace("'", "");
                            string primaryKey = args[1].Replace("'", "");
                            string keyValue = args[2];
                            sqlcon.cmd.CommandText = string.Format(" delete from {0} where {1} = ? ", SqlConnection.Quote(tablename), SqlConnection.Quote(primaryKey));
                            sqlcon.AddValue(keyValue);
                            sqlcon.cmd.ExecuteNonQuery();
                            returnvalue = "OK";
                        }
                        break;
                    case "updatefield":
                        {
                            string[] args = cmd.Split('#')[1].Split(',');

                            string tablename = args[0].Replace("'", "");
                            string primaryKey = args[1].Replace("'", "");
                            string keyValue = args[2];
                            string field = args[3].Replace("'", "");
                            string fieldValue = args[4];

                            sqlcon.cmd.CommandText = string.Format(" update {0} set {2} = ? where {1} = ? ", SqlConnection.Quote(tablename), SqlConnection.Quote(primaryKey), SqlConnection.Quote(field));
                            sqlcon.AddValue(fieldValue);
                            sqlcon.AddValue(keyValue);
                            sqlcon.cmd.ExecuteNonQuery();
                            returnvalue = "OK";
                        }
                        break;

                    case "insert1":
                        {
                            string[] args = cmd.Split('#')[1].Split(',');

                            string tablename = args[0].Replace("'", "");
                            string primaryKey = args[1].Replace("'", "");
                            string keyValue = args[2];

                            sqlcon.cmd.CommandText = string.Format(" insert into {0} ({1}) values (?) ", SqlConnection.Quote(tablename), SqlConnection.Quote(primaryKey));
                            sqlcon.AddValue(keyValue);
                            sqlcon.cmd.ExecuteNonQuery();
                            returnvalue = "OK";
                        }
                        break;
                    case "psginsert2":
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex) 
            {
                returnvalue = ex.Message;
            }
            finally
            {

                sqlcon.Close();
            }
            return returnvalue;
        }

        /// <summary>
        /// Sets debug before reading main_connection, so the local mainConnection is used. PsgGuid
        /// may still be replaced by RunCommand when the arguments contain '_.
        /// </summary>
        public string RunCommandDev(string cmd, string guid , Object obj)
        {
            debug = true;
            PsgGuid = guid;
            return RunCommand(cmd, TypeCommand.CSharpPlus, CurrentDirectory, main_connection , obj);
        }

        public string RunCommand(string _cmd, string type, string path, string mc , Object _obj)
        {
            
            
            // Keeps the thread's decimal separator, switches to the it-IT culture with custom date
            // patterns, then puts the saved separator back. Dates follow the new patterns while
            // numbers keep their old separator, and the thread keeps this culture after return.
            Utils.NumberDecimalSeparator = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("it-IT");
            System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern = "dd.MM.yyy";
            System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.LongDatePattern = "dd.MM.yyyy hh:mm:ss";

            System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator = Utils.NumberDecimalSeparator;
            Utils.server = this;

            mainConnection = mc;
            // A null _obj keeps the previous host object.
            if (_obj != null)
            {
                usercon.obj = _obj;
                obj = _obj;
            }

            try
            {

                string[] param0 = null;

                if (!string.IsNullOrEmpty(_cmd))
                {
                    // A _cmd without '#' makes the [1] index throw, and the catch below returns
                    // that message.
                    this.command = _cmd.Split('#')[0];
                    string[] param = _cmd.Split('#')[1].Split(',');

                    if (param.Length > 0)
                    {
                        // The last argument is the login name with its first and last characters
                        // (the quotes) cut, e.g. 'user' becomes user. An argument shorter than two
                        // characters throws here.
                        Server.loginname = param[param.Length - 1];
                        Server.loginname = Server.loginname.Substring(1, Server.loginname.Length - 2);
                        // When the argument text contains '_, the form is
                        // name#first,...,'guid','login'. The guid is cut like the login, and
                        // param0 gets the arguments between the first one and the guid. For
                        // example, cmd#a,b,c,'_g','u' gives PsgGuid _g, loginname u and param0 {b,
                        // c}. With three arguments or fewer param0 stays null.
                        if (_cmd.Split('#')[1].Contains("'_"))
                        {
                            Server.PsgGuid = param[param.Length - 2];
                            Server.PsgGuid = Server.PsgGuid.Substring(1, Server.PsgGuid.Length - 2);
                            if (param.Length > 3)
                            {
                                param0 = new string[param.Length - 3];
                                for (int i = 1; i < param.Length - 2; i++)
                                {
                                    param0[i - 1] = param[i];
                                }
                            }

                        }
                        else if (param.Length > 1)
                        {
                            // Without a guid every argument but the login goes to param0, e.g.
                            // cmd#a,b,'u' gives {a, b}. A lone argument leaves param0 null.
                            param0 = new string[param.Length - 1];
                            for (int i = 0; i < param.Length - 1; i++)
                            {
                                param0[i] = param[i];
                            }
                        }
                    }

                    // TypeCommand.CSharpPlus is lowercase, so csharp+ in any letter case goes to
                    // AppServices and skips compiling entirely.
                    if (type.ToLower() == TypeCommand.CSharpPlus)
                    {

                        return InvokeAppServices(command,param0);
                        
                    }
                    

                    // Only a bare file name with a matching .cs in pathLibrary gets past this
                    // check.
                    if (command.IndexOfAny(new char[] { '/', '\\' }) >= 0 || !File.Exists(pathLibrary + String.Format("{0}.cs", command)))
                        return String.Format("Web service '{0}' not exist!", command);

                    // An existing .dll is reused as is, so editing the .cs has no effect until the
                    // .dll is removed.
                    if (!File.Exists(pathLibrary + String.Format("{0}.dll", command)))
                    {
                        FileStream fs_webservice = new FileStream(pathLibrary + String.Format("{0}.cs", command), FileMode.Open);
                        FileStream fs_psgserver = new FileStream(pathLibrary + "psgserver.txt", FileMode.Open);

                        StreamReader sr_webservice = new StreamReader(fs_webservice);
                        string webservice = sr_webservice.ReadToEnd();
                        sr_webservice.Close();

                        StreamReader sr_psgserver = new StreamReader(fs_psgserver);
                        string psgserver = sr_psgserver.ReadToEnd();
                        sr_psgserver.Close();


                        // The source is replaced by the template text with strfile swapped for the
                        // file's previous contents, so after the first build the .cs on disk holds
                        // the wrapped version.
                        File.Delete(pathLibrary + String.Format("{0}.cs", command));

                        StreamWriter sw_webservice = new StreamWriter(pathLibrary + String.Format("{0}.cs", command));
                        sw_webservice.Write(psgserver.Replace("strfile", webservice));
                        sw_webservice.Flush();
                        sw_webservice.Close();

                        // cmd.exe /C runs csc in pathLibrary with a hidden window, building the
                        // command's .dll against psgservices.dll, and the call waits for it to
                        // exit.
                        ProcessStartInfo start = new ProcessStartInfo("cmd.exe", String.Format("/C csc /reference:psgservices.dll /target:library {0}.cs", command));
                        start.WindowStyle = ProcessWindowStyle.Hidden;
                        start.WorkingDirectory = pathLibrary;
                        Process.Start(start).WaitForExit();
                    }
                }

                // While the .dll does not exist yet, compilation is retried with a one-second
                // pause. secondexit running 0 to 5 allows up to six attempts, after which
                // RunMethod is called anyway and returns the load error.
                int secondexit = 0;
                while (!File.Exists(pathLibrary + String.Format("{0}.dll", command)) && secondexit <= 5)
                {
                    ProcessStartInfo start = new ProcessStartInfo("cmd.exe", String.Format("/C csc /reference:psgservices.dll /target:library {0}.cs", command));
                    start.WindowStyle = ProcessWindowStyle.Hidden;
                    start.WorkingDirectory = pathLibrary;
                    Process.Start(start).WaitForExit();

                    Thread.Sleep(1000);
                    secondexit++;
                }
                return RunMethod(pathLibrary + String.Format("{0}.dll", command), command, param0);

            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Loads the assembly and walks its types in order, creating each with its parameterless
        /// constructor before looking for a public method named methodname. The first one found is
        /// called with the whole string array as its single argument, and its result is turned into
        /// a string. A type that can't be created, an overloaded name or a null result ends with
        /// the exception message being returned; no match gives the not-found text.
        /// </summary>
        public string RunMethod(String filename, string methodname, string[] param1)
        {
            // A null array becomes empty so the method still receives one argument.
            if (param1 == null) param1 = new string[0];

            try
            {
                Assembly assembly = System.Reflection.Assembly.LoadFrom(filename);
                Type[] types = assembly.GetTypes();
                for (int i = 0; i < types.Length; i++)
                {
                    Type type = types[i];
                    object classInstance = Activator.CreateInstance(type);
                    
                    System.Reflection.MethodInfo methodinfo = type.GetMethod(methodname);
                    if (methodinfo != null)
                    {
                        return methodinfo.Invoke(classInstance, new object[] { param1 }).ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return string.Format("Command '{0}' not found.", methodname);
        }

        public string InvokeAppServices(string command , object[] param )
        {
            // A null list becomes a one-element array holding null.
            if (param == null) param = new object[1];

            // Create a new instance of the AppServices class
            try
            {
                
                AppServices appServices = new AppServices();
                // Recorded before the lookup, so OutFileName and Result use this name even if the
                // call fails.
                cname = command;
                Type type = typeof(AppServices);
                System.Reflection.MethodInfo methodinfo = type.GetMethod(command);
                if (methodinfo != null)
                {
                    ParameterInfo[] params0 = methodinfo.GetParameters();

                    object[] object_param = new object[params0.Length];

                    

                    // A method with exactly one parameter receives the whole array as that
                    // argument.
                    if (param.Length >= 1 && (params0.Length == 1))
                        return methodinfo.Invoke(appServices, new object[] { param }).ToString();
                    else
                    {
                        // Convert the parameters
                        
                        foreach (ParameterInfo par in params0)
                        {
                            try
                            {
                                // Each parameter takes the entry at its position converted with
                                // Convert.ChangeType, e.g. (int n, string s) with {"3", "x"} gets
                                // 3 and "x". Surplus entries are ignored and absent ones stay
                                // null.
                                if (param.Length > par.Position) 
                                    object_param[par.Position] = Convert.ChangeType(param[par.Position], par.ParameterType);
                            }
                            catch (Exception ex)
                            {
                                // A conversion failure is reported through smsg and its text
                                // returned without calling the method.
                                return smsg(String.Format(" Invalid parameter: {0}. Details: {1} ", par.Name, ex.Message));
                            }
                        }
                        return methodinfo.Invoke(appServices, object_param).ToString();
                    }
                }
                else throw new Exception("Method '" + command + "' not found.");
            }
            catch (Exception ex)
            {
                // An unknown method or a failure inside the call is only reported through smsg;
                // the caller then gets an empty string.
                smsg(ex.Message);
            }

            return string.Empty;
        }

        public void LoadDataTable(Object nameEntity, Object fieldKeyEntity, Object[] param, string connString)
        {
            try
            {
                // Sets the connection string on this server's sqlcon, which the DefaultDataTable
                // created below uses only if Utils.server is this instance.
                sqlcon.connectionString = connString;
                Type[] types = Assembly.GetExecutingAssembly().GetTypes();
                for (int i = 0; i < types.Length; i++)
                {
                    Type type = types[i];
                    // Finds DefaultDataTable case-insensitively among this assembly's types and
                    // calls its Load with OutFileName as the output base.
                    if (type.Name.ToLower() == "defaultdatatable")
                    {
                        object classInstance = Activator.CreateInstance(type);
                        System.Reflection.MethodInfo methodinfo = type.GetMethod("Load");
                        if (methodinfo != null)
                        {
                            try
                            {
                                methodinfo.Invoke(classInstance, new object[] { nameEntity, fieldKeyEntity, param, OutFileName });
                            }
                            catch (Exception ex)
                            {
                                // Invoke wraps exceptions thrown inside Load, so the inner
                                // exception carries the actual message.
                                smsg(ex.InnerException.Message);
                            }
                        }
                        else throw new Exception("Method 'Load' not found.");
                    }
                }
            }
            catch (Exception ex)
            {
                smsg(ex.Message);
            }
        }

        /// <summary>
        /// LoadDataSet and LoadList both pass straight to LoadInternal using the names' text, and
        /// any error goes to smsg.
        /// </summary>
        public void LoadDataSet(Object nameEntity, Object fieldKeyEntity, Object[] param, string connString)
        {
            try
            {
                LoadInternal(nameEntity.ToString(), fieldKeyEntity.ToString(), param, connString);
            }
            catch (Exception ex)
            {
                smsg(ex.Message);
            }
        }

        public void LoadList(Object nameEntity, Object fieldKeyEntity, Object[] param, string connString)
        {
            try
            {
                LoadInternal(nameEntity.ToString(), fieldKeyEntity.ToString(), param, connString);
            }
            catch (Exception ex)
            {
                smsg(ex.Message);
            }
        }

        /// <summary>
        /// Calls Load(param, OutFileName) on every type of this assembly whose name equals
        /// nameEntity ignoring case; a matching type without Load throws. With no such type and
        /// ViewGenerate on, a first argument whose text contains null hands the table name to
        /// DefaultDataTable.Load. For example, customers with param[0] = "null" reaches the 'null'
        /// = ? test there, which matches all rows. Otherwise the Class not found exception goes to
        /// the caller.
        /// </summary>
        public void LoadInternal(string nameEntity, string fieldKeyEntity, Object[] param, string connString)
        {
            sqlcon.connectionString = connString;
            bool isLoad = false;

            Type[] types = Assembly.GetExecutingAssembly().GetTypes();
            for (int i = 0; i < types.Length; i++)
            {
                Type type = types[i];
                if (type.Name.ToLower() == nameEntity.ToLower())
                {
                    isLoad = true;
                    object classInstance = Activator.CreateInstance(type);
                    System.Reflection.MethodInfo methodinfo = type.GetMethod("Load");
                    if (methodinfo != null)
                    {
                        try
                        {
                            methodinfo.Invoke(classInstance, new object[] { param, OutFileName });
                        }
                        catch (Exception ex)
                        {
                            smsg(ex.InnerException.Message);
                        }
                    }
                    else throw new Exception("Method 'Load' not found.");
                }
            }
            if (!isLoad)
            {
                // When ViewGenerate is on, param must be non-null with at least one entry, or this
                // test throws.
                if (ViewGenerate && param[0].ToString().Contains("null"))
                {
                    types = Assembly.GetExecutingAssembly().GetTypes();
                    for (int i = 0; i < types.Length; i++)
                    {
                        Type type = types[i];
                        if (type.Name.ToLower() == "defaultdatatable")
                        {
                            object classInstance = Activator.CreateInstance(type);
                            System.Reflection.MethodInfo methodinfo = type.GetMethod("Load");
                            if (methodinfo != null)
                            {

                                try
                                {
                                    methodinfo.Invoke(classInstance, new object[] { nameEntity, fieldKeyEntity, param, OutFileName });
                                }
                                catch (Exception ex)
                                {
                                    smsg(ex.InnerException.Message);
                                }
                            }
                            else throw new Exception("Method 'Load' not found.");
                        }
                    }
                }
                else throw new Exception("Class '" + nameEntity + "' not found.");
            }
        }

        public void save(Object typeSave, Object nameEntity, Object fileXmlEntity, string connString)
        {
            try
            {
                // 1 saves through DefaultDataTable, and 2 and 3 through the class named
                // nameEntity, which needs a Save taking the file name. Any other number does
                // nothing.
                switch (Convert.ToInt32(typeSave))
                {
                    case 1:
                        SaveInternal("DefaultDataTable", fileXmlEntity.ToString(), connString);
                        break;
                    case 2: // List
                        SaveInternal(nameEntity.ToString(), fileXmlEntity.ToString(), connString);
                        break;
                    case 3:
                        SaveInternal(nameEntity.ToString(), fileXmlEntity.ToString(), connString);
                        break;
                }
            }
            catch (Exception ex)
            {
                smsg(ex.Message);
            }
        }

        /// <summary>
        /// Invokes Save(fileXmlEntity) on every matching type that has one, and does nothing when
        /// no type matches. Exceptions are left to the caller, and those from a Save arrive wrapped
        /// in TargetInvocationException.
        /// </summary>
        public void SaveInternal(string nameEntity, string fileXmlEntity, string connString)
        {
            sqlcon.connectionString = connString;
            Type[] types = Assembly.GetExecutingAssembly().GetTypes();
            for (int i = 0; i < types.Length; i++)
            {
                Type type = types[i];
                if (type.Name.ToLower() == nameEntity.ToLower())
                {
                    object classInstance = Activator.CreateInstance(type);
                    System.Reflection.MethodInfo methodinfo = type.GetMethod("Save");
                    if (methodinfo != null)
                    {
                        methodinfo.Invoke(classInstance, new object[] { fileXmlEntity });
                    }
                }
            }
        }

        /// <summary>
        /// Smsgs the specified MSG.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        /// <returns>System.String.</returns>
        public string smsg(string msg)
        {
            // Returns msg either way, so callers can report and return it in one step, as
            // InvokeAppServices does.
            if (!(this.debug || this.obj == null))
            {
                Type t = this.obj.GetType();
                t.InvokeMember("smsg",
                BindingFlags.GetProperty,
                null, this.obj, new object[] { msg });

            }
            return msg; 
        }

        public string main_connection
        {
            get { if (!(this.debug || this.obj == null))
                    return (string)this.obj.GetType().InvokeMember("main_connection", BindingFlags.GetProperty, null, this.obj, null);
                else
                    return mainConnection;
            }
        }

        /// <summary>
        /// Accepts the specified CMD.
        /// </summary>
        /// <param name="cmd">The CMD.</param>
        /// <returns>System.String.</returns>
        public string accept(string cmd)
        {
            // accept and getuserprop both return an empty string in debug mode or without a host.
            if (!(this.debug || this.obj == null))
            {
                Type t = this.obj.GetType();
                string ret = (string)t.InvokeMember("accept",
                    BindingFlags.GetProperty,
                    null, this.obj, new object[] { cmd });
                return ret; 
            }
            return "";
        }

        public string getuserprop(string loginname, string property)
        {
            if (!(this.debug || this.obj == null))
            {
                Type t = this.obj.GetType();
                return (string)t.InvokeMember("getuserprop",
                    BindingFlags.GetProperty,
                    null, this.obj, new object[] { loginname, property });
            }
            return "";
        }

        public string Result
        {
            get
            {
                // Output base name without the folder, e.g. cname getOrders and PsgGuid _g1 give
                // getOrders_g1.
                return cname + PsgGuid;
            }
        }

        public string OutFileName
        {
            get
            {
                // Full path base for output files, e.g. WorkDirectory plus getOrders_g1; Load
                // appends .xml and .xsd to it.
                string outfilename = string.IsNullOrEmpty(cname) ? PsgGuid : cname + PsgGuid;
                return WorkDirectory + outfilename;
            }
        }

        public static string DecodeFrom64(string encodedData)
        {
            // Invalid Base64 throws FormatException, and bytes above 127 come out as ? under ASCII
            // decoding.
            byte[] encodedDataAsBytes = System.Convert.FromBase64String(encodedData);
            string returnValue = System.Text.Encoding.ASCII.GetString(encodedDataAsBytes);

            return returnValue;
        }
        
        public string LoadDefault(string nameEntity, string fieldKeyEntity, Object[] param)
        {
            // Set first because DefaultDataTable takes its connection from Utils.server.
            Utils.server = this;
            DefaultDataTable def = new DefaultDataTable();
            
            def.Load(nameEntity, fieldKeyEntity, param, OutFileName);
            // Returned even when Load failed, since Load reports errors through smsg instead of
            // throwing.
            return Result;
        }

        #region Serializzo

        public void Serialize(System.Data.DataTable dt, string fileName)
        {
            // Writes the same file pair as DefaultDataTable.Load: a .xsd schema and a .xml body
            // under the given base name.
            dt.WriteXmlSchema(fileName + ".xsd");

            XmlSerializer xmlS = new XmlSerializer(typeof(System.Data.DataTable));
            TextWriter tWriter = new StreamWriter(fileName + ".xml");
            xmlS.Serialize(tWriter, dt);
            tWriter.Close();
        }

        /// <summary>
        /// Writes fileName.xml as given, while Deserialize reads from SqlDirectory, so a file must
        /// be moved there to be read back.
        /// </summary>
        public void Serialize<T>(T t, string fileName)
        {
            XmlSerializer xmlS = new XmlSerializer(typeof(T));
            TextWriter tWriter = new StreamWriter(fileName + ".xml");
            xmlS.Serialize(tWriter, t);
            tWriter.Close();
        }

        public T Deserialize<T>(string fileName)
        {
            XmlSerializer XmlS = new XmlSerializer(typeof(T));
            using (FileStream fs = new FileStream(PsgServer.Server.SqlDirectory + fileName + ".xml", FileMode.Open))
                return (T)XmlS.Deserialize(fs);
        }

        

        #endregion

        #region PSG
        public string PSGSAVECS(object[] param)
        {
            return new AppServices().PSGSAVECS(param);
        }

        #endregion

    }
}
