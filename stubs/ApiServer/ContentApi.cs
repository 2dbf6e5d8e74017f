// Stands in for the back-end server's content services: tickets (odata/Ticket), shared chart pages (SaveHtml), the HTML-to-PDF renderer (RenderPdf) and device pictures.
namespace ApiServer
{
    using Microsoft.AspNetCore.Builder;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Routing;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;

    public static class ContentApi
    {
        private static readonly byte[] BlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR42mP4//8/AAX+Av4zEpUUAAAAAElFTkSuQmCC");

        public static void Map(WebApplication app, RouteGroupBuilder authenticated, ServerStore store)
        {
            // Feedback from the ticket popup; the client's Id makes a resend update the same ticket.
            authenticated.MapPost("odata/Ticket", async (HttpContext context) =>
            {
                var body = await Http.ReadObjectAsync(context.Request);
                var title = Http.Str(body, "Title")?.Trim();
                if (string.IsNullOrEmpty(title))
                    return Http.Text("عنوان نمی تواند خالی باشد");
                var userId = Http.UserId(context);
                lock (store.Gate)
                {
                    var id = Http.Str(body, "Id") ?? Guid.NewGuid().ToString();
                    var ticket = store.Tickets.FirstOrDefault(t => t.Id == id);
                    if (ticket != null && ticket.UserId != userId)
                        return Http.Text("این درخواست متعلق به کاربر دیگری است", 403);
                    if (ticket == null)
                        store.Tickets.Add(ticket = new Ticket { Id = id, UserId = userId, CreatedById = userId });
                    ticket.Title = title;
                    ticket.Description = Http.Str(body, "Description");
                    ticket.CreatedTime = Http.Get(body, "CreatedTime") is JValue { Value: DateTime time } ? new DateTimeOffset(time) : DateTimeOffset.UtcNow;
                    ticket.Version = store.NextVersion("Ticket");
                    return ODataApi.Entity(context, "Ticket", ticket, 201);
                }
            });

            // Keeps the chart page and answers its path as a JSON string ("/sharedhtml/<id>.html"): the app drops the first two
            // characters and the last one and appends the rest to "<base>/".
            authenticated.MapPost("api/app/SaveHtml", async (HttpContext context) =>
            {
                var html = Unpack(await Http.ReadObjectAsync(context.Request));
                if (html == null)
                    return Http.Text("محتوای صفحه ارسال نشده است");
                var id = Guid.NewGuid().ToString("N");
                lock (store.Gate)
                    store.SharedPages[id] = new SharedPage(id, Http.UserId(context), html, DateTimeOffset.UtcNow);
                return Http.Json($"/sharedhtml/{id}.html");
            });

            // The shared link, for anyone who has it.
            app.MapGet("sharedhtml/{file}", (string file) =>
            {
                lock (store.Gate)
                    return file.EndsWith(".html") && store.SharedPages.TryGetValue(file[..^5], out var page)
                        ? Results.Content(page.Html, "text/html; charset=utf-8") : Http.Text("صفحه یافت نشد", 404);
            });

            // A plain renderer stand-in: the same body as SaveHtml, answered as a PDF of the page's text.
            authenticated.MapPost("api/app/RenderPdf", async (HttpContext context) =>
            {
                var html = Unpack(await Http.ReadObjectAsync(context.Request));
                return html == null ? Http.Text("محتوای صفحه ارسال نشده است") : Results.File(Pdf.FromHtml(html), "application/pdf", "notebook.pdf");
            });

            // Device pictures for image views (no bearer needed); a blank picture when the device has none.
            app.MapGet("api/app/MedicalDevicePicture", (string medicalDeviceId) =>
            {
                var image = (string)store.Find("MedicalDevice", Guid.TryParse(medicalDeviceId, out var id) ? id.ToString() : null)?.Data["Image"];
                byte[] bytes;
                try
                {
                    bytes = string.IsNullOrEmpty(image) ? BlankPng : Convert.FromBase64String(image);
                }
                catch (FormatException)
                {
                    bytes = BlankPng;
                }
                return Results.File(bytes, bytes.Length > 2 && bytes[0] == 0xFF && bytes[1] == 0xD8 ? "image/jpeg" : "image/png");
            });
        }

        /// <summary>The HTML of a {htmlContent: base64(gzip(UTF-8 html))} body (or the first string member); plain HTML is taken as it is.</summary>
        private static string Unpack(JObject body)
        {
            var content = Http.Str(body, "htmlContent") ?? body.Properties().Select(p => p.Value).OfType<JValue>().FirstOrDefault(v => v.Type == JTokenType.String)?.ToString();
            if (string.IsNullOrEmpty(content))
                return null;
            try
            {
                using var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(content)), CompressionMode.Decompress);
                using var reader = new StreamReader(gzip, Encoding.UTF8);
                return reader.ReadToEnd();
            }
            catch (Exception e) when (e is FormatException || e is InvalidDataException)
            {
                return content.TrimStart().StartsWith("<") ? content : null;
            }
        }
    }

    /// <summary>A minimal hand-written PDF: A4 pages of Helvetica text. Persian letters are transliterated (Helvetica has no Persian glyphs);
    /// the page title keeps the original text in the document information.</summary>
    public static class Pdf
    {
        private const int LinesPerPage = 52, CharsPerLine = 90;

        private static readonly Dictionary<char, string> Latin = new Dictionary<char, string>
        {
            ['ا'] = "a", ['آ'] = "a", ['أ'] = "a", ['إ'] = "e", ['ب'] = "b", ['پ'] = "p", ['ت'] = "t", ['ث'] = "s", ['ج'] = "j", ['چ'] = "ch", ['ح'] = "h",
            ['خ'] = "kh", ['د'] = "d", ['ذ'] = "z", ['ر'] = "r", ['ز'] = "z", ['ژ'] = "zh", ['س'] = "s", ['ش'] = "sh", ['ص'] = "s", ['ض'] = "z", ['ط'] = "t",
            ['ظ'] = "z", ['ع'] = "'", ['غ'] = "gh", ['ف'] = "f", ['ق'] = "gh", ['ک'] = "k", ['ك'] = "k", ['گ'] = "g", ['ل'] = "l", ['م'] = "m", ['ن'] = "n",
            ['و'] = "v", ['ؤ'] = "v", ['ه'] = "h", ['ة'] = "h", ['ی'] = "y", ['ي'] = "y", ['ئ'] = "y", ['ء'] = "'", ['،'] = ",", ['؛'] = ";", ['؟'] = "?",
            ['\u200c'] = "", ['\u200f'] = "", ['\u200e'] = "", ['\u064b'] = "", ['\u064e'] = "", ['\u064f'] = "", ['\u0650'] = "", ['\u0651'] = "", ['\u0652'] = "",
            ['\u00a0'] = " ", ['«'] = "\"", ['»'] = "\"", ['–'] = "-", ['—'] = "-",
        };

        /// <summary>The page's visible text: no scripts, styles or pictures; block ends become line breaks.</summary>
        public static string TextOf(string html)
        {
            var text = Regex.Replace(html, @"<(script|style|head)\b.*?</\1\s*>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<br\s*/?>|</(p|div|tr|h\d|li|table|ul|ol)\s*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"</t[dh]\s*>", "  ", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", " "));
            var lines = text.Split('\n').Select(l => Regex.Replace(l, @"[ \t\r]+", " ").Trim()).Where(l => l.Length > 0);
            return string.Join("\n", lines);
        }

        public static byte[] FromHtml(string html)
        {
            var title = WebUtility.HtmlDecode(Regex.Match(html, @"<title>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase).Groups[1].Value).Trim();
            var lines = TextOf(html).Split('\n').Select(ToLatin).SelectMany(Wrap).ToList();
            var pages = lines.Count == 0 ? new List<List<string>> { new List<string>() }
                : lines.Select((l, i) => (l, i)).GroupBy(x => x.i / LinesPerPage, x => x.l).Select(g => g.ToList()).ToList();
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                $"<< /Type /Pages /Count {pages.Count} /Kids [{string.Join(" ", pages.Select((_, i) => $"{5 + 2 * i} 0 R"))}] >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                $"<< /Title <FEFF{Convert.ToHexString(Encoding.BigEndianUnicode.GetBytes(title.Length > 0 ? title : "JalviVo"))}> /Producer (ApiServer RenderPdf stand-in) >>",
            };
            foreach (var page in pages)
            {
                var content = new StringBuilder("BT /F1 10 Tf 14 TL 50 792 Td\n");
                foreach (var line in page)
                    content.Append('(').Append(Escape(line)).Append(") Tj T*\n");
                content.Append("ET");
                objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents {objects.Count + 2} 0 R >>");
                objects.Add($"<< /Length {content.Length} >>\nstream\n{content}\nendstream");
            }
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            var xref = pdf.Length;
            pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets)
                pdf.Append($"{offset:D10} 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R /Info 4 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        /// <summary>Latin text for Helvetica: Persian and Arabic digits to ASCII, letters transliterated, anything else not ASCII as '?'.</summary>
        public static string ToLatin(string text) =>
            string.Concat(text.Select(c => c < 128 ? c.ToString() : Http.AsciiDigit(c) is char digit ? digit.ToString()
                : Latin.TryGetValue(c, out var latin) ? latin : "?"));

        private static IEnumerable<string> Wrap(string line)
        {
            while (line.Length > CharsPerLine)
            {
                var cut = line.LastIndexOf(' ', CharsPerLine);
                cut = cut <= 0 ? CharsPerLine : cut;
                yield return line[..cut];
                line = line[cut..].TrimStart();
            }
            yield return line;
        }

        private static string Escape(string text) => text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
    }
}
