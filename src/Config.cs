/*
 * Loads program settings into static fields: the type's static initializer builds the one Config
 * instance, whose constructor sets defaults and then calls LoadConfig to override them from a file
 * of key: value lines. The file is ralsatec.ini unless the first command-line argument names
 * another. After parsing, LoadConfig requires the backend host and port and derives the backend
 * SOAP endpoint URLs from them. Any exception while loading, and a missing host or port, prints a
 * message and ends the process with exit code 2.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace RalsaTec
{
    /// <summary>
    /// Static settings filled once by the private constructor, which sets defaults first and then
    /// lets ralsatec.ini override them.
    /// </summary>
    public class Config
    {
        public static int AllowUnsecureLogon;
        /// <summary>
        /// Static initializers run in textual order, so this null is assigned before the instance
        /// initializer below runs LoadConfig, and it cannot wipe out a proxy read from the file.
        /// </summary>
        public static EKWebProxy HTTPProxy = null;
        public static string AutomaticShutdown;
        public static string EasyLogonUsername;
        public static string EasyLogonPassword;
        public static string SystemName;
        public static string GoogleKey;
        public static string Interface;
        public static string BackendHostname;
        public static string BackendPortNumber;
        public static string BackendEarlProxy;
        public static string BackendSessionProxy;
        public static string BackendDocumentProxy;
        public static string BackendObjectProxy;
        public static string BackendMessagingProxy;
        public static string BackendTestProxy;
        public static int MaxConcurrentSoapRequests;
        public static int TelnetPort;
        /// <summary>
        /// Stays 0 unless the file sets it; the constructor gives it no default, just as the string
        /// fields stay null when their key is absent.
        /// </summary>
        public static int DebugPort;
        public static int ExtendedLogging;
        public static int MonitorCpu;
        public static int SoapTimeout;
        public static int IdleTimeout;
        public static string UserCreationUsername;
        public static string UserCreationPassword;

        private Config()
        {
            Config.AllowUnsecureLogon = 0;
            Config.Interface = "0.0.0.0";
            Config.MaxConcurrentSoapRequests = 10;
            Config.TelnetPort = 23;
            Config.SystemName = "<ange ett systemnamn i ralsatec.ini>";
            Config.ExtendedLogging = 0;
            Config.MonitorCpu = 0;
            Config.SoapTimeout = 30000; // Time in milliseconds
            Config.IdleTimeout = 120; // session timeout
            // Runs after the defaults above, so any key present in the file replaces its default
            // and absent keys keep it.
            Config.LoadConfig();
        }

        /// <summary>
        /// Creating the instance here runs the constructor, and with it the file load, during type
        /// initialization, before the first use of any static field of Config.
        /// </summary>
        private static Config instance = new Config();
        
        /// <summary>
        /// Get the singleton instance for the configuration. The 
        /// configuration will be defined when getting this instance the first time.
        /// </summary>
        /// <returns></returns>
        public static RalsaTec.Config getInstance()
        {
            return instance;
        }

        /// <summary>
        /// Public and callable again, but only the constructor sets defaults, so a second call
        /// keeps values from earlier runs for every key the file no longer lists.
        /// </summary>
        public static void LoadConfig()
        {
            string filename = "ralsatec.ini";
            
            // Override filename if argument is given
            string[] args = Environment.GetCommandLineArgs();
            if (args != null && args.Length > 1 && args[1] != "")
            {
                filename = args[1];
            }
     
            // Printed without a newline; Done. completes the line on success, and the catch block
            // starts a new line before its error output.
            Console.Write("Loading configuration from " + filename + "...");
            try
            {
                // A missing or unreadable file throws here and lands in the catch block, which
                // exits the process.
                FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
                TextReader tr = new StreamReader(fs);
                while (tr.Peek() > -1)
                {
                    string readin = tr.ReadLine().Trim();
                    // Skips blank lines, lines starting with ; or #, and lines whose first colon
                    // is missing or at position 0, which would leave an empty name.
                    if (readin != "" && !readin.StartsWith(";") && !readin.StartsWith("#") &&
                        readin.IndexOf(":") > 0)
                    {
                        string Name = readin.Substring(0, readin.IndexOf(":")).ToLower();
                        string Value = readin.Remove(0, readin.IndexOf(":") + 1).Trim();
                        // A key that appears twice keeps the value from its last line, since each
                        // match simply assigns.
                        switch (Name)
                        {
                            case "systemname":
                                Config.SystemName = Value;
                                break;
                            case "googlekey":
                                Config.GoogleKey = Value;
                                break;
                            case "interface":
                                Config.Interface = Value;
                                break;
                            case "backendhostname":
                                Config.BackendHostname = Value;
                                break;
                            case "backendportnumber":
                                Config.BackendPortNumber = Value;
                                break;
                            case "maxconcurrentsoaprequests":
                                // Convert.ToInt32 throws FormatException for non-numeric or empty
                                // text and OverflowException beyond the int range; both end the
                                // program through the catch block.
                                Config.MaxConcurrentSoapRequests = Convert.ToInt32(Value);
                                break;
                            case "extendedlogging":
                                Config.ExtendedLogging = Convert.ToInt32(Value);
                                break;
                            case "monitorcpu":
                                Config.MonitorCpu = Convert.ToInt32(Value);
                                break;
                            case "idletimeout":
                                Config.IdleTimeout = Convert.ToInt32(Value);
                                break;
                            case "soaptimeout":
                                // The file gives seconds and the field holds milliseconds:
                                // soaptimeout: 45 stores 45000.
                                Config.SoapTimeout = 1000 * Convert.ToInt32(Value); // Convert from seconds to ms
                                break;
                            case "telnetport":
                                Config.TelnetPort = Convert.ToInt32(Value);
                                break;
                            case "debugport":
                                Config.DebugPort = Convert.ToInt32(Value);
                                break;
                            case "automaticshutdown":
                                Config.AutomaticShutdown = Value;
                                break;
                            case "httpproxy":
                                // The proxy is built from the value at once, so a malformed
                                // address throws here and stops the program through the catch
                                // block.
                                Config.HTTPProxy = new EKWebProxy(Value);
                                break;
                            case "easylogonusername":
                                Config.EasyLogonUsername = Value;
                                break;
                            case "easylogonpassword":
                                Config.EasyLogonPassword = Value;
                                break;
                            case "usercreationusername":
                                Config.UserCreationUsername = Value;
                                break;
                            case "usercreationpassword":
                                Config.UserCreationPassword = Value;
                                break;
                            case "allowunsecurelogon":
                                Config.AllowUnsecureLogon = Convert.ToInt32(Value);
                                break;
                            default:
                                Console.WriteLine("Unknown config name: " + Name);
                                break;
                        }
                    }
                }
                tr.Close();
                // Checked after the whole file is read, so the two keys may appear in any order or
                // position.
                if (Config.BackendHostname == null || Config.BackendHostname.Length <= 0 ||
                    Config.BackendPortNumber == null || Config.BackendPortNumber.Length <= 0)
                {
                    Console.WriteLine("Fel: BackendHostname och BackendPortNumber måste vara satta i ralsatec.ini, avslutar programmet");
                    System.Environment.Exit(2);
                }
                Config.BackendEarlProxy = "http://" + Config.BackendHostname + ":" + Config.BackendPortNumber + "/soap/dbe/earl";
                Config.BackendSessionProxy = "http://" + Config.BackendHostname + ":" + Config.BackendPortNumber + "/soap/dbe/session";
                Config.BackendDocumentProxy = "http://" + Config.BackendHostname + ":" + Config.BackendPortNumber + "/soap/dbe/document";
                Config.BackendMessagingProxy = "http://" + Config.BackendHostname + ":" + Config.BackendPortNumber + "/soap/messaging";
                Config.BackendObjectProxy = "http://" + Config.BackendHostname + ":" + Config.BackendPortNumber + "/soap/dbe/object";
                Config.BackendTestProxy = "http://" + Config.BackendHostname + ":" + Config.BackendPortNumber + "/soap/urn:test";
            }
            catch (Exception e)
            {
                Console.WriteLine("");
                Console.WriteLine("Exception reading ralsatec.ini: {0}", e.Message);
                Console.WriteLine("Stacktrace: {0}", e.StackTrace);
                System.Environment.Exit(2);
            }
            Console.WriteLine("Done.");
        }

    }

    public class EKWebProxy : WebProxy
    {
        private Uri uri;

        /// <summary>
        /// The base WebProxy and this constructor both parse the same string, so an invalid address
        /// throws before the field is set.
        /// </summary>
        public EKWebProxy(string uri)
            : base(uri)
        {
            this.uri = new System.Uri(uri);
        }

        #region IWebProxy Members

        private System.Uri GetProxy()
        {
            return this.uri;
        }

        private bool IsByPassed(Uri uri)
        {
            return false;
        }

        #endregion
    }
}
