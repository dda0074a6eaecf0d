using System;
using System.IO;
using System.Security;
using System.Security.Permissions;
using System.AddIn.Hosting;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Reflection;

using RalbeBexCommon.Properties;

namespace RalbeBexCommon
{
    /// <summary>
    /// Helps log and report unhandled exceptions, including those from plug-in components.
    /// </summary>
    public class UnhandledExceptionHelper
    {
        /// <summary>
        /// Log an exception with source information.
        /// </summary>
        /// <param name="exception">The exception to log.</param>
        public static void LogException(Exception exception)
        {
            string source = string.Empty;
            string location = string.Empty;

            try
            {
                source = Assembly.GetCallingAssembly().FullName;
                location = Assembly.GetCallingAssembly().Location;
            }
            catch (Exception)
            {
                return;
            }

            string sourceInformation = string.Format("SOURCE: {0}\r\nLOCATION: {1}\r\n\r\n", source, location);
            LogException(sourceInformation, exception);
        }

        /// <summary>
        /// Log an exception raised by a plug-in component.
        /// </summary>
        /// <param name="plugInToken">The <see cref="System.AddIn.Hosting.AddInToken"/> for the source plug-in.</param>
        /// <param name="exception">The exception to log.</param>
        public static void LogException(AddInToken plugInToken, Exception exception)
        {
            string sourceInformation = string.Format("SOURCE: {0} ({1})\r\nLOCATION: {2}\r\nVERSION: {3}\r\n\r\n",
                plugInToken.Name, plugInToken.AddInFullName, plugInToken.AssemblyName, plugInToken.Version);
            LogException(sourceInformation, exception);
        }

        /// <summary>
        /// Enable logging of unhandled exceptions that originate from a given plug-in.
        /// </summary>
        /// <param name="plugIn">The plug-in from which unhandled exceptions are to be logged.</param>
        public static void LogUnhandledExceptions(object plugIn)
        {
            if (plugIn == null)
            {
                return;
            }

            // Get the add-in controller for the plug-in.
            AddInController plugInController = AddInController.GetAddInController(plugIn);
            // Get the token for the plug-in.
            AddInToken plugInToken = plugInController.Token;
            // Get the domain for the plug-in.
            AppDomain plugInDomain = plugInController.AppDomain;
            // Add a handler for unhandled exceptions in the plug-in domain, once.
            plugInDomain.UnhandledException -= PlugInDomain_UnhandledException;
            plugInDomain.UnhandledException += PlugInDomain_UnhandledException;

            // Add this domain to the plug-in domain dictionary.
            s_plugInDomains[plugInDomain] = plugInToken;
        }

        static string s_logFilename = "Exceptions.log";
        static string s_tokensFilename = "UnreliablePlugIns.tokens";

        /// <summary>
        /// Maps plug-in AppDomain instances to the AddInToken instance they came from.
        /// </summary>
        static Dictionary<AppDomain, AddInToken> s_plugInDomains = new Dictionary<AppDomain, AddInToken>();

        //object for lock the log file
        static object _LockFileObject = new object();

        static void LogException(string source, Exception exception)
        {
            StringBuilder logMessageBuilder = new StringBuilder();
            try
            {
                // Append the log separator bar and timestamp.
                logMessageBuilder.Append("------------------------------ BEGIN LOG ENTRY ---------------------------------\r\n\r\n");
                logMessageBuilder.AppendFormat("{0}\r\n\r\n", DateTime.Now.ToString());

                // Append the source information
                logMessageBuilder.Append(source);

                // Append the exception information
                logMessageBuilder.AppendFormat(Resources.ExceptionDetails + "\r\n{0} (type {1})\r\n\r\n",
                    exception.Message, exception.GetType().ToString());

                logMessageBuilder.AppendFormat(Resources.ExceptionDetails + "\r\n{0}\r\n\r\n{1}\r\n\r\n",
                    exception, exception.StackTrace);

                // Append the log separator bar.
                logMessageBuilder.Append("------------------------------- END LOG ENTRY ----------------------------------\r\n\r\n");
            }
            catch (Exception)
            {
                return;
            }

            // Append the exception information to the log.file
            StreamWriter exceptionLogFile = null;

            lock (_LockFileObject)
            {
                try
                {
                    exceptionLogFile = new StreamWriter(s_logFilename, true);
                    if (exceptionLogFile.BaseStream.Length == 0)
                    {
                        exceptionLogFile.WriteLine(Resources.NewLogFileMsg1 + Resources.NewLogFileMsg2);
                    }
                    exceptionLogFile.Write(logMessageBuilder.ToString());
                }
                catch (Exception)
                {
                }
                finally
                {
                    if (exceptionLogFile != null)
                    {
                        exceptionLogFile.Close();
                    }
                    exceptionLogFile = null;
                }
            }
        }

        /// <summary>
        /// Exception handler for plug-in domains.
        /// </summary>
        /// <param name="sender">The <see cref="System.AppDomain"/> from which the exception originated.</param>
        /// <param name="e">Event data that wraps the exception.</param>
        static void PlugInDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Determine the domain from which the exception came.
            AppDomain source = sender as AppDomain;
            AddInToken sourceToken = null;
            if (s_plugInDomains.TryGetValue(source, out sourceToken))
            {
                // Add this plug-in to the list of unreliable plug-ins
                AddTokenToUnreliableList(sourceToken);
            }

            Exception exception = (Exception)e.ExceptionObject;

            if (sourceToken != null)
            {
                LogException(sourceToken, exception);
            }
            else
            {
                LogException(exception);
            }
        }

        /// <summary>
        /// Adds the token for a plug-in to the unreliable list maintained on disk.
        /// </summary>
        /// <param name="sourceToken">The <see cref="AddInToken"/> for a plug-in.</param>
        static void AddTokenToUnreliableList(AddInToken sourceToken)
        {
            List<AddInToken> tokens = GetUnreliableTokens();

            // Don't add duplicates.
            if (!tokens.Contains(sourceToken))
            {
                tokens.Add(sourceToken);
                WriteUnreliableTokens(tokens);
            }
        }

        static List<AddInToken> GetUnreliableTokens()
        {
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Binder = new UnreliableTokensBinder();
            List<AddInToken> tokens;

            // Determine whether the tokens file already exists. If so, read from it.
            if (File.Exists(s_tokensFilename))
            {
                // If there's a problem retrieving the tokens from disk, create a new list.
                try
                {
                    using (FileStream tokensFile = File.OpenRead(s_tokensFilename))
                    {
                        tokens = (List<AddInToken>)formatter.Deserialize(tokensFile);
                    }
                }
                catch (Exception)
                {
                    tokens = new List<AddInToken>();
                }
            }
            else
            {
                // If the file doesn't exist, default to an empty list.
                return new List<AddInToken>();
            }

            return tokens;
        }

        static void WriteUnreliableTokens(List<AddInToken> tokens)
        {
            try
            {
                BinaryFormatter formatter = new BinaryFormatter();
                using (FileStream tokensFile = File.OpenWrite(s_tokensFilename))
                {
                    formatter.Serialize(tokensFile, tokens);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Limits the types read from the tokens file to those a list of plug-in tokens is made of.
        /// </summary>
        sealed class UnreliableTokensBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(Assembly.CreateQualifiedName(assemblyName, typeName), false);
                if (type == null || !IsAllowedType(type))
                {
                    throw new SerializationException("Unexpected type in plug-in tokens file: " + typeName);
                }
                return type;
            }

            static bool IsAllowedType(Type type)
            {
                if (type.IsArray)
                {
                    return IsAllowedType(type.GetElementType());
                }
                if (type.IsGenericType)
                {
                    foreach (Type argument in type.GetGenericArguments())
                    {
                        if (!IsAllowedType(argument))
                        {
                            return false;
                        }
                    }
                }

                string assembly = type.Assembly.GetName().Name;
                if (assembly == "System.AddIn")
                {
                    return true;
                }
                if (assembly != "mscorlib" || typeof(Delegate).IsAssignableFrom(type))
                {
                    return false;
                }
                return type.IsPrimitive || type.IsEnum || type == typeof(string)
                    || (type.IsValueType && type.Namespace == "System")
                    || type.Namespace == "System.Collections"
                    || type.Namespace == "System.Collections.Generic"
                    || type.Namespace == "System.Collections.ObjectModel";
            }
        }

    }
}
