// Stands in for the files on the publisher's web host and media host: made at start from the seed, small but real
// (password-protected PDF books, PNG covers and images, a GIF, a WAV, an MP4 container, zips holding index.html and a css folder).
using System.Buffers.Binary;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace PublisherServer;

public static class MadeFiles
{
    /// <summary>Every file the hosts serve, by URL path.</summary>
    public static Dictionary<string, (byte[] Data, string ContentType)> All(Seed seed)
    {
        var files = new Dictionary<string, (byte[], string)> { ["/img/140X140.gif"] = (Gif(), "image/gif") };
        foreach (var product in seed.Products)
        {
            files["/images/PublisherProductImages/" + product.Image] = (Png(product.Image, 140, 180), "image/png");
            if (product.File != null)
                files["/tmp/" + product.File + ".pdf"] = (Pdf(product.Name, product.Pages, product.Password), "application/pdf");
        }
        foreach (var assessment in seed.Assessments)
            files["/images/Assessments/" + assessment.FileName] = (Zip(assessment.Name,
                "<p id=\"query\"></p><script>document.getElementById('query').textContent = location.search;</script>"), "application/zip");
        foreach (var media in seed.Media.Where(m => m.FileName != null))
        {
            var (folder, data, type) = media.FileType switch
            {
                "image" => ("Images", Png(media.FileName, 64, 48), "image/png"),
                "audio" => ("Audio", Wav(), "audio/wav"),
                "video" => ("Video", Mp4(), "video/mp4"),
                _ => ("HTML", Zip(media.Title, "<p>" + media.Description + "</p>"), "application/zip")
            };
            files["/images/PublisherMedia" + folder + "/" + media.FileName] = (data, type);
        }
        return files;
    }

    static byte[] Zip(string title, string body)
    {
        using var stream = new MemoryStream();
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
        {
            // As zip tools write a folder: its own entry, then its files.
            zip.CreateEntry("css/");
            using (var writer = new StreamWriter(zip.CreateEntry("css/style.css").Open()))
                writer.Write("h1 { color: #4caf50; }");
            using (var writer = new StreamWriter(zip.CreateEntry("index.html").Open()))
                writer.Write($"<!DOCTYPE html><html><head><title>{title}</title><link rel=\"stylesheet\" href=\"css/style.css\"></head><body><h1>{title}</h1>{body}</body></html>");
        }
        return stream.ToArray();
    }

    /// <summary>A PDF of one page per book page, encrypted with the standard security handler (RC4, 40 bits) so
    /// that it opens with the user password only.</summary>
    static byte[] Pdf(string title, int pages, string password)
    {
        byte[] padding = Convert.FromHexString("28BF4E5E4E758A4164004E56FFFA01082E2E00B6D0683E802F0CA9FE6453697A");
        byte[] Padded(string text) => Encoding.Latin1.GetBytes(text).Concat(padding).Take(32).ToArray();
        var id = MD5.HashData(Encoding.UTF8.GetBytes(title));
        var owner = Rc4(MD5.HashData(Padded(password + "-publisher"))[..5], Padded(password));
        var key = MD5.HashData(Padded(password).Concat(owner).Concat(BitConverter.GetBytes(-44)).Concat(id).ToArray())[..5];

        var objects = new List<byte[]>
        {
            Encoding.Latin1.GetBytes("<< /Type /Catalog /Pages 2 0 R >>"),
            Encoding.Latin1.GetBytes($"<< /Type /Pages /Count {pages} /Kids [{string.Join(" ", Enumerable.Range(0, pages).Select(i => $"{4 + 2 * i} 0 R"))}] >>"),
            Encoding.Latin1.GetBytes("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>")
        };
        for (int page = 1; page <= pages; page++)
        {
            int contentNumber = 5 + 2 * (page - 1);
            var text = $"{title} - page {page}".Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
            var content = Rc4(MD5.HashData(key.Concat(new byte[] { (byte)contentNumber, (byte)(contentNumber >> 8), 0, 0, 0 }).ToArray())[..10],
                Encoding.Latin1.GetBytes($"BT /F1 18 Tf 72 720 Td ({text}) Tj ET"));
            objects.Add(Encoding.Latin1.GetBytes($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 3 0 R >> >> /Contents {contentNumber} 0 R >>"));
            objects.Add(Encoding.Latin1.GetBytes($"<< /Length {content.Length} >>\nstream\n").Concat(content).Concat(Encoding.Latin1.GetBytes("\nendstream")).ToArray());
        }
        objects.Add(Encoding.Latin1.GetBytes($"<< /Filter /Standard /V 1 /R 2 /O <{Convert.ToHexString(owner)}> /U <{Convert.ToHexString(Rc4(key, padding))}> /P -44 >>"));

        using var pdf = new MemoryStream();
        void Write(string text) => pdf.Write(Encoding.Latin1.GetBytes(text));
        Write("%PDF-1.4\n");
        var offsets = new List<long>();
        for (int i = 0; i < objects.Count; i++)
        {
            offsets.Add(pdf.Position);
            Write($"{i + 1} 0 obj\n");
            pdf.Write(objects[i]);
            Write("\nendobj\n");
        }
        long xref = pdf.Position;
        Write($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
        foreach (var offset in offsets)
            Write($"{offset:D10} 00000 n \n");
        Write($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R /Encrypt {objects.Count} 0 R /ID [<{Convert.ToHexString(id)}> <{Convert.ToHexString(id)}>] >>\nstartxref\n{xref}\n%%EOF\n");
        return pdf.ToArray();
    }

    static byte[] Rc4(byte[] key, byte[] data)
    {
        var s = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray();
        for (int i = 0, j = 0; i < 256; i++)
        {
            j = (j + s[i] + key[i % key.Length]) & 255;
            (s[i], s[j]) = (s[j], s[i]);
        }
        var output = new byte[data.Length];
        for (int n = 0, i = 0, j = 0; n < data.Length; n++)
        {
            i = (i + 1) & 255;
            j = (j + s[i]) & 255;
            (s[i], s[j]) = (s[j], s[i]);
            output[n] = (byte)(data[n] ^ s[(s[i] + s[j]) & 255]);
        }
        return output;
    }

    /// <summary>A PNG of one colour, taken from the name.</summary>
    static byte[] Png(string name, int width, int height)
    {
        var colour = MD5.HashData(Encoding.UTF8.GetBytes(name));
        var raw = new byte[height * (1 + 3 * width)];
        for (int i = 0; i < raw.Length; i++)
            raw[i] = i % (1 + 3 * width) == 0 ? (byte)0 : colour[(i % (1 + 3 * width) - 1) % 3];
        using var compressed = new MemoryStream();
        using (var zlib = new ZLibStream(compressed, CompressionLevel.Optimal))
            zlib.Write(raw);
        var header = new byte[13];
        BinaryPrimitives.WriteInt32BigEndian(header, width);
        BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
        header[8] = 8;
        header[9] = 2;
        using var png = new MemoryStream();
        png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
        foreach (var (type, data) in new[] { ("IHDR", header), ("IDAT", compressed.ToArray()), ("IEND", Array.Empty<byte>()) })
        {
            var chunk = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            var number = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(number, data.Length);
            png.Write(number);
            png.Write(chunk);
            BinaryPrimitives.WriteUInt32BigEndian(number, Crc32(chunk));
            png.Write(number);
        }
        return png.ToArray();
    }

    static uint Crc32(byte[] data)
    {
        uint crc = 0xFFFFFFFF;
        foreach (var b in data)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++)
                crc = (crc >> 1) ^ (0xEDB88320 & (0 - (crc & 1)));
        }
        return ~crc;
    }

    /// <summary>A 1x1 GIF: header, two-colour table, one image whose LZW data is clear, pixel 0, end.</summary>
    static byte[] Gif() => Encoding.ASCII.GetBytes("GIF89a").Concat(new byte[]
    {
        1, 0, 1, 0, 0x80, 0, 0, 0xFF, 0xFF, 0xFF, 0, 0, 0,
        0x2C, 0, 0, 0, 0, 1, 0, 1, 0, 0, 2, 2, 0x44, 0x01, 0, 0x3B
    }).ToArray();

    /// <summary>One and a half seconds of a 440 Hz tone, 8 kHz 8-bit mono PCM.</summary>
    static byte[] Wav()
    {
        var samples = Enumerable.Range(0, 12000).Select(i => (byte)(128 + 60 * Math.Sin(2 * Math.PI * 440 * i / 8000))).ToArray();
        using var wav = new MemoryStream();
        using var writer = new BinaryWriter(wav);
        writer.Write(Encoding.ASCII.GetBytes("RIFF"));
        writer.Write(36 + samples.Length);
        writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
        writer.Write(16);
        writer.Write((short)1);
        writer.Write((short)1);
        writer.Write(8000);
        writer.Write(8000);
        writer.Write((short)1);
        writer.Write((short)8);
        writer.Write(Encoding.ASCII.GetBytes("data"));
        writer.Write(samples.Length);
        writer.Write(samples);
        writer.Flush();
        return wav.ToArray();
    }

    /// <summary>An MP4 (ISO base media) file of one second: file type box and a movie header, no tracks.</summary>
    static byte[] Mp4()
    {
        byte[] Box(string type, byte[] body)
        {
            var box = new byte[8 + body.Length];
            BinaryPrimitives.WriteInt32BigEndian(box, box.Length);
            Encoding.ASCII.GetBytes(type).CopyTo(box, 4);
            body.CopyTo(box, 8);
            return box;
        }
        var movieHeader = new byte[100];
        BinaryPrimitives.WriteInt32BigEndian(movieHeader.AsSpan(12), 1000);
        BinaryPrimitives.WriteInt32BigEndian(movieHeader.AsSpan(16), 1000);
        BinaryPrimitives.WriteInt32BigEndian(movieHeader.AsSpan(20), 0x00010000);
        BinaryPrimitives.WriteInt16BigEndian(movieHeader.AsSpan(24), 0x0100);
        foreach (var (at, value) in new[] { (36, 0x00010000), (52, 0x00010000), (68, 0x40000000) })
            BinaryPrimitives.WriteInt32BigEndian(movieHeader.AsSpan(at), value);
        BinaryPrimitives.WriteInt32BigEndian(movieHeader.AsSpan(96), 1);
        return Box("ftyp", Encoding.ASCII.GetBytes("isom\0\0\u0002\0isommp41"))
            .Concat(Box("moov", Box("mvhd", movieHeader))).ToArray();
    }
}
