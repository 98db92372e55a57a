using System.IO;
using System.IO.Compression;
using System.Text;

internal static class GzipHelper
{
    /// <summary>
    /// Decompresses GZip data and returns it as UTF-8 text.
    /// </summary>
    public static string Decompress(byte[] bytes)
    {
        using var msi = new MemoryStream(bytes);
        using var mso = new MemoryStream();
        // Disposing the GZip stream also closes msi; mso stays open, so its bytes can still be
        // read below.
        using (var gs = new GZipStream(msi, CompressionMode.Decompress))
        {
            CopyStream(gs, mso);
        }
        return Encoding.UTF8.GetString(mso.ToArray());
    }

    /// <summary>
    /// Copies the input stream into the output stream.
    /// </summary>
    public static void CopyStream(Stream input, Stream output)
    {
        var bytes = new byte[4096];
        int n;
        // Read returns 0 only at end of stream; short reads are written using their actual count
        // n.
        while ((n = input.Read(bytes, 0, bytes.Length)) != 0)
        {
            output.Write(bytes, 0, n);
        }
    }
}
