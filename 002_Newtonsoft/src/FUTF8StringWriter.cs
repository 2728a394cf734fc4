using System.IO;
using System.Text;

/// <summary>
/// A StringWriter that reports UTF-8, so an XML writer over it declares encoding="utf-8".
/// </summary>
public class FUTF8StringWriter : StringWriter
{
    public override Encoding Encoding
    {
        get { return Encoding.UTF8; }
    }
}
