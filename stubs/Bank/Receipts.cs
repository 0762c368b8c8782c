// Replacement for the bank's receipts server: GET /Receipts/Receipt_<DEVID>.pdf on 127.0.0.1 serves that
// device's last transfer receipt as a PDF, built with PdfPig.
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace RendaDorBank
{
    public static class Receipts
    {
        static string address;

        /// <summary>Starts the server once, on a free port, and returns its receipts address.</summary>
        public static string Start()
        {
            lock (typeof(Receipts))
            {
                if (address != null) return address;
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                var listener = new HttpListener();
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                new Thread(() => { while (true) Answer(listener.GetContext()); }) { IsBackground = true }.Start();
                return address = "http://127.0.0.1:" + port + "/Receipts/";
            }
        }

        static void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            const string prefix = "/Receipts/Receipt_";
            List<string> lines = path.StartsWith(prefix) && path.EndsWith(".pdf") ? Bank.ReceiptOf(path.Substring(prefix.Length, path.Length - prefix.Length - 4)) : null;
            using var response = context.Response;
            if (lines == null)
            {
                response.StatusCode = 404;
                return;
            }
            byte[] pdf = Pdf(lines);
            response.ContentType = "application/pdf";
            response.OutputStream.Write(pdf, 0, pdf.Length);
        }

        static byte[] Pdf(List<string> lines)
        {
            var builder = new PdfDocumentBuilder();
            PdfDocumentBuilder.AddedFont font = builder.AddStandard14Font(Standard14Font.Helvetica);
            PdfPageBuilder page = builder.AddPage(UglyToad.PdfPig.Content.PageSize.A5);
            for (int i = 0; i < lines.Count; i++) page.AddText(lines[i], i == 0 ? 12 : 10, new PdfPoint(30, 540 - 24 * i), font);
            return builder.Build();
        }
    }
}
