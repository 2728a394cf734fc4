/** Kind of a token of a console command line: Name(arg, "quoted arg") */
public enum FConsoleTokenType
{
    Whitespace,
    QuotedString,
    OpenParen,
    CloseParen,
    Comma,
    Word,
}
