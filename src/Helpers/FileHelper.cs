/*
 * Static helpers for unique file names, zip and deflate compression, text reading and writing, WPF
 * image conversion and HTTP downloads. Both GenerarFileName overloads build a reference from the
 * prefix's first character plus a random seven-digit number and redraw it until no file of that
 * name exists, and GetReferenciaExterna reads it back from the last underscore-separated part of a
 * name. BytesToBitmapImage keeps its stream as the image source, which BitmapImageToBytes reads
 * back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using Ralrolio.Core.Infraestructure.File;
using Ralrolio.Core.Infraestructure.File.StoreKeepers;
using Ralrolio.Core.Infraestructure.Utils;


namespace Ralrolio.Core.Application.Helpers
{
    public static class FileHelper
    {

        /// <summary>
        /// Random.Next excludes its upper bound, so references run from 1000000 to 9999998 and
        /// always have seven digits.
        /// </summary>
        const int MinRefExt = 1000000;
        const int MaxRefExt = 9999999;
        const int DefaultBufferSize = 4096;
        /// <summary>
        /// Shared by Read and ReadAllLinesAsync; SequentialScan hints that the file is read from
        /// start to end.
        /// </summary>
        const FileOptions DefaultOptions = FileOptions.Asynchronous | FileOptions.SequentialScan;


        /// <summary>
        /// Builds prefijo_tipo_yyyyMMdd_reference.extension, so prefijo "AB" with a draw of 1234567
        /// and extension "pdf" ends in "_A1234567.pdf". prefijo must be non-empty since its first
        /// character is read, and a null rutaFolder returns the first name unchecked.
        /// </summary>
        public static string GenerarFileName(string rutaFolder, string prefijo, string tipo, DateTime periodo, string extension)
        {

            bool existeFichero = false;
            string nombreFichero = string.Empty;
            string refExterna = string.Empty;
            char prefixRefExterna = prefijo[0];

            // The first pass draws because refExterna starts empty; existeFichero is set
            // afterwards so each retry forces a fresh draw instead of reusing the clashing
            // reference.
            do
            {
                refExterna = GenerarReferenciaExterna(refExterna, existeFichero, prefixRefExterna);

                nombreFichero = $"{prefijo}_{tipo}_{periodo.ToString("yyyyMMdd")}_{refExterna}.{extension}";

                // An empty tipo leaves a doubled underscore, which is collapsed so the date
                // follows the prefix directly.
                if (string.IsNullOrEmpty(tipo))
                    nombreFichero = nombreFichero.Replace("__", "_");

                existeFichero = true;

            } while (rutaFolder != null && File.Exists(Path.Combine(rutaFolder, nombreFichero)));

            return nombreFichero;
        }

        /// <summary>
        /// Keeps refExterna unless it is empty or forceNew is set, in which case it becomes the
        /// prefix character followed by a new seven-digit number.
        /// </summary>
        private static string GenerarReferenciaExterna(string refExterna, bool forceNew, char prefixRefExterna)
        {
            if (string.IsNullOrEmpty(refExterna) || forceNew)
            {
                var rnd = new Random();
                refExterna = prefixRefExterna + rnd.Next(MinRefExt, MaxRefExt).ToString();
            }

            return refExterna;
        }

        /// <summary>
        /// Same retry scheme, but the name is only reference and extension: prefijo "Recibo" and
        /// extension "xml" give names like "R1234567.xml".
        /// </summary>
        public static string GenerarFileName(string rutaFolder, string prefijo, string extension)
        {

            bool existeFichero = false;
            string nombreFichero = string.Empty;
            string refExterna = string.Empty;
            char prefixRefExterna = prefijo[0];

            do
            {
                refExterna = GenerarReferenciaExterna(refExterna, existeFichero, prefixRefExterna);

                nombreFichero = $"{refExterna}.{extension}";

                existeFichero = true;

            } while (rutaFolder != null && File.Exists(Path.Combine(rutaFolder, nombreFichero)));

            return nombreFichero;
        }

        /// <summary>
        /// Takes the part after the last underscore of the name without extension, so names from
        /// either GenerarFileName yield their reference; "R1234567.xml" has no underscore and comes
        /// back as "R1234567".
        /// </summary>
        public static string GetReferenciaExterna(string pathFileName)
        {
            var referenciaExterna = string.Empty;

            var fichero = Path.GetFileNameWithoutExtension(pathFileName);
            var splitFile = fichero.Split('_');
            if (splitFile != null && splitFile.Count() > 0) referenciaExterna = splitFile.Last();
            else referenciaExterna = fichero;

            return referenciaExterna;
        }


        /// <summary>
        /// Creates or overwrites the zip and stores each file at the archive root under its bare
        /// name, so folder structure is not kept.
        /// </summary>
        public static void Compress(string rutaFicheroZip, IList<FileInfo> files)
        {
            using (var zipToOpen = File.Create(rutaFicheroZip))
            {
                using (ZipArchive archive = new ZipArchive(zipToOpen, ZipArchiveMode.Create))
                {
                    foreach (FileInfo file in files)
                    {

                        archive.CreateEntryFromFile(file.FullName, file.Name, CompressionLevel.Optimal);
                    }
                }
            }
        }

        public static void Compress(string rutaFicheroZip, IList<string> files)
        {
            using (var zipToOpen = File.Create(rutaFicheroZip))
            {
                using (ZipArchive archive = new ZipArchive(zipToOpen, ZipArchiveMode.Create))
                {
                    FileInfo fileInfo;
                    foreach (string file in files)
                    {
                        fileInfo = new FileInfo(file);
                        archive.CreateEntryFromFile(fileInfo.FullName, fileInfo.Name, CompressionLevel.Optimal);
                    }
                }
            }
        }

        /// <summary>
        /// Extracts into the folder holding the zip; an entry such as "../x" whose resolved path
        /// leaves that folder throws IOException, and entries extracted before it stay on disk.
        /// </summary>
        public static void Decompress(FileInfo fileToDecompress)
        {

            var directorioDestino = Path.GetFullPath(fileToDecompress.DirectoryName);
            // The trailing separator stops a sibling folder sharing the same start, such as
            // "data2" beside "data", from passing the prefix check.
            var prefijoDestino = directorioDestino.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? directorioDestino
                : directorioDestino + Path.DirectorySeparatorChar;

            using (ZipArchive archive = ZipFile.OpenRead(fileToDecompress.FullName))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    var rutaDestino = Path.GetFullPath(Path.Combine(directorioDestino, entry.FullName));
                    if (!rutaDestino.StartsWith(prefijoDestino, StringComparison.OrdinalIgnoreCase))
                        throw new IOException($"La entrada '{entry.FullName}' queda fuera del directorio de destino.");

                    // A folder entry (empty Name) only creates its folder.
                    Directory.CreateDirectory(Path.GetDirectoryName(rutaDestino));
                    // ExtractToFile without the overwrite flag throws IOException when the target
                    // file already exists.
                    if (entry.Name.Length > 0) entry.ExtractToFile(rutaDestino);
                }
            }
        }

        public static Task<List<string>> ReadAllLinesAsync(string path, string codigo = null)
        {
            return ReadAllLinesAsync(path, Encoding.UTF8, codigo);
        }

        /// <summary>
        /// A null encoding falls back to UTF-8; FileShare.Read lets others read the file meanwhile
        /// but not write to it.
        /// </summary>
        public static string Read(string path, Encoding encoding = null)
        {
            var texto = string.Empty;
            encoding = encoding == null ? Encoding.UTF8 : encoding;
            var bufferSize = DefaultBufferSize;

            var fileOptions = DefaultOptions;

            using (var sourceStream =
                new FileStream(
                    path,
                    FileMode.Open, FileAccess.Read, FileShare.Read,
                    bufferSize,
                    fileOptions))
            using (var reader = new StreamReader(sourceStream, encoding))
            {
                texto = reader.ReadToEnd();
                reader.Close();
            }

            return texto;
        }

        /// <summary>
        /// Line terminators are dropped and a non-empty codigo is appended after a semicolon, so
        /// "a;b" with codigo "7" becomes "a;b;7"; an empty file gives an empty list.
        /// </summary>
        public static async Task<List<string>> ReadAllLinesAsync(string path, Encoding encoding, string codigo = null)
        {
            var lineas = new List<string>();
            var bufferSize = DefaultBufferSize;

            var fileOptions = DefaultOptions;

            using (var sourceStream =
                new FileStream(
                    path,
                    FileMode.Open, FileAccess.Read, FileShare.Read,
                    bufferSize,
                    fileOptions))
            using (var reader = new StreamReader(sourceStream, encoding))
            {
                string line;
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    if (!String.IsNullOrEmpty(codigo))
                        line = line + ";" + codigo;
                    lineas.Add(line);
                }
            }

            return lineas;
        }

        /// <summary>
        /// Returns datos[pos], or an empty string when datos is null or empty or pos is past the
        /// end; a negative pos passes the check and the indexer throws.
        /// </summary>
        public static string GetDatoLineaFichero(string[] datos, int pos)
        {
            var dato = string.Empty;

            if (datos != null && datos.Count() > 0 && pos <= datos.Count() - 1)
            {
                dato = datos[pos];
            }

            return dato;
        }

        public static void WriteAllLines(string path, string text)
        {
            WriteAllLines(path, text, false);
        }

        /// <summary>
        /// Creates the file when missing; append adds to its end instead of replacing it, and
        /// StreamWriter writes UTF-8 without a byte order mark.
        /// </summary>
        public static void WriteAllLines(string path, string text, bool append = false)
        {
            using (StreamWriter outputFile = new StreamWriter(path, append))
            {
                outputFile.Write(text);
                if (outputFile != null) outputFile.Close();
            }
        }

        /// <summary>
        /// Writes the stream's whole buffer, whatever its Position, to the temp folder as fileName,
        /// replacing any file there, then opens it with the shell's default handler; GetTempPath
        /// ends in a separator, so plain concatenation forms the path.
        /// </summary>
        public static void OpenPdf(MemoryStream memoryStream, string fileName)
        {
            if (memoryStream == null)
            {
                return;
            }
            var path = Path.GetTempPath();
            path += fileName;
            using (var fileStream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                var bytes = memoryStream.ToArray();
                fileStream.Write(bytes, 0, bytes.Length);
            }

            if (!String.IsNullOrEmpty(path))
                Process.Start(path);
        }

        /// <summary>
        /// Picks the largest unit reached, formatting up to two decimals in the current culture:
        /// 1536 gives "1.5 KB", 1048576 gives "1 MB", and zero or negative gives "0 Bytes".
        /// </summary>
        static string GetFileSizeString(int byteCount)
        {
            var size = "0 Bytes";
            if (byteCount >= 1073741824.0)
                size = String.Format("{0:##.##}", byteCount / 1073741824m) + " GB";
            else if (byteCount >= 1048576.0)
                size = String.Format("{0:##.##}", byteCount / 1048576m) + " MB";
            else if (byteCount >= 1024.0)
                size = String.Format("{0:##.##}", byteCount / 1024m) + " KB";
            else if (byteCount > 0 && byteCount < 1024.0)
                size = byteCount.ToString() + " Bytes";
            return size;
        }

        static decimal GetFileSizeKB(int byteCount)
        {
            return (decimal)byteCount / 1024;
        }

        /// <summary>
        /// Compares fractional kilobytes, so 1025 bytes fail a 1 KB limit; a null data throws
        /// inside the try and the method returns true.
        /// </summary>
        public static bool IsFactible(byte[] data, int maxSizeKB)
        {
            var factible = true;
            try
            {
                factible = GetFileSizeKB(data.Length) <= maxSizeKB;
            }
            catch
            {
                return factible;
            }
            return factible;
        }

        /// <summary>
        /// Scales so the longer side equals maxWidthOrHeight, keeping the aspect ratio: a 400x200
        /// image with 100 becomes 100x50, and smaller images are enlarged the same way.
        /// </summary>
        public static BitmapSource CreateResizedImage(BitmapImage original, int maxWidthOrHeight)
        {
            // The decimal cast avoids integer division, which would give 0 whenever the image is
            // larger than the target.
            var ratio = (decimal)maxWidthOrHeight / Math.Max(original.PixelWidth, original.PixelHeight);
            var newWidth = (int)Math.Round(ratio * original.PixelWidth);
            var newHeight = (int)Math.Round(ratio * original.PixelHeight);
            var newRect = new Rect(0, 0, newWidth, newHeight);

            var newDrawing = new DrawingVisual();
            using (var drawingContext = newDrawing.RenderOpen())
            {
                drawingContext.DrawImage(original, newRect);
            }

            var newImage = new RenderTargetBitmap(
                (int)newRect.Width,
                (int)newRect.Height,
                96,  // default
                96,  // default
                PixelFormats.Default);
            newImage.Render(newDrawing);
            return newImage;
        }

        /// <summary>
        /// Returns null when imageSource is not a BitmapSource; otherwise adds one frame to the
        /// passed encoder, whose type fixes the output format.
        /// </summary>
        public static byte[] ImageSourceToBytes(BitmapEncoder encoder, ImageSource imageSource)
        {
            byte[] bytes = null;

            var source = imageSource as BitmapSource;

            if (source != null)
            {
                encoder.Frames.Add(BitmapFrame.Create(source));

                using (MemoryStream ms = new MemoryStream())
                {
                    encoder.Save(ms);
                    bytes = ms.ToArray();
                }
            }
            return bytes;
        }

        /// <summary>
        /// The memory stream stays as StreamSource without being disposed, which lets
        /// BitmapImageToBytes read the bytes back later.
        /// </summary>
        public static BitmapImage BytesToBitmapImage(byte[] p)
        {
            BitmapImage img = new BitmapImage();

            img.BeginInit();

            var bytes = new MemoryStream(p);

            img.StreamSource = bytes;

            img.EndInit();

            return img;
        }

        /// <summary>
        /// Stores the bytes in the temp folder through FileManager, then finds the file named g
        /// with any extension and returns its full path, or an empty string if none matches.
        /// </summary>
        public static string BytesToFile(byte[] p, string extension)
        {
            var blob = new MemoryStream(p);
            var path = Path.GetTempPath();

            var store = new FolderStoreKeeper(path);
            // FileManager must point at the temp folder before AddFile so the file lands where the
            // lookup below searches.
            FileManager.SetStoreKeeper(store);

            var g = FileManager.AddFile(blob, extension);

            // We can query a known file by its Guid:
            DirectoryInfo d = new DirectoryInfo(path);
            FileInfo file = d.GetFiles(g + ".*").FirstOrDefault();

            return file != null ? file.FullName : string.Empty;
        }

        /// <summary>
        /// Works only for images with a StreamSource, such as those from BytesToBitmapImage, and
        /// returns null otherwise; rewinding keeps an earlier read position from cutting the bytes
        /// short.
        /// </summary>
        public static byte[] BitmapImageToBytes(BitmapImage bitmapImage)
        {
            byte[] bytes = null;

            Stream stream = bitmapImage.StreamSource;

            if (stream != null && stream.Length > 0)
            {
                stream.Position = 0;
                bytes = new byte[stream.Length];
                stream.Read(bytes, 0, bytes.Length);
            }
            return bytes;
        }

        /// <summary>
        /// Uses the default proxy and the process's default credentials, picks the client
        /// certificate by nifCif, leaving the serial number null when none is found, then writes
        /// the bytes to ficheroSalida, replacing any file.
        /// </summary>
        public static void DownloadFileWithCert(string url, string nifCif, string ficheroSalida)
        {
            try
            {

                SecureWebClient wc = new SecureWebClient();
                wc.Proxy = WebRequest.DefaultWebProxy;
                wc.Credentials = CredentialCache.DefaultCredentials;
                wc.Proxy.Credentials = CredentialCache.DefaultCredentials;
                wc.NumSerieCertificado = wc.ObtenerCertificado(nifCif)?.GetSerialNumberString();
                var data = wc.DownloadData(url);

                File.WriteAllBytes(ficheroSalida, data);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sets the allowed TLS versions through ServicePointManager, which applies to the whole
        /// process; credentials are set only when both user and pwd are given.
        /// </summary>
        public static string DownloadFileXML(string url, string user = null, string pwd = null)
        {
            String xml = null;
            {
                // Load web data
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls
                                   | SecurityProtocolType.Tls11
                                   | SecurityProtocolType.Tls12;
            }

            using (System.Net.WebClient wc = new System.Net.WebClient())
            {
                // Si la llamda al webServie requiere autenticación
                if (user != null && pwd != null)
                    wc.Credentials = new NetworkCredential(user, pwd);

                // Process response from web service
                Stream stream = wc.OpenRead(url);
                StreamReader strreader = new StreamReader(stream);
                xml = strreader.ReadToEnd();

                //Close our stream reader
                stream.Close();
                strreader.Close();
            }
            return xml;
        }

        /// <summary>
        /// Serializes with XmlSerializer for the static type T, and null gives an empty string;
        /// writing into a StringWriter makes the declaration say utf-16.
        /// </summary>
        public static string GetXml<T>(T datos)
        {
            var xml = string.Empty;

            if (datos != null)
            {
                using (StringWriter textWriter = new StringWriter())
                {
                    var serializer = new XmlSerializer(typeof(T));
                    serializer.Serialize(textWriter, datos);

                    xml = textWriter.ToString();
                }
            }
            return xml;
        }

        /// <summary>
        /// Produces raw deflate with no zlib or gzip header; output is read after the DeflateStream
        /// is disposed because disposing writes the final block, and ToArray still works on the
        /// closed stream.
        /// </summary>
        public static byte[] Compress(byte[] data)
        {
            MemoryStream output = new MemoryStream();
            using (DeflateStream dstream = new DeflateStream(output, CompressionLevel.Optimal))
            {
                dstream.Write(data, 0, data.Length);
            }
            return output.ToArray();
        }

        /// <summary>
        /// Inverse of Compress(byte[]): the data is copied in and rewound so inflation starts at
        /// the first byte.
        /// </summary>
        public static byte[] Decompress(byte[] data)
        {
            MemoryStream input = new MemoryStream();
            input.Write(data, 0, data.Length);
            input.Position = 0;
            MemoryStream output = new MemoryStream();
            using (DeflateStream dstream = new DeflateStream(input, CompressionMode.Decompress))
            {
                dstream.CopyTo(output);
            }
            return output.ToArray();
        }

    }
}
