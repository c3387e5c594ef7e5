/*
 * Tests ClauseCompiler two ways: with the compiler from CompilerSettings.SetupCompiler and with a
 * one-rule compiler built by hand. They check how lines become named clauses, how failed lines are
 * reported, and what stopOnError does to lines that did match.
 */
using System.Collections.Generic;
using Compiler_Functions;
using Layer_Script;
using Xunit;

namespace Layer_Scripting.Tests
{
    public class ClauseCompilerTests
    {
        [Fact]
        public void KeywordsInAnyCaseAndBlankLinesSkipped()
        {
            List<Clause> clauses = CompilerSettings.SetupCompiler().Compile(new[] { "color-all On layer X to 256", " ", "  UNLOCK\tlayer a " }, out List<string> errors);
            Assert.Empty(errors);
            // Clause names come from the matching rule, not the typed keyword, so a lowercase
            // keyword still gives the upper-case name.
            Assert.Equal(new[] { "COLOR-ALL", "UNLOCK" }, clauses.ConvertAll(c => c.Name));
            // Tokens keep the case they were typed in, and the tab splits them like a space.
            Assert.Equal(new[] { "UNLOCK", "layer", "a" }, clauses[1].Tokens);
        }

        [Fact]
        public void ALineFailsOnTokenCountConversionOrCheck()
        {
            List<Clause> clauses = CompilerSettings.SetupCompiler().Compile(new[] { "UNLOCK LAYER", "COLOR-ALL ON LAYER X TO red", "COLOR-ALL ON LAYER X TO 257", "HIDE LAYER a" }, out List<string> errors);
            Assert.Equal(new[] { "Error in line 1: UNLOCK LAYER", "Error in line 2: COLOR-ALL ON LAYER X TO red", "Error in line 3: COLOR-ALL ON LAYER X TO 257" }, errors);
            // HIDE LAYER a gave no error, so it matched; it is still missing because this setup
            // clears every clause once any line has failed.
            Assert.Empty(clauses);
        }

        [Fact]
        public void WithoutStopOnErrorOnlyTheBadLineIsDropped()
        {
            ClauseRule rule = new ClauseRule("HIDE");
            rule.AddTokenRule(new TokenRule(typeof(string), x => x == "HIDE"));
            ClauseCompiler compiler = new ClauseCompiler(false);
            compiler.AddClauseRule(rule);
            List<Clause> clauses = compiler.Compile(new[] { "SHOW", "HIDE" }, out List<string> errors);
            Assert.Equal(new[] { "Error in line 1: SHOW" }, errors);
            Assert.Equal("HIDE", Assert.Single(clauses).Name);
        }
    }
}
