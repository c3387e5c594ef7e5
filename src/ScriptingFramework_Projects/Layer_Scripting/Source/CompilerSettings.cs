/*
 * Builds the grammar for a small layer script language. Each private method returns a ClauseRule
 * whose token rules, added in order, describe one statement shape, and SetupCompiler registers all
 * twelve of them on a new ClauseCompiler. Fixed keywords are matched with a case-insensitive
 * string comparison, so "on", "On" and "ON" fill the same slot. Slots given no predicate take a
 * free string value, and the two colour statements end with an integer slot checked against the
 * range 0 to 256. The class holds no state, so each SetupCompiler call builds fresh rule objects.
 */
using Compiler_Functions;
namespace Layer_Script;
public static class CompilerSettings
{
	/// <summary>
	/// Describes DELETE-ALL ON LAYER followed by a name: four tokens, three fixed keywords and then
	/// one unconstrained string. The name handed to ClauseRule repeats the leading keyword, and
	/// every rule here keeps the two identical, so a rename should change both.
	/// </summary>
	private static ClauseRule GetRuleForDelete()
	{
		ClauseRule clauseRule = new ClauseRule("DELETE-ALL");
		// string.Compare with ignoreCase returns 0 only on an equal match, so "delete-all" passes
		// while "DELETE" or "DELETE-ALLX" fails.
		clauseRule.AddTokenRule(new TokenRule(typeof(string), (string x) => string.Compare(x, "DELETE-ALL", ignoreCase: true) == 0));
		clauseRule.AddTokenRule(new TokenRule(typeof(string), (string x) => string.Compare(x, "ON", ignoreCase: true) == 0));
		clauseRule.AddTokenRule(new TokenRule(typeof(string), (string x) => string.Compare(x, "LAYER", ignoreCase: true) == 0));
		// No predicate is given, so the only constraint on this last slot is its string type.
		clauseRule.AddTokenRule(new TokenRule(typeof(string)));
		return clauseRule;
	}
	/// <summary>
	/// Same four-token shape as DELETE-ALL, differing only in the leading keyword, so for example
	/// "delete-in-ms on layer Doors" fits it.
	/// </summary>
	private static ClauseRule GetRuleForDeleteInMS()
	{
		ClauseRule clauseRule = new ClauseRule("DELETE-IN-MS");
		clauseRule.AddTokenRule(new TokenRule(typeof(string), (string x) => string.Compare(x, "DELETE-IN-MS", ignoreCase: true) == 0));
		clauseRule.AddTokenRule(new TokenRule(typeof(string), (string x) => string.Compare(x, "ON", ignoreCase: true) == 0));
		clauseRule.AddTokenRule(new TokenRule(typeof(string), (string x) => string.Compare(x, "LAYER", ignoreCase: true) == 0));
		clauseRule.AddTokenRule(new TokenRule(typeof(string)));
		return clauseRule;
	}
	/// <summary>
	/// Seven tokens with two free string slots, one after FROM LAYER and one after TO LAYER, as in
	/// TRANSFER-ALL FROM LAYER A TO LAYER B.
	/// </summary>
	private static ClauseRule GetRuleForTransfer()
	{
		ClauseRule clauseRule = new ClauseRule("TRANSFER-ALL");
		clauseRule.AddTokenRule(new TokenRule(typeof(string), (string x) => string.Compare(x, "TRANSFER-ALL", ignoreCase: true) == 0));
		clauseRule.AddTokenRule(new TokenRule(typeof(string), (string x) => string.Compare(x, "FROM", ignoreCase: true) == 0));
		clauseRule.AddTokenRule(new TokenRule(typeof(string), (string x) => string.Compare(x, "LAYER", ignoreCase: true) == 0));
		clauseRule.AddTokenRule(new TokenRule(typeof(string)));
		clauseRule.AddTokenRule(new TokenRule(typeof(string), (string x) => string.Compare(x, "TO", ignoreCase: true) == 0));
		clauseRule.AddTokenRule(new TokenRule(typeof(string), (string x) => string.Compare(x, "LAYER", ignoreCase: true) == 0));
		clauseRule.AddTokenRule(new TokenRule(typeof(string)));
		return clauseRule;
	}
	/// <summary>
	/// Mirrors GetRuleForTransfer token for token; only the keyword in the first slot and the rule
	/// name differ.
	/// </summary>
	private static ClauseRule GetRuleForTransferInMS()
	{
		ClauseRule clauseRule = new ClauseRule("TRANSFER-IN-MS");
		clauseRule.AddTokenRule(new TokenRule(typeof(string), (string x) => string.Compare(x, "TRANSFER-IN-MS", ignoreCase: true) == 0));
		clauseRule.AddTokenRule(new TokenRule(typeof(string), (string x) => string.Compare(x, "FROM", ignoreCase: true) == 0));
		clauseRule.AddTokenRule(new TokenRule(typeof(string), (string x) => string.Compare(x, "LAYER", ignoreCase: true) == 0));
		clauseRule.AddTokenRule(new TokenRule(typeof(string)));
		clauseRule.AddTokenRule(new TokenRule(typeof(string), (string x) => string.Compare(x, "TO", ignoreCase: true) == 0));
		clauseRule.AddTokenRule(new TokenRule(typeof(string), (string x) => string.Compare(x, "LAYER", ignoreCase: true) == 0));
		clauseRule.AddTokenRule(new TokenRule(typeof(string)));
		return clauseRule;
	}
	/// <summary>
	/// Five tokens: the keyword, a free string directly after it with no LAYER keyword before it,
	/// then TO LAYER and a second free string.
	/// </summary>
	private static ClauseRule GetRuleForTransferInBlock()
	{
		ClauseRule clauseRule = new ClauseRule("TRANSFER-ALL-IN-BLOCK");
		clauseRule.AddTokenRule(new TokenRule(typeof(string), (string x) => string.Compare(x, "TRANSFER-ALL-IN-BLOCK", ignoreCase: true) == 0));
		clauseRule.AddTokenRule(new TokenRule(typeof(string)));
		clauseRule.AddTokenRule(new TokenRule(typeof(string), (string x) => string.Compare(x, "TO", ignoreCase: true) == 0));
		clauseRule.AddTokenRule(new TokenRule(typeof(string), (string x) => string.Compare(x, "LAYER", ignoreCase: true) == 0));
		clauseRule.AddTokenRule(new TokenRule(typeof(string)));
		return clauseRule;
	}
	/// <summary>
	/// Same five-token shape as TRANSFER-ALL-IN-BLOCK, with only the leading keyword and rule name
	/// changed.
	/// </summary>
	private static ClauseRule GetRuleForTransferBlockInMS()
	{
		ClauseRule clauseRule = new ClauseRule("TRANSFER-BLOCK-IN-MS");
		clauseRule.AddTokenRule(new TokenRule(typeof(string), (string x) => string.Compare(x, "TRANSFER-BLOCK-IN-MS", ignoreCase: true) == 0));
		clauseRule.AddTokenRule(new TokenRule(typeof(string)));
		clauseRule.AddTokenRule(new TokenRule(typeof(string), (string x) => string.Compare(x, "TO", ignoreCase: true) == 0));
		clauseRule.AddTokenRule(new TokenRule(typeof(string), (string x) => string.Compare(x, "LAYER", ignoreCase: true) == 0));
		clauseRule.AddTokenRule(new TokenRule(typeof(string)));
		return clauseRule;
	}
	/// <summary>
	/// Six tokens ending in a numeric slot, as in COLOR-ALL ON LAYER Walls TO 7.
	/// </summary>
	private static ClauseRule GetRuleForColor()
	{
		ClauseRule clauseRule = new ClauseRule("COLOR-ALL");
		clauseRule.AddTokenRule(new TokenRule(typeof(string), (string x) => string.Compare(x, "COLOR-ALL", ignoreCase: true) == 0));
		clauseRule.AddTokenRule(new TokenRule(typeof(string), (string x) => string.Compare(x, "ON", ignoreCase: true) == 0));
		clauseRule.AddTokenRule(new TokenRule(typeof(string), (string x) => string.Compare(x, "LAYER", ignoreCase: true) == 0));
		clauseRule.AddTokenRule(new TokenRule(typeof(string)));
		clauseRule.AddTokenRule(new TokenRule(typeof(string), (string x) => string.Compare(x, "TO", ignoreCase: true) == 0));
		// The bounds are inclusive, so 0 and 256 pass while 257 and -1 fail. int.Parse throws on
		// text that is not an integer or lies outside the Int32 range, so such input raises an
		// exception from this predicate rather than returning false; the text is parsed once per
		// bound.
		clauseRule.AddTokenRule(new TokenRule(typeof(int), (string x) => int.Parse(x) >= 0 && int.Parse(x) <= 256));
		return clauseRule;
	}
	private static ClauseRule GetRuleForColorInMS()
	{
		ClauseRule clauseRule = new ClauseRule("COLOR-IN-MS");
		clauseRule.AddTokenRule(new TokenRule(typeof(string), (string x) => string.Compare(x, "COLOR-IN-MS", ignoreCase: true) == 0));
		clauseRule.AddTokenRule(new TokenRule(typeof(string), (string x) => string.Compare(x, "ON", ignoreCase: true) == 0));
		clauseRule.AddTokenRule(new TokenRule(typeof(string), (string x) => string.Compare(x, "LAYER", ignoreCase: true) == 0));
		clauseRule.AddTokenRule(new TokenRule(typeof(string)));
		clauseRule.AddTokenRule(new TokenRule(typeof(string), (string x) => string.Compare(x, "TO", ignoreCase: true) == 0));
		// Same inclusive 0 to 256 check as COLOR-ALL, with the same exception on non-numeric text.
		clauseRule.AddTokenRule(new TokenRule(typeof(int), (string x) => int.Parse(x) >= 0 && int.Parse(x) <= 256));
		return clauseRule;
	}
	/// <summary>
	/// Three tokens: the keyword, LAYER, and one free string; SHOW and HIDE use this exact shape
	/// too.
	/// </summary>
	private static ClauseRule GetRuleForUnlock()
	{
		ClauseRule clauseRule = new ClauseRule("UNLOCK");
		clauseRule.AddTokenRule(new TokenRule(typeof(string), (string x) => string.Compare(x, "UNLOCK", ignoreCase: true) == 0));
		clauseRule.AddTokenRule(new TokenRule(typeof(string), (string x) => string.Compare(x, "LAYER", ignoreCase: true) == 0));
		clauseRule.AddTokenRule(new TokenRule(typeof(string)));
		return clauseRule;
	}
	private static ClauseRule GetRuleForShow()
	{
		ClauseRule clauseRule = new ClauseRule("SHOW");
		clauseRule.AddTokenRule(new TokenRule(typeof(string), (string x) => string.Compare(x, "SHOW", ignoreCase: true) == 0));
		clauseRule.AddTokenRule(new TokenRule(typeof(string), (string x) => string.Compare(x, "LAYER", ignoreCase: true) == 0));
		clauseRule.AddTokenRule(new TokenRule(typeof(string)));
		return clauseRule;
	}
	/// <summary>
	/// Same five-token shape as TRANSFER-ALL-IN-BLOCK: a free string follows the keyword directly,
	/// then TO LAYER and a second free string.
	/// </summary>
	private static ClauseRule GetRuleForTransferAtt()
	{
		ClauseRule clauseRule = new ClauseRule("TRANSFER-ATT");
		clauseRule.AddTokenRule(new TokenRule(typeof(string), (string x) => string.Compare(x, "TRANSFER-ATT", ignoreCase: true) == 0));
		clauseRule.AddTokenRule(new TokenRule(typeof(string)));
		clauseRule.AddTokenRule(new TokenRule(typeof(string), (string x) => string.Compare(x, "TO", ignoreCase: true) == 0));
		clauseRule.AddTokenRule(new TokenRule(typeof(string), (string x) => string.Compare(x, "LAYER", ignoreCase: true) == 0));
		clauseRule.AddTokenRule(new TokenRule(typeof(string)));
		return clauseRule;
	}
	private static ClauseRule GetRuleForHide()
	{
		ClauseRule clauseRule = new ClauseRule("HIDE");
		clauseRule.AddTokenRule(new TokenRule(typeof(string), (string x) => string.Compare(x, "HIDE", ignoreCase: true) == 0));
		clauseRule.AddTokenRule(new TokenRule(typeof(string), (string x) => string.Compare(x, "LAYER", ignoreCase: true) == 0));
		clauseRule.AddTokenRule(new TokenRule(typeof(string)));
		return clauseRule;
	}
	/// <summary>
	/// Creates a new ClauseCompiler and adds the twelve rules in the order listed, which differs
	/// from the order the builder methods are declared in; the block and attribute transfers are
	/// added last. A new statement needs both a builder method and a call here, since a builder
	/// that is never passed to AddClauseRule is never registered.
	/// </summary>
	public static ClauseCompiler SetupCompiler()
	{
		ClauseCompiler clauseCompiler = new ClauseCompiler(true);
		clauseCompiler.AddClauseRule(GetRuleForDelete());
		clauseCompiler.AddClauseRule(GetRuleForDeleteInMS());
		clauseCompiler.AddClauseRule(GetRuleForTransfer());
		clauseCompiler.AddClauseRule(GetRuleForTransferInMS());
		clauseCompiler.AddClauseRule(GetRuleForColor());
		clauseCompiler.AddClauseRule(GetRuleForColorInMS());
		clauseCompiler.AddClauseRule(GetRuleForUnlock());
		clauseCompiler.AddClauseRule(GetRuleForShow());
		clauseCompiler.AddClauseRule(GetRuleForHide());
		clauseCompiler.AddClauseRule(GetRuleForTransferInBlock());
		clauseCompiler.AddClauseRule(GetRuleForTransferBlockInMS());
		clauseCompiler.AddClauseRule(GetRuleForTransferAtt());
		return clauseCompiler;
	}
}
