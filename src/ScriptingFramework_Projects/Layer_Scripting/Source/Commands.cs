/*
 * Defines the LAYSCRIPT command, which builds a clause compiler and a layer script processor and
 * passes both to the scripting framework to run.
 */
using Autodesk.AutoCAD.Runtime;
using Compiler_Functions;
using Scripting_Framework;
namespace Layer_Script;
public class Commands
{
	[CommandMethod("LAYSCRIPT")]
	public void CmdLayerScript()
	{
		ClauseCompiler clauseCompiler = CompilerSettings.SetupCompiler();
		LayerScriptProcessor processor = new LayerScriptProcessor();
		// This flag is set before ExecuteScript is called.
		ScriptingFramework.ExecuteOnlyOnCurrentDocument = false;
		ScriptingFramework.ExecuteScript(clauseCompiler, processor);
	}
}
