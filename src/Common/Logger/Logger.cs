/*
 * Wraps a log4net logger obtained per type and configures log4net from an XML resource the first
 * time any level flag is read. Every logging method first reads one of the Is...Enabled
 * properties, so that read both runs the one-time configuration and decides whether anything is
 * written at all. Enabled calls go to log4net first and then to the Unity console. The ErrorA,
 * FatalA and Assert variants add inner-exception dumps, condition checks and Fatal-gated Error
 * output on top of the plain level methods.
 */
using System;
using System.Xml;
using UnityEngine;
using Log = log4net;

namespace Common.Logger
{
    /// <summary>
    /// Forwards each call to the log4net logger and, when the level is enabled, also echoes it to
    /// the Unity console. Debug and Info echo via Log, Warn via LogWarning, and Error and Fatal via
    /// LogError.
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// log4net logger for the type given to the constructor; it is protected, so a subclass
        /// calling it directly skips both the console echo and the configuration step done by the
        /// level flags.
        /// </summary>
        protected Log.ILog _logger;

        /////////////////////////////////////////////////////////
        private static bool _configInited;

        /// <summary>
        /// Protected, so outside code obtains instances through get or get&lt;T&gt;.
        /// </summary>
        protected Logger(System.Type type) {
            _logger = Log.LogManager.GetLogger(type);
        }

        /// <summary>
        /// 读取日志系统配置设置文件的路径
        /// </summary>
        private static string _configPath = "config/";

        /// <summary>
        /// 日志系统设置档文件名
        /// </summary>
        private static string _configName = "log4unity.config";

        /// <summary>
        /// WebPlayer平台的日志系统设置档文件名
        /// </summary>
        private static string _configName4WebPlayer = "log4WebPlayer.config";

        /// <summary>
        /// 初始化读取日志配置档
        /// </summary>
        private static void _initConfig()
        {
            // The static flag means the resource load and XML parsing happen once; it is set only
            // after Configure returns, so an exception anywhere above leaves it false and the next
            // level check tries again.
            if (_configInited) {
                return;
            }

            string configName = string.Empty;
            // Web player builds read a separate config file; elsewhere the path resolves to
            // "config/log4unity.config".
            if (Application.isWebPlayer) {
                configName = _configPath + _configName4WebPlayer;
            }
            else {
                configName = _configPath + _configName;
            }

            TextAsset myText = ResourcesEx.LoadResources<TextAsset>(configName);
            XmlDocument doc = new XmlDocument();
            // LoadXml throws XmlException if the resource text is not well-formed XML.
            doc.LoadXml(myText.text);

            // The configuration element is taken as the document's second top-level node, so the
            // file must begin with exactly one node, such as an XML declaration, before the
            // log4net element; the cast to XmlElement throws if that second node is not an
            // element.
            XmlNode node = doc.FirstChild;
            node = node.NextSibling;
            Log.Config.XmlConfigurator.Configure((XmlElement)node);

            _configInited = true;
        }

        /// <summary>
        /// Each call returns a new wrapper, but log4net hands back the same named logger for a
        /// given type, so all wrappers for one type share its log4net settings.
        /// </summary>
        public static Logger get(System.Type type) {
            return new Logger(type);
        }

        /// <summary>
        /// Generic form, equivalent to get(typeof(T)).
        /// </summary>
        public static Logger get<T>() {
            return new Logger(typeof(T));
        }

        //////////////////////////////////////////////////
        //Wrapper
        public bool IsDebugEnabled {
            // Each level flag runs _initConfig before asking log4net, because the constructor
            // configures nothing; reading a flag is the only path that loads the config file.
            get {
                _initConfig();
                return _logger.IsDebugEnabled;
            }
        }
        public bool IsErrorEnabled {
            get {
                _initConfig();
                return _logger.IsErrorEnabled;
            }
        }
        public bool IsFatalEnabled {
            get {
                _initConfig();
                return _logger.IsFatalEnabled;
            }
        }
        public bool IsInfoEnabled {
            get {
                _initConfig();
                return _logger.IsInfoEnabled;
            }
        }
        public bool IsWarnEnabled {
            get {
                _initConfig();
                return _logger.IsWarnEnabled;
            }
        }

        /// <summary>
        /// Console output is written only after log4net has been called, and only when the Debug
        /// level is enabled in the loaded configuration.
        /// </summary>
        public void Debug(object message) {
            if (IsDebugEnabled) {
                _logger.Debug(message);
                UnityEngine.Debug.Log(message);
            }
        }
        /// <summary>
        /// exception must be non-null, since its Message is read for the console line; the console
        /// gets only that message, not the stack trace, while log4net gets the whole exception. For
        /// example, "save" with exception message "disk full" prints "Msg:save, Exception Details
        /// disk full".
        /// </summary>
        public void Debug(object message, Exception exception) {
            if (IsDebugEnabled) {
                _logger.Debug(message, exception);
                UnityEngine.Debug.Log(string.Format("Msg:{0}, Exception Details {1}", message, exception.Message));
            }
        }
        /// <summary>
        /// log4net and the console each format the same arguments separately with format, so
        /// ("hp={0}", 5) becomes "hp=5" in both.
        /// </summary>
        public void Debug(string format, object arg0) {
            if (IsDebugEnabled) {
                _logger.DebugFormat(format, arg0);
                UnityEngine.Debug.Log(string.Format(format, arg0));
            }
        }
        /// <summary>
        /// args goes as the whole argument array to both DebugFormat and string.Format.
        /// </summary>
        public void Debug(string format, params object[] args) {
            if (IsDebugEnabled) {
                _logger.DebugFormat(format, args);
                UnityEngine.Debug.Log(string.Format(format, args));
            }
        }
        /// <summary>
        /// Overloads that take an IFormatProvider write only to log4net and never echo to the
        /// console.
        /// </summary>
        public void Debug(IFormatProvider provider, string format, params object[] args) {
            if (IsDebugEnabled) {
                _logger.DebugFormat(provider, format, args);
            }
        }
        public void Debug(string format, object arg0, object arg1) {
            if (IsDebugEnabled) {
                _logger.DebugFormat(format, arg0, arg1);
                UnityEngine.Debug.Log(string.Format(format, arg0, arg1));
            }
        }
        public void Debug(string format, object arg0, object arg1, object arg2) {
            if (IsDebugEnabled) {
                _logger.DebugFormat(format, arg0, arg1, arg2);
                UnityEngine.Debug.Log(string.Format(format, arg0, arg1, arg2));
            }
        }

        /// <summary>
        /// Error-level messages reach the console through LogError, which Unity shows as errors.
        /// </summary>
        public void Error(object message) {
            if (IsErrorEnabled) {
                _logger.Error(message);
                UnityEngine.Debug.LogError(message);
            }
        }
        public void Error(string message, Exception exception) {
            if (IsErrorEnabled) {
                _logger.Error(message, exception);
                UnityEngine.Debug.LogError(string.Format("Msg:{0}, Exception Details {1}", message, exception.Message));
            }
        }
        public void Error(string format, object arg0) {
            if (IsErrorEnabled) {
                _logger.ErrorFormat(format, arg0);
                UnityEngine.Debug.LogError(string.Format(format, arg0));
            }
        }
        public void Error(string format, params object[] args) {
            if (IsErrorEnabled) {
                _logger.ErrorFormat(format, args);
                UnityEngine.Debug.LogError(string.Format(format, args));
            }
        }
        public void Error(IFormatProvider provider, string format, params object[] args) {
            if (IsErrorEnabled) {
                _logger.ErrorFormat(provider, format, args);
            }
        }
        public void Error(string format, object arg0, object arg1) {
            if (IsErrorEnabled) {
                _logger.ErrorFormat(format, arg0, arg1);
                UnityEngine.Debug.LogError(string.Format(format, arg0, arg1));
            }
        }
        public void Error(string format, object arg0, object arg1, object arg2) {
            if (IsErrorEnabled) {
                _logger.ErrorFormat(format, arg0, arg1, arg2);
                UnityEngine.Debug.LogError(string.Format(format, arg0, arg1, arg2));
            }
        }

        /// <summary>
        /// Fatal shares the console error call with Error, so the two levels can be told apart only
        /// in log4net output.
        /// </summary>
        public void Fatal(object message) {
            if (IsFatalEnabled) {
                _logger.Fatal(message);
                UnityEngine.Debug.LogError(message);
            }
        }
        public void Fatal(object message, Exception exception) {
            if (IsFatalEnabled) {
                _logger.Fatal(message, exception);
                UnityEngine.Debug.LogError(string.Format("Msg:{0}, Exception Details {1}", message, exception.Message));
            }
        }
        public void Fatal(string format, object arg0) {
            if (IsFatalEnabled) {
                _logger.FatalFormat(format, arg0);
                UnityEngine.Debug.LogError(string.Format(format, arg0));
            }
        }
        public void Fatal(string format, params object[] args) {
            if (IsFatalEnabled) {
                _logger.FatalFormat(format, args);
                UnityEngine.Debug.LogError(string.Format(format, args));
            }
        }
        public void Fatal(IFormatProvider provider, string format, params object[] args) {
            if (IsFatalEnabled) {
                _logger.FatalFormat(provider, format, args);
            }
        }
        public void Fatal(string format, object arg0, object arg1) {
            if (IsFatalEnabled) {
                _logger.FatalFormat(format, arg0, arg1);
                UnityEngine.Debug.LogError(string.Format(format, arg0, arg1));
            }
        }
        public void Fatal(string format, object arg0, object arg1, object arg2) {
            if (IsFatalEnabled) {
                _logger.FatalFormat(format, arg0, arg1, arg2);
                UnityEngine.Debug.LogError(string.Format(format, arg0, arg1, arg2));
            }
        }

        /// <summary>
        /// Info echoes through the same console call as Debug.
        /// </summary>
        public void Info(object message) {
            if (IsInfoEnabled) {
                _logger.Info(message);
                UnityEngine.Debug.Log(message);
            }
        }
        public void Info(object message, Exception exception) {
            if (IsInfoEnabled) {
                _logger.Info(message, exception);
                UnityEngine.Debug.Log(string.Format("Msg:{0}, Exception Details {1}", message, exception.Message));
            }
        }
        public void Info(string format, object arg0) {
            if (IsInfoEnabled) {
                _logger.InfoFormat(format, arg0);
                UnityEngine.Debug.Log(string.Format(format, arg0));
            }
        }
        public void Info(string format, params object[] args) {
            if (IsInfoEnabled) {
                _logger.InfoFormat(format, args);
                UnityEngine.Debug.Log(string.Format(format, args));
            }
        }
        public void Info(IFormatProvider provider, string format, params object[] args) {
            if (IsInfoEnabled) {
                _logger.InfoFormat(provider, format, args);
            }
        }
        public void Info(string format, object arg0, object arg1) {
            if (IsInfoEnabled) {
                _logger.InfoFormat(format, arg0, arg1);
                UnityEngine.Debug.Log(string.Format(format, arg0, arg1));
            }
        }
        public void Info(string format, object arg0, object arg1, object arg2) {
            if (IsInfoEnabled) {
                _logger.InfoFormat(format, arg0, arg1, arg2);
                UnityEngine.Debug.Log(string.Format(format, arg0, arg1, arg2));
            }
        }

        /// <summary>
        /// Warn is the only level echoed with LogWarning.
        /// </summary>
        public void Warn(object message) {
            if (IsWarnEnabled) {
                _logger.Warn(message);
                UnityEngine.Debug.LogWarning(message);
            }
        }
        public void Warn(object message, Exception exception) {
            if (IsWarnEnabled) {
                _logger.Warn(message, exception);
                UnityEngine.Debug.LogWarning(string.Format("Msg:{0}, Exception Details {1}", message, exception.Message));
            }
        }
        public void Warn(string format, object arg0) {
            if (IsWarnEnabled) {
                _logger.WarnFormat(format, arg0);
                UnityEngine.Debug.LogWarning(string.Format(format, arg0));
            }
        }
        public void Warn(string format, params object[] args) {
            if (IsWarnEnabled) {
                _logger.WarnFormat(format, args);
                UnityEngine.Debug.LogWarning(string.Format(format, args));
            }
        }
        public void Warn(IFormatProvider provider, string format, params object[] args) {
            if (IsWarnEnabled) {
                _logger.WarnFormat(provider, format, args);
            }
        }
        public void Warn(string format, object arg0, object arg1) {
            if (IsWarnEnabled) {
                _logger.WarnFormat(format, arg0, arg1);
                UnityEngine.Debug.LogWarning(string.Format(format, arg0, arg1));
            }
        }
        public void Warn(string format, object arg0, object arg1, object arg2) {
            if (IsWarnEnabled) {
                _logger.WarnFormat(format, arg0, arg1, arg2);
                UnityEngine.Debug.LogWarning(string.Format(format, arg0, arg1, arg2));
            }
        }

        /// <summary>
        /// The log4net side is gated by IsErrorEnabled, but the console line below is built and
        /// written on every call, whatever the configured level.
        /// </summary>
        public void ErrorA(string message, Exception exception)
        {
            if (IsErrorEnabled) {
                _logger.Error(message, exception);
                // log4net receives the outer exception once, then one extra Error entry per nested
                // InnerException, framed by begin and end marker lines.
                if (exception.InnerException != null) {
                    _logger.Error("---InnerExceptions begin---");
                    // Walks the InnerException chain to its root; for outer, then A, then B, it
                    // logs A and then B, each with its message and stack trace.
                    for (Exception rootEx = exception.InnerException; rootEx != null; rootEx = rootEx.InnerException) {
                        _logger.ErrorFormat("Inner Exception message {0}\nException Stack {1}", rootEx.Message, rootEx.StackTrace);
                    }
                    _logger.Error("---InnerExceptions end---");
                }
            }

            // exception must be non-null here at every level, since its Message and StackTrace are
            // read outside the level check; the console shows only the outer exception, not the
            // inner chain.
            string msg = string.Format("Message: {0}\nException Details:\n{1}\nException Stack:\n{2}", 
                                        message, exception.Message, exception.StackTrace);
            UnityEngine.Debug.LogError(msg);
        }

        /// <summary>
        /// Behaves the same as Error(string, params object[]).
        /// </summary>
        public void ErrorA(string format, params object[] args)
        {
            if (IsErrorEnabled) {
                _logger.ErrorFormat(format, args);
                UnityEngine.Debug.LogError(string.Format(format, args));
            }
        }

        /// <summary>
        /// The message goes to ErrorFormat with no arguments, so log4net treats it as a format
        /// string, while the console receives it as plain text.
        /// </summary>
        public void ErrorA(string message) {
            if (IsErrorEnabled) {
                _logger.ErrorFormat(message);
                UnityEngine.Debug.LogError(message);
            }
        }

        public void Assert(bool condition, string format, params object[] args) {
            // Nothing is logged when the condition holds; a failed assertion is logged at Error
            // level and neither throws nor stops execution.
            if (!condition && IsErrorEnabled) {
                _logger.ErrorFormat(format, args);
                UnityEngine.Debug.LogError(string.Format(format, args));
            }
        }

        /// <summary>
        /// Plain-message form; as in ErrorA(string), log4net gets the text through ErrorFormat
        /// while the console gets it unformatted.
        /// </summary>
        public void Assert(bool condition, string message)
        {
            if (!condition && IsErrorEnabled) {
                _logger.ErrorFormat(message);
                UnityEngine.Debug.LogError(message);
            }
        }

        /// <summary>
        /// Gated by the Fatal level but written to log4net through ErrorFormat, so log4net records
        /// these entries at Error level.
        /// </summary>
        public void FatalA(string format, params object[] args) {
            if (IsFatalEnabled) {
                _logger.ErrorFormat(format, args);
                UnityEngine.Debug.LogError(string.Format(format, args));
            }
        }

        public void FatalA(string message)
        {
            if (IsFatalEnabled) {
                _logger.ErrorFormat(message);
                UnityEngine.Debug.LogError(message);
            }
        }
        
        public void propertyValueIsOutOfRange(System.Reflection.PropertyInfo propInfo, object obj, object value)
        {
            // Resolves to the three-argument Error overload; value 120, property "Level" and an
            // object whose ToString is "Hero" give "Value 120 of prop Level of object Hero is out
            // of range".
            this.Error("Value {0} of prop {1} of object {2} is out of range", value, propInfo.Name, obj);
        }
    }
}
