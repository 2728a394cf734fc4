/*
 * Plain exception type that adds only a message-taking constructor to Exception.
 */
using System;

public class FChunkException : Exception
{
    public FChunkException()
    {
    }

    public FChunkException(string message) : base(message)
    {
    }
}
