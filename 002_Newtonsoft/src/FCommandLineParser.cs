/*
 * Turns an argv-style array into a multi-map of parameter names to values. Each argument is split
 * on a leading one or two dashes and on '='. lastParameter holds a name that has no value yet, so
 * the next bare argument can become its value. A name that never gets a value is given
 * defaultValue. For example {"--size=10", "-v", "file", "-q"} yields size=10, v=file and
 * q=defaultValue.
 */
using System;
using System.Text.RegularExpressions;

public class FCommandLineParser
{
    /// <summary>
    /// With a limit of 3, a bare word splits into 1 part, "-name" or "a=b" into 2 ("", "name"), and
    /// "--name=value" into 3 ("", "name", "value").
    /// </summary>
    protected static Regex mSplitter = new Regex(@"^-{1,2}|=", RegexOptions.Compiled | RegexOptions.IgnoreCase);
    /// <summary>
    /// Drops one optional leading and one optional trailing quote, single or double, so 'abc'
    /// becomes abc.
    /// </summary>
    protected static Regex mRemover = new Regex("^['\"]?(.*?)['\"]?$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

    public static FMultiDictionary<string, string> Parse(string[] commandLine, bool lowerParams = false, string defaultValue = "")
    {
        FMultiDictionary<string, string> Parameters = new FMultiDictionary<string, string>();

        if (commandLine == null)
            return Parameters;

        string lastParameter = null;
        string[] paramParts = null;

        // Add variables from command line.
        foreach (var param in commandLine)
        {
            paramParts = mSplitter.Split(param, 3);
            switch (paramParts.Length)
            {
                // Processing a bare var - this may be a flag or a val for the current var.
                case 1:
                    // A bare word with no pending name is dropped.
                    if (lastParameter != null)
                    {
                        paramParts[0] = mRemover.Replace(paramParts[0], "$1");
                        Add(Parameters, lastParameter, paramParts[0], lowerParams);
                        lastParameter = null;
                    }
                    break;

                // Processing a var with the name in val [0] - previous var without data becomes a flag.
                case 2:
                    // A non-empty first part, as in "a=b", marks the argument as a value rather
                    // than a name, so the whole text goes to the pending name.
                    if (lastParameter != null && paramParts[0].Length > 0)
                    {
                        Add(Parameters, lastParameter, mRemover.Replace(param, "$1"), lowerParams);
                        lastParameter = null;
                        break;
                    }

                    // Starting a new name turns the pending one into a flag with defaultValue.
                    if (lastParameter != null)
                        Add(Parameters, lastParameter, defaultValue, lowerParams);

                    lastParameter = paramParts[1];
                    break;

                // Processing a full var with data in [2].
                case 3:
                    if (lastParameter != null && paramParts[0].Length > 0)
                        goto case 2;

                    if (lastParameter != null)
                        Add(Parameters, lastParameter, defaultValue, lowerParams);

                    lastParameter = paramParts[1];
                    paramParts[2] = mRemover.Replace(paramParts[2], "$1");
                    Add(Parameters, lastParameter, paramParts[2], lowerParams);
                    lastParameter = null;
                    break;
            }
        }

        // A name at the very end never received a value.
        if (lastParameter != null)
            Add(Parameters, lastParameter, defaultValue, lowerParams);

        return Parameters;
    }

    public static void Add(FMultiDictionary<string,string> dict, string parameter, string val, bool lowerParams)
    {
        if(lowerParams) 
            parameter = parameter.ToLower();
        
        dict.Add(parameter, val);
    }
}
