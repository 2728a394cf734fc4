/*
 * Holds the types behind the console. ConsoleCommand marks a method as a command and carries its
 * help description. FConsoleCommandEntry pairs that attribute with the reflected method to build a
 * help line. FConsoleTokenDef matches one kind of token at a given position in the input, and its
 * results fill FConsoleToken values. FConsoleHistoryEntry keeps one line of console text together
 * with its kind.
 */
using System;
using System.Reflection;
using System.Linq;
using System.Text;
using System.Security.Cryptography.X509Certificates;

/** Attribute to declare a method as a console command */
public class ConsoleCommand : System.Attribute
{
    public string Description;

    public ConsoleCommand(string description)
    {
        Description = description;
    }
}

public class FConsoleHistoryEntry
{
    public FConsoleHistoryType TextType;
    public string Text;

    public FConsoleHistoryEntry(FConsoleHistoryType textType, string text)
    {
        TextType = textType;
        Text = text;
    }
}

/** Value class that holds an attribute/Method pair for a console command */
public class FConsoleCommandEntry
{
    public ConsoleCommand CommandAttrib;
    public MethodInfo Method;

    /** Get a string representation of this command for a help command */
    public string GetHelpString()
    {
        // Builds text such as ConfigSet(configName, newValue): Set the value of a config. A
        // parameter with a default shows as name=value, with string defaults quoted and a null
        // default written as null. Methods without parameters get no parentheses.
        StringBuilder builder = new StringBuilder();
        builder.Append(Method.Name);
        var parameters = Method.GetParameters();
        if (parameters.Length > 0)
        {
            builder.Append("(");

            for (int i = 0; i < parameters.Length; i++)
            {
                builder.Append(parameters[i].Name);
                // RawDefaultValue is DBNull.Value when the parameter declares no default.
                if (parameters[i].RawDefaultValue != System.DBNull.Value)
                {
                    builder.Append("=");
                    if (parameters[i].RawDefaultValue != null)
                    {
                        if (parameters[i].ParameterType == typeof(string))
                            builder.Append("\"");
                        builder.Append(parameters[i].RawDefaultValue.ToString());
                        if (parameters[i].ParameterType == typeof(string))
                            builder.Append("\"");
                    }
                    else
                    {
                        builder.Append("null");
                    }
                }
                if (i < parameters.Length - 1)
                {
                    builder.Append(", ");
                }
            }
            builder.Append(")");
        }

        builder.Append(": ");
        builder.Append(CommandAttrib.Description);
        return builder.ToString();
    }
}

public class FConsoleToken
{
    public FConsoleTokenType TokenType;
    public string TokenContents;

    public FConsoleToken()
    {

    }

    public FConsoleToken(FConsoleTokenType tokenType, string tokenContents)
    {
        TokenType = tokenType;
        TokenContents = tokenContents;
    }
}

public class FConsoleTokenDef
{
    public System.Text.RegularExpressions.Regex TokenRegex;
    public FConsoleTokenType TokenType;
    public string ContentsGroup;

    /// <summary>
    /// contentsGroup names a regex group whose text becomes the token contents instead of the whole
    /// match.
    /// </summary>
    public FConsoleTokenDef(string regexStr, FConsoleTokenType tokenType, string contentsGroup = null)
    {
        //The \G at the front is so use do not skip invalid char types
        TokenRegex = new System.Text.RegularExpressions.Regex(string.Format("\\G{0}", regexStr));
        TokenType = tokenType;
        ContentsGroup = contentsGroup;
    }

    /// <summary>
    /// Returns the match length, or 0 when nothing matches at startPos. A successful empty match
    /// also returns 0.
    /// </summary>
    public int TryMatch(string str, int startPos, out string contents)
    {
        contents = null;
        var match = TokenRegex.Match(str, startPos);
        if (!match.Success)
            return 0;

        if (ContentsGroup != null)
        {
            var groupMatch = match.Groups[ContentsGroup];
            if (groupMatch == null)
                return 0;
            contents = groupMatch.Value;
        }
        else
        {
            // Because of \G the match starts at startPos, so this substring is exactly the matched
            // text.
            contents = str.Substring(startPos, match.Length);
        }

        return match.Length;
    }
}
