/*
 * Pairs the name of the rule a script line matched with that line's tokens.
 */
namespace Compiler_Functions
{
    public class Clause
    {
        public Clause(string name, string[] tokens)
        {
            Name = name;
            Tokens = tokens;
        }

        public string Name { get; }
        public string[] Tokens { get; }
    }
}
