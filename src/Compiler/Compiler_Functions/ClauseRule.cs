/*
 * Decides whether a tokenized line fits a clause: it needs exactly one token per token rule, and
 * each token must pass the rule at its position. ClauseCompiler takes the first rule that fits.
 */
using System.Collections.Generic;
using System.Linq;

namespace Compiler_Functions
{
    public class ClauseRule
    {
        private readonly List<TokenRule> tokenRules = new List<TokenRule>();

        public ClauseRule(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public void AddTokenRule(TokenRule rule)
        {
            tokenRules.Add(rule);
        }

        public bool IsMatch(string[] tokens)
        {
            return tokens.Length == tokenRules.Count && tokens.Select((t, i) => tokenRules[i].IsMatch(t)).All(x => x);
        }
    }
}
