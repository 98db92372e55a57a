// Stands in for the public DNS servers AccountService asks for an email domain's MX records (the app is pointed here by SOLSAVEL_DNS_SERVER):
// names under the TLDs RFC 6761 reserves as never existing (.invalid, .test) get NXDOMAIN, .localhost names no records, any other name one MX.
using System.Net.Sockets;

static class DnsStandIn
{
    public static async Task Serve(UdpClient udp, CancellationToken stop)
    {
        using var _ = udp;
        while (!stop.IsCancellationRequested)
        {
            UdpReceiveResult q;
            byte[] a;
            try { q = await udp.ReceiveAsync(stop); a = Answer(q.Buffer); }
            catch (OperationCanceledException) { return; }
            catch (Exception) { continue; }
            if (a != null) await udp.SendAsync(a, q.RemoteEndPoint, stop);
        }
    }

    // RFC 1035: 12-byte header, then the question (labels, type, class) echoed back, then the answer if any.
    static byte[] Answer(byte[] q)
    {
        if (q.Length < 12 || (q[2] & 0xF8) != 0 || q[4] != 0 || q[5] != 1) return null;
        var labels = new List<string>();
        int i = 12;
        for (; q[i] != 0; i += q[i] + 1) labels.Add(System.Text.Encoding.ASCII.GetString(q, i + 1, q[i]));
        if (i + 5 > q.Length) return null;
        var tld = labels.LastOrDefault()?.ToLowerInvariant();
        bool nx = tld is "invalid" or "test", mx = !nx && tld is not (null or "localhost") && q[i + 1] == 0 && q[i + 2] == 15;
        var r = q[..(i + 5)];
        (r[2], r[3]) = ((byte)(0x84 | q[2] & 1), (byte)(0x80 | (nx ? 3 : 0)));
        (r[6], r[7], r[8], r[9], r[10], r[11]) = (0, (byte)(mx ? 1 : 0), 0, 0, 0, 0);
        return mx ? r.Concat(new byte[] { 0xC0, 12, 0, 15, 0, 1, 0, 0, 1, 44, 0, 9, 0, 10, 4, (byte)'m', (byte)'a', (byte)'i', (byte)'l', 0xC0, 12 }).ToArray() : r;
    }
}
