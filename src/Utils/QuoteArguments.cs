/*
 * Builds one command-line string from a list of arguments, wrapping each in double quotes and
 * escaping backslashes and quotes so that Windows argument parsing splits it back into the same
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace quant.Utils
{
    public class QuoteArguments
    {
        public static string Quote(List<string> args)
        {
            var sb = new StringBuilder();

            foreach (var s in args)
            {
                // Backslashes are counted rather than written at once, because how many to emit
                // depends on the character that follows them.
                int backslashCount = 0;

                if (sb.Length > 0)
                {
                    sb.Append(" ");
                }

                sb.Append('"');

                foreach (var c in s)
                {
                    switch (c)
                    {
                        case '\\':
                            ++backslashCount;
                            break;
                        case '"':
                            // Backslashes before a quote are doubled and the quote is escaped, so
                            // the input a\"b is written as "a\\\"b".
                            sb.Append(new String('\\', backslashCount * 2));
                            backslashCount = 0;
                            sb.Append("\\\"");
                            break;
                        default:
                            if (backslashCount > 0)
                            {
                                sb.Append(new String('\\', backslashCount));
                                backslashCount = 0;
                            }
                            sb.Append(c);
                            break;
                    }
                }

                if (backslashCount > 0)
                    sb.Append(new String('\\', backslashCount));

                // Together with the line above, a trailing run of backslashes is written twice,
                // doubling it before the closing quote; a lone trailing backslash becomes two.
                sb.Append(new String('\\', backslashCount));
                sb.Append('"');
            }

            return sb.ToString();
        }
    }
}
