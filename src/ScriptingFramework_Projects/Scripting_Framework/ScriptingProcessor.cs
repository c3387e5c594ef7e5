/*
 * Base for clause executors: ScriptingFramework calls ExecuteClause once per clause and drawing,
 * and it defers to the subclass's ExecuteClauseOnDocument. Subclasses can queue text with
 * AddMessage; PopMessages writes the queue to the active drawing's command line, whatever drawing
 * is being processed, and then empties it.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Compiler_Functions;

namespace Scripting_Framework
{
    public abstract class ScriptingProcessor
    {
        private readonly List<string> messages = new List<string>();

        protected abstract void ExecuteClauseOnDocument(Document d, Clause clause);

        public void ExecuteClause(Document d, Clause clause)
        {
            ExecuteClauseOnDocument(d, clause);
        }

        protected void AddMessage(string message)
        {
            messages.Add(message);
        }

        // Writes the kept messages to the command line and forgets them.
        protected void PopMessages()
        {
            foreach (string message in messages)
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\n" + message);
            messages.Clear();
        }
    }
}
