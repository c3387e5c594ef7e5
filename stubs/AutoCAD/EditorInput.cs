// Stand-in for AutoCAD's Autodesk.AutoCAD.EditorInput: the command line is the console.
using System;
using System.IO;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus
    {
        Error,
        Cancel,
        OK
    }

    public sealed class PromptFileNameResult
    {
        internal PromptFileNameResult(PromptStatus status, string stringResult)
        {
            Status = status;
            StringResult = stringResult;
        }

        public PromptStatus Status { get; }
        public string StringResult { get; }
    }

    public sealed class Editor
    {
        internal Editor()
        {
        }

        public void WriteMessage(string message)
        {
            Console.Write(message);
        }

        // The host's file dialog picks only existing files: here the path is read from the console.
        public PromptFileNameResult GetFileNameForOpen(string message)
        {
            Console.Write("\n" + message + ": ");
            string path = Console.ReadLine()?.Trim();
            if (string.IsNullOrEmpty(path))
                return new PromptFileNameResult(PromptStatus.Cancel, null);
            return new PromptFileNameResult(File.Exists(path) ? PromptStatus.OK : PromptStatus.Error, path);
        }
    }
}
