namespace System.Text.RegularExpressions.Generated;

using System;
using System.Buffers;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Threading;

/// <summary>Helper members used by the generated <see cref="Regex"/>-derived types.</summary>
[GeneratedCode("System.Text.RegularExpressions.Generator", "9.0.14.31522")]
internal static class RegexGeneratorHelper
{
    /// <summary>Default matching timeout from the app context, if any; <see cref="System.Text.RegularExpressions.Regex.InfiniteMatchTimeout"/> otherwise.</summary>
    internal static readonly TimeSpan s_defaultTimeout = AppContext.GetData("REGEX_DEFAULT_MATCH_TIMEOUT") is TimeSpan timeout ? timeout : Timeout.InfiniteTimeSpan;

    /// <summary>Whether there's a timeout for this regex.</summary>
    internal static readonly bool s_hasTimeout = s_defaultTimeout != Timeout.InfiniteTimeSpan;

    /// <summary>Search helper: useful for searching for any character in the .NET ASCII table that is not any of the digits.</summary>
    internal static readonly SearchValues<char> s_asciiExceptDigits = SearchValues.Create("\0\x01\x02\x03\x04\x05\x06\a\b\t\n\v\f\r\x0E\x0F\x10\x11\x12\x13\x14\x15\x16\x17\x18\x19\x1A\x1B\x1C\x1D\x1E\x1F !\"#$%&\'()*+,-./:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~\x7F");

    /// <summary>Search for the next digit in the string.</summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static int IndexOfAnyDigit(this ReadOnlySpan<char> span)
    {
        int i = span.IndexOfAnyExcept(s_asciiExceptDigits);
        if ((uint)i < (uint)span.Length)
        {
            // A non-ASCII character may still be a digit, so the remaining characters are checked one by one.
            if (!char.IsAscii(span[i]))
            {
                do
                {
                    if (char.IsDigit(span[i]))
                    {
                        return i;
                    }
                    i++;
                }
                    while ((uint)i < (uint)span.Length);
                i = -1;
            }
        }
            return i;
    }
}

/// <summary>Custom <see cref="Regex"/>-derived type for the Derive regex engine.</summary>
[GeneratedCode("System.Text.RegularExpressions.Generator", "9.0.14.31522")]
internal sealed class RegexDerive1 : Regex
{
    /// <summary>Cached, thread-safe singleton instance.</summary>
    internal static readonly RegexDerive1 Instance = new();

    /// <summary>Initializes the instance.</summary>
    private RegexDerive1()
    {
        pattern = "\\d+";
        roptions = RegexOptions.None;
        Regex.ValidateMatchTimeout(RegexGeneratorHelper.s_defaultTimeout);
        internalMatchTimeout = RegexGeneratorHelper.s_defaultTimeout;
        factory = new RunnerFactory();
        capsize = 1;
    }

    /// <summary>Provides a factory for creating <see cref="RegexRunner"/> instances to be used by methods on <see cref="Regex"/>.</summary>
    private sealed class RunnerFactory : RegexRunnerFactory
    {
        /// <summary>Creates an instance of a <see cref="RegexRunner"/> used by methods on <see cref="Regex"/>.</summary>
        protected override RegexRunner CreateInstance() => new Runner();

        /// <summary>Provides the runner that contains the custom logic implementing the specified regular expression.</summary>
        private sealed class Runner : RegexRunner
        {
            /// <summary>Scan the <paramref name="inputSpan"/> starting from base.runtextstart for the next match.</summary>
            /// <param name="inputSpan">The text being scanned by the regular expression.</param>
            protected override void Scan(ReadOnlySpan<char> inputSpan)
            {
                while (TryFindNextPossibleStartingPosition(inputSpan) &&
                       !TryMatchAtCurrentPosition(inputSpan) &&
                       runtextpos != inputSpan.Length) // runtextpos is always compared with one past the end of the input span to ensure loop is finite
                {
                    runtextpos++;
                    if (RegexGeneratorHelper.s_hasTimeout)
                    {
                        CheckTimeout();
                    }
                }
            }

            /// <summary>Search <paramref name="inputSpan"/> starting from base.runtextpos for the next location a match could possibly start.</summary>
            /// <param name="inputSpan">The text being scanned by the regular expression.</param>
            /// <returns>true if a possible match was found; false if no more matches are possible.</returns>
            private bool TryFindNextPossibleStartingPosition(ReadOnlySpan<char> inputSpan)
            {
                int pos = runtextpos;
                if ((uint)pos < (uint)inputSpan.Length)
                {
                    // Search for the next digit; a match can only start there.
                    int i = RegexGeneratorHelper.IndexOfAnyDigit(inputSpan.Slice(pos));
                    if (i >= 0)
                    {
                        runtextpos = pos + i;
                        return true;
                    }
                }

                runtextpos = inputSpan.Length;
                return false;
            }

            /// <summary>Determine whether <paramref name="inputSpan"/> at base.runtextpos is a match for the regular expression.</summary>
            /// <param name="inputSpan">The text being scanned by the regular expression.</param>
            /// <returns>true if the regular expression matches at the current position; otherwise, false.</returns>
            private bool TryMatchAtCurrentPosition(ReadOnlySpan<char> inputSpan)
            {
                int pos = runtextpos;
                int start = pos;
                ReadOnlySpan<char> slice = inputSpan.Slice(pos);
                int matchLength;
                for (matchLength = 0; (uint)matchLength < (uint)slice.Length && char.IsDigit(slice[matchLength]); matchLength++);
                if (matchLength == 0)
                {
                    return false;
                }

                slice = slice.Slice(matchLength);
                pos += matchLength;
                runtextpos = pos;
                this.Capture(0, start, pos);
                return true;
            }
        }
    }
}

/// <summary>Custom <see cref="Regex"/>-derived type for the Derive regex engine.</summary>
[GeneratedCode("System.Text.RegularExpressions.Generator", "9.0.14.31522")]
internal sealed class RegexDerive2 : Regex
{
    /// <summary>Cached, thread-safe singleton instance.</summary>
    internal static readonly RegexDerive2 Instance = new();

    /// <summary>Initializes the instance.</summary>
    private RegexDerive2()
    {
        pattern = "^https?:\\/\\/";
        roptions = RegexOptions.IgnoreCase;
        Regex.ValidateMatchTimeout(RegexGeneratorHelper.s_defaultTimeout);
        internalMatchTimeout = RegexGeneratorHelper.s_defaultTimeout;
        factory = new RunnerFactory();
        capsize = 1;
    }

    /// <summary>Provides a factory for creating <see cref="RegexRunner"/> instances to be used by methods on <see cref="Regex"/>.</summary>
    private sealed class RunnerFactory : RegexRunnerFactory
    {
        /// <summary>Creates an instance of a <see cref="RegexRunner"/> used by methods on <see cref="Regex"/>.</summary>
        protected override RegexRunner CreateInstance() => new Runner();

        /// <summary>Provides the runner that contains the custom logic implementing the specified regular expression.</summary>
        private sealed class Runner : RegexRunner
        {
            /// <summary>Scan the <paramref name="inputSpan"/> starting from base.runtextstart for the next match.</summary>
            /// <param name="inputSpan">The text being scanned by the regular expression.</param>
            protected override void Scan(ReadOnlySpan<char> inputSpan)
            {
                if (TryFindNextPossibleStartingPosition(inputSpan) &&
                    !TryMatchAtCurrentPosition(inputSpan))
                {
                    runtextpos = inputSpan.Length;
                }
            }

            /// <summary>Search <paramref name="inputSpan"/> starting from base.runtextpos for the next location a match could possibly start.</summary>
            /// <param name="inputSpan">The text being scanned by the regular expression.</param>
            /// <returns>true if a possible match was found; false if no more matches are possible.</returns>
            private bool TryFindNextPossibleStartingPosition(ReadOnlySpan<char> inputSpan)
            {
                int pos = runtextpos;
                if (pos <= inputSpan.Length - 7 && // minimum required length for the pattern
                    pos == 0)
                {
                    return true;
                }

                runtextpos = inputSpan.Length;
                return false;
            }

            /// <summary>Determine whether <paramref name="inputSpan"/> at base.runtextpos is a match for the regular expression.</summary>
            /// <param name="inputSpan">The text being scanned by the regular expression.</param>
            /// <returns>true if the regular expression matches at the current position; otherwise, false.</returns>
            private bool TryMatchAtCurrentPosition(ReadOnlySpan<char> inputSpan)
            {
                int pos = runtextpos;
                int start = pos;

                // Match if at the start of the string
                ReadOnlySpan<char> slice = inputSpan.Slice(pos);
                if (pos != 0)
                {
                    return false;
                }

                if ((uint)slice.Length < 4 ||
                    !slice.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
                if (slice.Length > 4 &&
                    (slice[4] | 0x20) == 's')
                {
                    slice = slice.Slice(1);
                    pos += 1;
                }

                slice = slice.Slice(4);
                if (!slice.StartsWith("://"))
                {
                    return false;
                }

                pos += 7;

                runtextpos = pos;
                this.Capture(0, start, pos);
                return true;
            }
        }
    }
}
