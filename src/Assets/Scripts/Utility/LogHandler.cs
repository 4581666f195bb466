/*
 * Lazy singleton that hooks Unity's log and low-memory callbacks the first time Instance is read.
 * It appends to the file at StaticData.LogsFilePath every message that is not a plain Log, with
 * its stack trace, and a note on each low-memory warning. The file opens on the first write, and
 * every line is flushed at once so it reaches disk.
 */
using System.IO;
using Puzzle.Scripts.Logic;
using UnityEngine;

namespace Assets.Puzzle.Scripts.Utility
{
    public class LogHandler
    {
        private static LogHandler _logHandler;

        private FileStream _fileStream;
        private StreamWriter _streamWriter;
        private bool _initialized;

        private LogHandler()
        {
            Application.logMessageReceived += OnLogMessageReceived;
            Application.lowMemory += OnLowMemory;
        }

        public static LogHandler Instance
        {
            get
            {
                return _logHandler ?? (_logHandler = new LogHandler());
            }
        }

        private void OnLowMemory()
        {
            if (!_initialized)
                Init();
            _streamWriter.WriteLine("Low memory!");
            _streamWriter.Flush();
        }

        private void Init()
        {
            // FileMode.Append creates the file if it is missing and keeps earlier contents.
            _fileStream = new FileStream(StaticData.LogsFilePath, FileMode.Append, FileAccess.Write);
            _streamWriter = new StreamWriter(_fileStream);
            _initialized = true;
        }

        private void OnLogMessageReceived(string condition, string stackTrace, LogType type)
        {
            // Plain Debug.Log messages are skipped, so only warnings, errors, asserts and
            // exceptions are written.
            if (type == LogType.Log)
                return;
            if (!_initialized)
                Init();
            _streamWriter.WriteLine(condition + "\r\n" + stackTrace);
            _streamWriter.Flush();
        }

        ~LogHandler()
        {
            // The finalizer clears the static reference only if it still points at this object,
            // then closes the writer and the stream if they were opened.
            if (_logHandler == this)
                _logHandler = null;
            if (!_initialized)
                return;
            _streamWriter.Close();
            _fileStream.Close();
        }
    }
}
