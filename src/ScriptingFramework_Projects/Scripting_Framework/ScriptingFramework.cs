/*
 * Runs a layer script. It prompts on the active drawing for the script file, compiles its lines
 * with the given compiler and writes each error to that drawing's command line, then passes every
 * clause to the processor for each target drawing. Nothing runs when the prompt is cancelled or no
 * clause compiled. ExecuteOnlyOnCurrentDocument, shared by all callers, limits the targets to the
 * active drawing; otherwise each open drawing in turn is locked and made the working database
 * while its clauses run.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Compiler_Functions;

namespace Scripting_Framework
{
    public static class ScriptingFramework
    {
        public static bool ExecuteOnlyOnCurrentDocument { get; set; }

        // Asks for the script file, compiles it and runs each clause on the active or on every open document.
        public static void ExecuteScript(ClauseCompiler compiler, ScriptingProcessor processor)
        {
            Document active = Application.DocumentManager.MdiActiveDocument;
            Editor ed = active.Editor;
            PromptFileNameResult file = ed.GetFileNameForOpen("Select the layer script file");
            if (file.Status != PromptStatus.OK)
                return;

            List<Clause> clauses = compiler.Compile(File.ReadAllLines(file.StringResult), out List<string> errors);
            foreach (string error in errors)
                ed.WriteMessage("\n" + error);
            if (clauses.Count == 0)
                return;

            IEnumerable documents = ExecuteOnlyOnCurrentDocument ? new[] { active } : Application.DocumentManager;
            Database working = HostApplicationServices.WorkingDatabase;
            try
            {
                foreach (Document d in documents)
                {
                    using (d.LockDocument())
                    {
                        HostApplicationServices.WorkingDatabase = d.Database;
                        ed.WriteMessage("\nDrawing : " + d.Name);
                        foreach (Clause clause in clauses)
                            processor.ExecuteClause(d, clause);
                    }
                }
            }
            finally
            {
                // Restores the working database held before the loop, even when a clause throws.
                HostApplicationServices.WorkingDatabase = working;
            }
        }
    }
}
