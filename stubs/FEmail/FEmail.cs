// Stands in for the native mail plugin (FEmail): each message is written to an Outbox folder under Application.persistentDataPath and answered with success.
using System;
using System.IO;
using System.Text;

public static class FEmail
{
    private static readonly object sLock = new object();
    private static int sCount;

    public static bool CanShowComposer()
    {
        return true;
    }

    public static bool ShowComposerWithImageAndFiles(string to, string bcc, string subject, string body, string imagePath, float imageQuality, string[] filenames, string[] mimeTypes, Action<bool> onDone, bool allowCancel)
    {
        return Send(onDone, "To: " + to, "Bcc: " + bcc, subject, body, imagePath, filenames);
    }

    public static bool APISendWithImageAndFiles(string to, string bcc, string subject, string body, string imagePath, float imageQuality, string[] filenames, string[] mimeTypes, Action<bool> onDone, bool allowCancel)
    {
        return Send(onDone, "To: " + to, "Bcc: " + bcc, subject, body, imagePath, filenames);
    }

    public static bool APISendBasic(string fromName, string fromAddress, string to, string subject, string body)
    {
        return Send(null, "From: " + fromName + " <" + fromAddress + ">", "To: " + to, subject, body, null, null);
    }

    /// <summary>Writes one message file: its header lines, subject, attachment names, a blank line and the body.</summary>
    private static bool Send(Action<bool> onDone, string header1, string header2, string subject, string body, string imagePath, string[] filenames)
    {
        var text = new StringBuilder();
        text.Append(header1).Append('\n');
        text.Append(header2).Append('\n');
        text.Append("Subject: ").Append(subject).Append('\n');
        if (!string.IsNullOrEmpty(imagePath))
        {
            text.Append("Attachment: ").Append(Path.GetFileName(imagePath)).Append('\n');
        }
        if (filenames != null)
        {
            foreach (string filename in filenames)
            {
                text.Append("Attachment: ").Append(Path.GetFileName(filename)).Append('\n');
            }
        }
        text.Append('\n').Append(body).Append('\n');

        string outbox = Path.Combine(UnityEngine.Application.persistentDataPath, "Outbox");
        Directory.CreateDirectory(outbox);
        string name;
        lock (sLock)
        {
            sCount++;
            name = "Message-" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + "-" + sCount + ".txt";
        }
        File.WriteAllText(Path.Combine(outbox, name), text.ToString());
        UnityEngine.Debug.Log("[FEmail] message '" + subject + "' written to " + name);

        if (onDone != null)
        {
            onDone(true);
        }
        return true;
    }
}
