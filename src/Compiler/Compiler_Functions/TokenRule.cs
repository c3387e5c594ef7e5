using System;

namespace Compiler_Functions
{
    public class TokenRule
    {
        private readonly Type type;
        private readonly Func<string, bool> check;

        public TokenRule(Type type) : this(type, null)
        {
        }

        public TokenRule(Type type, Func<string, bool> check)
        {
            this.type = type;
            this.check = check;
        }

        // A token that does not convert to the rule's type fails before its check is asked.
        public bool IsMatch(string token)
        {
            try
            {
                Convert.ChangeType(token, type);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                return false;
            }
            return check is null || check(token);
        }
    }
}
