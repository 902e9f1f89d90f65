using System;
using System.Collections.Generic;
using System.IO;
using log4net;

namespace BelveTor.Model.ErrorHandling
{
    /// <summary>
    /// One error raised at run time. Every error created is logged; a registered one is also kept
    /// in RecordedErrors until ClearAllEntries, and announced through Created, for display.
    /// </summary>
    public class RuntimeError
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RuntimeError));
        private static readonly List<RuntimeError> _RecordedErrors = new List<RuntimeError>();

        /// <summary>
        /// Raised after an error is recorded; the sender is the new error.
        /// </summary>
        public static event EventHandler Created;

        private RuntimeError(ErrorLocationType location, ErrorCodeType code, string message, Exception exception)
        {
            Location = location;
            Code = code;
            Message = message;
            Exception = exception;
            TimeStamp = DateTime.Now;
        }

        public ErrorLocationType Location { get; private set; }

        public ErrorCodeType Code { get; private set; }

        public string Message { get; private set; }

        public Exception Exception { get; private set; }

        public DateTime TimeStamp { get; private set; }

        /// <summary>
        /// The recorded errors, oldest first, as a copy taken now.
        /// </summary>
        public static IList<RuntimeError> RecordedErrors
        {
            get
            {
                lock (_RecordedErrors)
                {
                    return _RecordedErrors.ToArray();
                }
            }
        }

        public static RuntimeError Create(ErrorLocationType location, ErrorCodeType code, string message)
        {
            return Logged(new RuntimeError(location, code, message, null));
        }

        public static RuntimeError Create(ErrorLocationType location, ErrorCodeType code, Exception exception)
        {
            return Logged(new RuntimeError(location, code, exception.Message, exception));
        }

        public static void Register(ErrorLocationType location, ErrorCodeType code, string message)
        {
            Record(Create(location, code, message));
        }

        public static void Register(ErrorLocationType location, ErrorCodeType code, Exception exception)
        {
            Record(Create(location, code, exception));
        }

        /// <summary>
        /// Records a file access failure (I/O or access rights) and returns true; any other
        /// exception is left to the caller and gives false.
        /// </summary>
        public static bool HandleFileIOException(Exception exception)
        {
            if (!(exception is IOException) && !(exception is UnauthorizedAccessException))
            {
                return false;
            }
            Register(ErrorLocationType.FILE_IO, ErrorCodeType.E_FILE_IO_EXCEPTION, exception);
            return true;
        }

        public static void ClearAllEntries()
        {
            lock (_RecordedErrors)
            {
                _RecordedErrors.Clear();
            }
        }

        private static RuntimeError Logged(RuntimeError error)
        {
            Log.Error(error.ToString(), error.Exception);
            return error;
        }

        private static void Record(RuntimeError error)
        {
            lock (_RecordedErrors)
            {
                _RecordedErrors.Add(error);
            }
            EventHandler created = Created;
            if (created != null)
            {
                created(error, EventArgs.Empty);
            }
        }

        public override string ToString()
        {
            return Location + " " + Code + ": " + Message;
        }
    }
}
