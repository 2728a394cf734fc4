/*
 * Keeps a static registry of console commands found by reflection. Each command line is turned
 * into tokens, then its name and argument list are parsed, the arguments are converted to the
 * method's parameter types and the method is invoked. Execute drives this line by line and records
 * each line in a bounded history, along with Output, Warning and Error text, raising the matching
 * event for each. ExecuteLine, Tokenize and ParseArguments return errors as strings rather than
 * throwing, and Execute reports them through Error. Init rebuilds the registry from mDerivedType,
 * so commands added earlier with Add are cleared.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

/*
 * The console's engine: a registry of the [ConsoleCommand] methods of the command classes, the
 * command line parser and the history of commands and output.
 *
 * A command line is written as the help strings show it: Name, Name() or Name(arg, arg, ...).
 * An argument is either a double-quoted string (\" and \\ escape a quote and a backslash) or the
 * unquoted text up to the next comma or closing parenthesis. Command names are not case-sensitive.
 * Omitted trailing arguments take the method's default values.
 */
public class FConsoleCore
{
    #region State Variables

    /// <summary>
    /// Capacity of the history buffer shared by command lines and messages.
    /// </summary>
    public const int cHistorySize = 1024;

    protected static Type mDerivedType = null;
    protected static CircularBuffer<FConsoleHistoryEntry> mHistory = new CircularBuffer<FConsoleHistoryEntry>(cHistorySize, true);
    /// <summary>
    /// Keyed by method name without case, so Foo and foo are one command; adding a method whose
    /// name is already present replaces the earlier entry.
    /// </summary>
    protected static Dictionary<string, FConsoleCommandEntry> mCommands = new Dictionary<string, FConsoleCommandEntry>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Order matters: Tokenize tries these in turn at each position and keeps the first match. The
    /// Word pattern excludes whitespace, parentheses, commas and quotes, so it never swallows
    /// another token's text. The quoted pattern accepts any character after a backslash but stops
    /// at an unescaped quote.
    /// </summary>
    protected static readonly FConsoleTokenDef[] mTokenDefs = new FConsoleTokenDef[]
    {
        new FConsoleTokenDef("\\s+", FConsoleTokenType.Whitespace),
        new FConsoleTokenDef("\"(?<contents>(?:[^\"\\\\]|\\\\.)*)\"", FConsoleTokenType.QuotedString, "contents"),
        new FConsoleTokenDef("\\(", FConsoleTokenType.OpenParen),
        new FConsoleTokenDef("\\)", FConsoleTokenType.CloseParen),
        new FConsoleTokenDef(",", FConsoleTokenType.Comma),
        new FConsoleTokenDef("[^\\s(),\"]+", FConsoleTokenType.Word),
    };

    /// <summary>
    /// Each of these is raised after its text has been put into history; listeners can subscribe
    /// directly or through the Add and Remove methods below.
    /// </summary>
    public static event Action<string> OutputEvent;
    public static event Action<string> WarningEvent;
    public static event Action<string> ErrorEvent;
    /// <summary>
    /// Raised with each executed line, whether or not that line failed.
    /// </summary>
    public static event Action<string> CommandExecuted;

    #endregion
    #region Initialization Methods

    public static void Init()
    {
        // Clearing first drops everything registered earlier with Add, so other command classes
        // must be added again after Init.
        mCommands.Clear();
        if (mDerivedType != null)
        {
            Add(mDerivedType);
        }
    }

    /** Register the public static methods of a class marked [ConsoleCommand] */
    public static void Add(Type commandClass)
    {
        // Only public static methods are scanned, and each method's own attribute decides whether
        // it is a command. Overloads share a name, so only the last one seen is kept.
        foreach (MethodInfo method in commandClass.GetMethods(BindingFlags.Public | BindingFlags.Static))
        {
            ConsoleCommand attrib = method.GetCustomAttribute<ConsoleCommand>();
            if (attrib == null)
            {
                continue;
            }

            FConsoleCommandEntry entry = new FConsoleCommandEntry();
            entry.CommandAttrib = attrib;
            entry.Method = method;
            mCommands[method.Name] = entry;
        }
    }

    #endregion
    #region History and Events

    public static IEnumerable<FConsoleHistoryEntry> History
    {
        // Returns the buffer itself, so callers enumerate the live history.
        get { return mHistory; }
    }

    public static void Output(string text)
    {
        // History is written before listeners run, so a listener that reads History already sees
        // the new line.
        mHistory.Put(new FConsoleHistoryEntry(FConsoleHistoryType.CommandOutput, text));
        if (OutputEvent != null)
        {
            OutputEvent(text);
        }
    }

    public static void Warning(string text)
    {
        mHistory.Put(new FConsoleHistoryEntry(FConsoleHistoryType.CommandWarning, text));
        if (WarningEvent != null)
        {
            WarningEvent(text);
        }
    }

    public static void Error(string text)
    {
        mHistory.Put(new FConsoleHistoryEntry(FConsoleHistoryType.CommandError, text));
        if (ErrorEvent != null)
        {
            ErrorEvent(text);
        }
    }

    public static void AddOutputEventListener(Action<string> listener) { OutputEvent += listener; }
    public static void RemoveOutputEventListener(Action<string> listener) { OutputEvent -= listener; }
    public static void AddWarningEventListener(Action<string> listener) { WarningEvent += listener; }
    public static void RemoveWarningEventListener(Action<string> listener) { WarningEvent -= listener; }
    public static void AddErrorEventListener(Action<string> listener) { ErrorEvent += listener; }
    public static void RemoveErrorEventListener(Action<string> listener) { ErrorEvent -= listener; }
    public static void AddCommandExecutedListener(Action<string> listener) { CommandExecuted += listener; }
    public static void RemoveCommandExecutedListener(Action<string> listener) { CommandExecuted -= listener; }

    #endregion
    #region Execution

    /**
     * Run every line of a text as a command; blank lines and // comments are skipped.
     * userEntered: typed on the command line (a Command entry) rather than read from a script
     * (a CommandSaved entry).
     */
    public static void Execute(string text, bool userEntered = false)
    {
        if (text == null)
        {
            return;
        }

        // Splitting on both separators handles either line ending.
        string[] lines = text.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
        for (int i = 0; i < lines.Length; i++)
        {
            // Replace curly quotes with straight quotes, as the config files do
            string line = lines[i].Replace('“', '"').Replace('”', '"').Trim();
            // Only lines that begin with // after trimming count as comments.
            if (line.Length == 0 || line.StartsWith("//"))
            {
                continue;
            }

            // The line is logged before it runs, so its output and any error follow it in the
            // history.
            mHistory.Put(new FConsoleHistoryEntry(userEntered ? FConsoleHistoryType.Command : FConsoleHistoryType.CommandSaved, line));

            string error = ExecuteLine(line);
            if (error != null)
            {
                Error(error);
            }

            // CommandExecuted fires even when the line failed.
            if (CommandExecuted != null)
            {
                CommandExecuted(line);
            }
        }
    }

    /** Run one command line; returns an error message, or null */
    protected static string ExecuteLine(string line)
    {
        List<FConsoleToken> tokens = new List<FConsoleToken>();
        string error = Tokenize(line, tokens);
        if (error != null)
        {
            return error;
        }

        // Execute passes only trimmed, non-empty lines, so at least one non-whitespace token
        // exists here.
        int pos = SkipWhitespace(tokens, 0);
        if (tokens[pos].TokenType != FConsoleTokenType.Word)
        {
            return "Expected a command name: " + line;
        }

        string name = tokens[pos].TokenContents;
        FConsoleCommandEntry command;
        if (!mCommands.TryGetValue(name, out command))
        {
            return "Unknown command: " + name;
        }

        List<string> args = new List<string>();
        // A bare name with nothing after it runs with no arguments; anything else after the name
        // must start with '('.
        pos = SkipWhitespace(tokens, pos + 1);
        if (pos < tokens.Count)
        {
            if (tokens[pos].TokenType != FConsoleTokenType.OpenParen)
            {
                return "Expected '(' after " + name + ". Usage: " + command.GetHelpString();
            }

            error = ParseArguments(tokens, ref pos, args);
            if (error != null)
            {
                return error + " Usage: " + command.GetHelpString();
            }

            pos = SkipWhitespace(tokens, pos);
            if (pos < tokens.Count)
            {
                return "Unexpected text after ')'. Usage: " + command.GetHelpString();
            }
        }

        ParameterInfo[] parameters = command.Method.GetParameters();
        // Example: Foo(1, 2) against Foo(int a) fails here. Foo() against Foo(int a, int b = 5)
        // fails on a as missing, and Foo(1) runs with a = 1 and b = 5.
        if (args.Count > parameters.Length)
        {
            return "Too many arguments. Usage: " + command.GetHelpString();
        }

        object[] values = new object[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
        {
            if (i < args.Count)
            {
                if (!TryConvert(args[i], parameters[i].ParameterType, out values[i]))
                {
                    return "Bad argument " + parameters[i].Name + ": '" + args[i] + "' is not a " + parameters[i].ParameterType.Name + ". Usage: " + command.GetHelpString();
                }
            }
            else if (parameters[i].HasDefaultValue)
            {
                values[i] = parameters[i].DefaultValue;
            }
            else
            {
                return "Missing argument " + parameters[i].Name + ". Usage: " + command.GetHelpString();
            }
        }

        // Only exceptions thrown inside the command are caught. Reflection wraps them in
        // TargetInvocationException, and the message reported is the one from InnerException.
        try
        {
            command.Method.Invoke(null, values);
        }
        catch (TargetInvocationException e)
        {
            return command.Method.Name + " failed: " + e.InnerException.Message;
        }
        return null;
    }

    /** Split a line into tokens with the token definitions; returns an error message, or null */
    protected static string Tokenize(string line, List<FConsoleToken> tokens)
    {
        // At each position the first definition that matches wins, and a position where none
        // matches is an error. An opening quote with no closing quote fails the quoted pattern,
        // and the Word pattern excludes the quote character, so that case is reported as an
        // unterminated quote.
        int pos = 0;
        while (pos < line.Length)
        {
            int length = 0;
            for (int d = 0; d < mTokenDefs.Length && length == 0; d++)
            {
                string contents;
                length = mTokenDefs[d].TryMatch(line, pos, out contents);
                if (length > 0)
                {
                    if (mTokenDefs[d].TokenType == FConsoleTokenType.QuotedString)
                    {
                        // Drops each backslash and keeps the character after it, so the text a\"b
                        // becomes a"b and a\\b becomes a\b.
                        contents = Regex.Replace(contents, "\\\\(.)", "$1");
                    }
                    tokens.Add(new FConsoleToken(mTokenDefs[d].TokenType, contents));
                }
            }

            if (length == 0)
            {
                // Columns count from 1, so a bad character at index 4 is reported at column 5.
                return (line[pos] == '"' ? "Unterminated quote" : "Unexpected character '" + line[pos] + "'") + " at column " + (pos + 1) + ": " + line;
            }
            pos += length;
        }
        return null;
    }

    protected static int SkipWhitespace(List<FConsoleToken> tokens, int pos)
    {
        while (pos < tokens.Count && tokens[pos].TokenType == FConsoleTokenType.Whitespace)
        {
            pos++;
        }
        return pos;
    }

    /**
     * Read "(arg, arg, ...)" starting at the open parenthesis; pos ends after the closing one.
     * Returns an error message, or null.
     */
    protected static string ParseArguments(List<FConsoleToken> tokens, ref int pos, List<string> args)
    {
        // Entered with pos on the '('; an empty list such as () or ( ) gives no arguments.
        pos = SkipWhitespace(tokens, pos + 1);
        if (pos < tokens.Count && tokens[pos].TokenType == FConsoleTokenType.CloseParen)
        {
            pos++;
            return null;
        }

        while (true)
        {
            // Each pass gathers one argument up to the next comma or ')'. Unquoted tokens,
            // whitespace included, are joined and then trimmed, while a quoted string may have
            // only whitespace around it.
            StringBuilder unquoted = new StringBuilder();
            string quoted = null;
            for (; pos < tokens.Count; pos++)
            {
                FConsoleTokenType type = tokens[pos].TokenType;
                if (type == FConsoleTokenType.Comma || type == FConsoleTokenType.CloseParen)
                {
                    break;
                }
                if (type == FConsoleTokenType.OpenParen)
                {
                    return "Unexpected '('.";
                }
                if (type == FConsoleTokenType.QuotedString)
                {
                    // Whitespace before a quote is allowed because the unquoted text trims to
                    // nothing.
                    if (quoted != null || unquoted.ToString().Trim().Length > 0)
                    {
                        return "Unexpected quoted text \"" + tokens[pos].TokenContents + "\".";
                    }
                    quoted = tokens[pos].TokenContents;
                }
                else if (quoted != null && type != FConsoleTokenType.Whitespace)
                {
                    return "Unexpected text after \"" + quoted + "\".";
                }
                else
                {
                    unquoted.Append(tokens[pos].TokenContents);
                }
            }

            // A quoted argument keeps its text exactly, even when empty or padded with spaces, so
            // "" passes an empty string. An empty unquoted slot, as in f(1,,2), is an error.
            string arg = (quoted != null ? quoted : unquoted.ToString().Trim());
            if (quoted == null && arg.Length == 0)
            {
                return "Missing argument " + (args.Count + 1) + ".";
            }
            args.Add(arg);

            // Running out of tokens before a comma or ')' means the list was never closed.
            if (pos >= tokens.Count)
            {
                return "Missing ')'.";
            }
            // Steps past the comma or ')'. After a comma the loop reads another argument, so a
            // trailing comma as in f(1,) fails as missing argument 2.
            pos++;
            if (tokens[pos - 1].TokenType == FConsoleTokenType.CloseParen)
            {
                return null;
            }
        }
    }

    /** Convert an argument to a parameter type */
    protected static bool TryConvert(string text, Type type, out object value)
    {
        // Only string, int, float, bool, Fix64 and enum parameters are handled; any other
        // parameter type fails conversion.
        value = null;
        bool success = false;
        if (type == typeof(string))
        {
            value = text;
            success = true;
        }
        else if (type == typeof(int))
        {
            int v;
            success = FParse.TryParseInt(text, out v);
            value = v;
        }
        else if (type == typeof(float))
        {
            float v;
            success = FParse.TryParseFloat(text, out v);
            value = v;
        }
        else if (type == typeof(bool))
        {
            bool v;
            success = FParse.TryParseBool(text, out v);
            value = v;
        }
        else if (type == typeof(Fix64))
        {
            Fix64 v;
            success = FParseCoreUtilTypes.TryParseFix64(text, out v);
            value = v;
        }
        else if (type.IsEnum)
        {
            // Enum names are matched without regard to case.
            success = Enum.TryParse(type, text, true, out value);
        }
        return success;
    }

    #endregion
}
