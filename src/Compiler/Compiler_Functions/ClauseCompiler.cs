using System;
using System.Collections.Generic;
using System.Linq;

namespace Compiler_Functions
{
    public class ClauseCompiler
    {
        private readonly bool stopOnError;
        private readonly List<ClauseRule> clauseRules = new List<ClauseRule>();

        // stopOnError: a line that matches no rule stops the whole script, else only that line is dropped.
        public ClauseCompiler(bool stopOnError)
        {
            this.stopOnError = stopOnError;
        }

        public void AddClauseRule(ClauseRule rule)
        {
            clauseRules.Add(rule);
        }

        // One clause a line, tokens split on white space, blank lines skipped; errors name the line.
        public List<Clause> Compile(string[] lines, out List<string> errors)
        {
            List<Clause> clauses = new List<Clause>();
            errors = new List<string>();
            for (int i = 0; i < lines.Length; i++)
            {
                string[] tokens = lines[i].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Length == 0)
                    continue;
                ClauseRule rule = clauseRules.FirstOrDefault(r => r.IsMatch(tokens));
                if (rule is null)
                    errors.Add(string.Format("Error in line {0}: {1}", i + 1, lines[i].Trim()));
                else
                    clauses.Add(new Clause(rule.Name, tokens));
            }
            if (stopOnError && errors.Count > 0)
                clauses.Clear();
            return clauses;
        }
    }
}
