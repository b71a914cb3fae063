using System;
using System.Text.RegularExpressions;

namespace Rendario.Infra.LogReader
{
    public enum ERROR_CODE
    {
        InvalidRegex = 0,
        SyntaxError
    }

    /// <summary>
    /// A pattern that is no valid regular expression; for a syntax error Position tells where it
    /// was found.
    /// </summary>
    public class RegexException : Exception
    {
        public RegexException(string message, ERROR_CODE errorCode, int position, Exception inner)
            : base(message, inner)
        {
            ErrorCode = errorCode;
            Position = position;
        }

        public ERROR_CODE ErrorCode { get; private set; }
        public int Position { get; private set; }
    }

    /// <summary>
    /// Checks patterns with the engine the text filters use.
    /// </summary>
    public static class RegexValidator
    {
        /// <summary>
        /// A null or empty pattern is accepted without compiling; any other is compiled, and an
        /// invalid one throws RegexException.
        /// </summary>
        public static void ValidateAnsiPattern(string pattern, bool caseSensitive)
        {
            if (!string.IsNullOrEmpty(pattern))
            {
                Compile(pattern, caseSensitive);
            }
        }

        /// <summary>
        /// Runs exactly the same check as ValidateAnsiPattern.
        /// </summary>
        public static void ValidateUnicodePattern(string pattern, bool caseSensitive)
        {
            ValidateAnsiPattern(pattern, caseSensitive);
        }

        internal static Regex Compile(string pattern, bool caseSensitive)
        {
            try
            {
                return new Regex(pattern, caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase);
            }
            catch (RegexParseException ex)
            {
                // RegexParseException is a kind of ArgumentException, so it is caught first to
                // keep its Offset as the Position.
                throw new RegexException(ex.Message, ERROR_CODE.SyntaxError, ex.Offset, ex);
            }
            catch (ArgumentException ex)
            {
                // Other argument errors, such as a null pattern, carry no position, so the
                // Position is 0.
                throw new RegexException(ex.Message, ERROR_CODE.InvalidRegex, 0, ex);
            }
        }
    }
}
