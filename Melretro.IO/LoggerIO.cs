/*
 * A logging facade: the single LoggerIO created for the static field finds, by reflection, the
 * first concrete ILogger type other than itself among the loaded assemblies, reads that type's
 * public static Instance property, and forwards every Warn, Info, Verbose, Debug and Error call to
 * it. When no such type exists or the lookup throws, the wrapped logger is null and every call
 * does nothing, so callers can log through Instance without checking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Melretro.IO
{
    public class LoggerIO : ILogger
    {
        private ILogger instance;
        /// <summary>
        /// The constructor's call to chargeInstance runs before this assignment completes, so
        /// whatever that call stores here is then replaced by the LoggerIO wrapper.
        /// </summary>
        private static ILogger instanceLogger = new LoggerIO();
        /// <summary>
        /// Will be called before use this class
        /// </summary>
        private LoggerIO() {
            // Any exception from the scan, such as a type load failure in GetTypes or a match
            // without an Instance property, is swallowed and leaves instance null.
            try
            {
                instance = chargeInstance();
            }
            catch { }
        }
        public static ILogger Instance
        {
            get
            {
                return instanceLogger;
            }
        }
        public void Warn(Exception exception)
        {
            if (instance != null)
            {
                instance.Warn(exception);
            }
        }

        public void Warn(string message)
        {
            if (instance != null)
            {
                instance.Warn(message);
            }
        }

        public void Warn(string message, Exception exception)
        {
            if (instance != null)
            {
                instance.Warn(message, exception);
            }
        }
        /// <summary>
        /// Public, so it can be called after start-up too; a call that finds a logger stores it in
        /// instanceLogger, and Instance then returns that logger directly instead of the wrapper.
        /// </summary>
        public static ILogger chargeInstance()
        {
            foreach (Type classType in GetAllTypesSubTypes(typeof(ILogger)))
            {
                // LoggerIO itself is skipped: while its own static field is being set, its Instance is null.
                if (IsValidForInstantiate(classType) && classType != typeof(LoggerIO))
                {
                    // Only the first match, in assembly and type enumeration order, is used; a
                    // value that is not an ILogger becomes null through the as cast.
                    instanceLogger = classType.GetProperty("Instance", BindingFlags.Static | BindingFlags.Public).GetValue(null, null) as ILogger;
                    break;
                }
            }
            // During start-up the static field is still null when no type matches, so null is
            // returned.
            return instanceLogger;
        }
        public void Info(string message, Exception exception)
        {
            if (instance != null)
            {
                instance.Info(message, exception);
            }
        }

        public void Info(Exception exception)
        {
            if (instance != null)
            {
                instance.Info(exception);
            }
        }

        public void Info(string message)
        {
            if (instance != null)
            {
                instance.Info(message);
            }
        }

        public void Verbose(string strMessage)
        {
            if (instance != null)
            {
                instance.Verbose(strMessage);
            }
        }

        public void Debug(string message, Exception exception)
        {
            if (instance != null)
            {
                instance.Debug(message, exception);
            }
        }

        public void Debug(Exception exception)
        {
            if (instance != null)
            {
                instance.Debug(exception);
            }
        }

        public void Debug(string message)
        {
            if (instance != null)
            {
                instance.Debug(message);
            }
        }

        public void Error(string message, Exception exception)
        {
            if (instance != null)
            {
                instance.Error(message, exception);
            }
        }

        public void Error(Exception exception)
        {
            if (instance != null)
            {
                instance.Error(exception);
            }
        }

        public void Error(string message)
        {
            if (instance != null)
            {
                instance.Error(message);
            }
        }
        /// <summary>
        /// Check that the type is a class
        /// </summary>
        /// <param name="testType"></param>
        /// <returns></returns>
        private static bool IsValidForInstantiate(Type testType)
        {
            return !(testType.IsAbstract || testType.IsGenericTypeDefinition || testType.IsInterface);
        }
        /// <summary>
        /// Return all types that implements of the specified in param
        /// </summary>
        /// <param name="desiredType">Type that will be seek</param>
        /// <returns>Type[] Array only the implementations of the specified typ will be in</returns>
        private static IEnumerable<Type> GetAllTypesSubTypes(Type desiredType)
        {
            // Scans only assemblies already loaded into the current AppDomain; the result includes
            // ILogger itself and LoggerIO, which the caller filters out.
            return AppDomain.CurrentDomain.GetAssemblies().SelectMany(assembly => assembly.GetTypes()).Where(type => desiredType.IsAssignableFrom(type));
        }
    }
}
