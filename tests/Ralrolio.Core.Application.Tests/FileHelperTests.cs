/*
 * Checks FileHelper on real files in a temporary folder made for each test instance and deleted
 * with its contents in Dispose. It covers generated file names, zip and deflate round trips, a zip
 * entry refused for leaving its target folder, text writes and reads, XML and size checks, and
 * temp files. A loopback HttpListener on a free port serves the XML download test and demands
 * Basic credentials on one path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Ralrolio.Core.Application.Helpers;
using Xunit;

namespace Ralrolio.Core.Application.Tests
{
    /// <summary>
    /// Public, with a public property, so the XML serializer can write it.
    /// </summary>
    public class Punto
    {
        public int X { get; set; }
    }

    public class FileHelperTests : IDisposable
    {
        /// <summary>
        /// The Guid name keeps each test instance's folder apart.
        /// </summary>
        private readonly DirectoryInfo folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));

        public void Dispose()
        {
            folder.Delete(true);
        }

        private string Write(string name, string text)
        {
            var path = Path.Combine(folder.FullName, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void File_names_carry_a_reference_led_by_the_prefix_initial()
        {
            var periodo = new DateTime(2026, 1, 31);

            // Name parts run prefix, code, period as yyyyMMdd, then a reference made of the
            // prefix's initial and seven digits, with the extension appended.
            Assert.Matches(@"^Nomina_A3_20260131_N\d{7}\.xml$", FileHelper.GenerarFileName(folder.FullName, "Nomina", "A3", periodo, "xml"));
            // An empty code drops its segment, and a null folder is accepted.
            Assert.Matches(@"^Nomina_20260131_N\d{7}\.xml$", FileHelper.GenerarFileName(null, "Nomina", "", periodo, "xml"));
            // Without a period, the name is only the reference: R from Remesa plus seven digits.
            Assert.Matches(@"^R\d{7}\.txt$", FileHelper.GenerarFileName(folder.FullName, "Remesa", "txt"));
            // The reference is the last underscore part of the name, without its folder or
            // extension.
            Assert.Equal("N1234567", FileHelper.GetReferenciaExterna("/datos/Nomina_A3_20260131_N1234567.xml"));
            Assert.Equal("b", FileHelper.GetDatoLineaFichero(new[] { "a", "b" }, 1));
            // An index past the end gives an empty string rather than throwing.
            Assert.Equal(string.Empty, FileHelper.GetDatoLineaFichero(new[] { "a", "b" }, 2));
        }

        [Fact]
        public void Files_zipped_from_either_list_unzip_beside_the_archive()
        {
            var uno = Write("uno.txt", "1");
            var dos = Write("dos.txt", "2");
            var target = folder.CreateSubdirectory("zip");

            // One overload takes FileInfo objects and the other path strings; either way,
            // Decompress below writes the file into the archive's own folder, not back where it
            // came from.
            FileHelper.Compress(Path.Combine(target.FullName, "infos.zip"), new List<FileInfo> { new FileInfo(uno) });
            FileHelper.Compress(Path.Combine(target.FullName, "rutas.zip"), new List<string> { dos });
            FileHelper.Decompress(new FileInfo(Path.Combine(target.FullName, "infos.zip")));
            FileHelper.Decompress(new FileInfo(Path.Combine(target.FullName, "rutas.zip")));

            Assert.Equal("1", File.ReadAllText(Path.Combine(target.FullName, "uno.txt")));
            Assert.Equal("2", File.ReadAllText(Path.Combine(target.FullName, "dos.txt")));

            // An archive built by hand, with a folder entry and a file entry inside it, must unzip
            // to sub/tres.txt.
            using (var archive = ZipFile.Open(Path.Combine(target.FullName, "carpetas.zip"), ZipArchiveMode.Create))
            {
                archive.CreateEntry("sub/");
                using (var writer = new StreamWriter(archive.CreateEntry("sub/tres.txt").Open()))
                    writer.Write("3");
            }
            FileHelper.Decompress(new FileInfo(Path.Combine(target.FullName, "carpetas.zip")));
            Assert.Equal("3", File.ReadAllText(Path.Combine(target.FullName, "sub", "tres.txt")));
        }

        [Fact]
        public void An_entry_that_would_land_outside_the_folder_is_refused()
        {
            var target = folder.CreateSubdirectory("zip");
            // The entry ../fuera.txt would resolve to folder, the parent of target; after the
            // throw, the assert checks that nothing was written there.
            var zip = Path.Combine(target.FullName, "malo.zip");
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                using (var writer = new StreamWriter(archive.CreateEntry("../fuera.txt").Open()))
                    writer.Write("x");
            }

            Assert.Throws<IOException>(() => FileHelper.Decompress(new FileInfo(zip)));
            Assert.False(File.Exists(Path.Combine(folder.FullName, "fuera.txt")));
        }

        [Fact]
        public void Bytes_round_trip_through_deflate()
        {
            // 1000 repeated 'a' bytes compress well, so the packed array must be shorter.
            var data = Encoding.UTF8.GetBytes(new string('a', 1000));

            var packed = FileHelper.Compress(data);

            Assert.True(packed.Length < data.Length);
            Assert.Equal(data, FileHelper.Decompress(packed));
        }

        [Fact]
        public void Text_is_written_appended_and_read_back_by_line_with_its_code()
        {
            var path = Path.Combine(folder.FullName, "lineas.txt");

            FileHelper.WriteAllLines(path, "uno\n");
            // The true flag appends; the later call without it overwrites the file.
            FileHelper.WriteAllLines(path, "dos\n", true);

            Assert.Equal("uno\ndos\n", FileHelper.Read(path));
            // .Result blocks until the asynchronous read ends.
            Assert.Equal(new[] { "uno", "dos" }, FileHelper.ReadAllLinesAsync(path).Result);
            // With an encoding and a code given, each line comes back with ";" and the code
            // appended.
            Assert.Equal(new[] { "uno;E1", "dos;E1" }, FileHelper.ReadAllLinesAsync(path, Encoding.UTF8, "E1").Result);

            FileHelper.WriteAllLines(path, "tres");
            Assert.Equal("tres", FileHelper.Read(path));
        }

        [Fact]
        public void Objects_serialize_to_xml_and_sizes_are_checked_in_kilobytes()
        {
            Assert.Contains("<X>7</X>", FileHelper.GetXml(new Punto { X = 7 }));
            // A null object gives an empty string instead of XML.
            Assert.Equal(string.Empty, FileHelper.GetXml<Punto>(null));
            // The limit is in kilobytes: 2 KB is 2048 bytes, so 2048 fits and 2049 does not.
            Assert.True(FileHelper.IsFactible(new byte[2048], 2));
            Assert.False(FileHelper.IsFactible(new byte[2049], 2));
        }

        [Fact]
        public void Bytes_are_stored_in_the_temp_folder_under_a_guid_name()
        {
            var bytes = new byte[] { 1, 2, 3 };

            var path = FileHelper.BytesToFile(bytes, "pdf");
            try
            {
                // GetDirectoryName drops the trailing separator that GetTempPath keeps, so the
                // separator is added back before comparing.
                Assert.Equal(Path.GetFullPath(Path.GetTempPath()), Path.GetDirectoryName(path) + Path.DirectorySeparatorChar);
                Assert.True(Guid.TryParse(Path.GetFileNameWithoutExtension(path), out _));
                // The extension is passed without a dot and gets one.
                Assert.Equal(".pdf", Path.GetExtension(path));
                Assert.Equal(bytes, File.ReadAllBytes(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void Xml_is_downloaded_with_and_without_credentials()
        {
            // Binding port 0 lets the OS pick a free port; the probe is stopped so that the
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();

            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(address);
                // Only /privado asks for Basic credentials; requests to other paths arrive
                // anonymous.
                listener.AuthenticationSchemeSelectorDelegate = request => request.Url.AbsolutePath == "/privado" ? AuthenticationSchemes.Basic : AuthenticationSchemes.Anonymous;
                listener.Start();
                // Answer handles each request and arms the next one itself.
                listener.BeginGetContext(Answer, listener);

                Assert.Equal("<nomina/>", FileHelper.DownloadFileXML(address + "publico"));
                Assert.Equal("<nomina/>", FileHelper.DownloadFileXML(address + "privado", "ana", "secreto"));
                // A wrong password reaches Answer, which replies 403, so the download throws
                // WebException; without credentials the download fails too.
                Assert.Throws<WebException>(() => FileHelper.DownloadFileXML(address + "privado", "ana", "otra"));
                Assert.Throws<WebException>(() => FileHelper.DownloadFileXML(address + "privado"));
                // The Ssl3 flag must be off in the process-wide SecurityProtocol after the
                // downloads.
                Assert.Equal((SecurityProtocolType)0, ServicePointManager.SecurityProtocol & SecurityProtocolType.Ssl3);
            }
        }

        /// <summary>
        /// A request to /privado with anything but ana and secreto gets 403 and an empty body;
        /// every other request gets &lt;nomina/&gt;.
        /// </summary>
        private static void Answer(IAsyncResult result)
        {
            var listener = (HttpListener)result.AsyncState;
            HttpListenerContext context;
            try
            {
                // Once the using block closes the listener, the pending accept ends here with an
                // exception and the chain of accepts stops.
                context = listener.EndGetContext(result);
            }
            catch (Exception)
            {
                return; // closed
            }
            // Armed before answering, so a following request can be accepted while this one is
            // handled.
            listener.BeginGetContext(Answer, listener);

            // User is null for anonymous requests; under Basic, the identity carries the password,
            // which is checked here.
            var user = context.User == null ? null : (HttpListenerBasicIdentity)context.User.Identity;
            if (context.Request.Url.AbsolutePath == "/privado" && (user == null || user.Name != "ana" || user.Password != "secreto"))
            {
                context.Response.StatusCode = 403;
            }
            else
            {
                var bytes = Encoding.UTF8.GetBytes("<nomina/>");
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            context.Response.Close();
        }

        [Fact]
        public void A_nif_without_certificate_is_reported_by_its_translated_message()
        {
            // Assert.Throws requires exactly Exception, not a subclass, and the message must name
            // the NIF.
            var error = Assert.Throws<Exception>(() => new SecureWebClient().ObtenerCertificado("00000000T"));

            Assert.Equal("No se ha encontrado ningún certificado válido para el NIF/CIF 00000000T.", error.Message);
        }
    }
}
