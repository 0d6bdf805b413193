using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Ionic.Zip;
using ValreVio.FileFPT;

namespace ValreVio.Utils
{
    /// <summary>
    /// The FTP folder named by ServidorFTP, reached with UsuarioFTP and SenhaFTP.
    /// </summary>
    public class FTP
    {
        private readonly string folder = AppSettings.GetAppSettingsValue("ServidorFTP").TrimEnd('/') + "/";

        private readonly NetworkCredential credentials = new NetworkCredential(AppSettings.GetAppSettingsValue("UsuarioFTP"), AppSettings.GetAppSettingsValue("SenhaFTP"));

        private FtpWebRequest Request(string path, string method)
        {
            var request = (FtpWebRequest)WebRequest.Create(folder + path);
            request.Method = method;
            request.Credentials = credentials;
            return request;
        }

        private byte[] Download(string file)
        {
            using (var response = Request(file, WebRequestMethods.Ftp.DownloadFile).GetResponse())
            using (var content = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(content);
                return content.ToArray();
            }
        }

        private void Send(FtpWebRequest request)
        {
            request.GetResponse().Close();
        }

        /// <summary>
        /// Downloads the folder's files, not its subfolders: all of them, or the first top when
        /// top is above 0.
        /// </summary>
        public List<FileFTP> GetAllFiles(int top)
        {
            var names = new List<string>();

            using (var response = Request("", WebRequestMethods.Ftp.ListDirectoryDetails).GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                string line;
                // Unix listing: type and permissions, links, owner, group, size, date (3 fields), name.
                while ((line = reader.ReadLine()) != null)
                {
                    var fields = line.Split(new[] { ' ' }, 9, StringSplitOptions.RemoveEmptyEntries);
                    if (fields.Length == 9 && line.StartsWith("-")) names.Add(fields[8]);
                }
            }

            if (top > 0 && names.Count > top) names = names.GetRange(0, top);

            return names.ConvertAll(name => new FileFTP { Name = name, FileBuffer = Download(name) });
        }

        /// <summary>
        /// Creates the folder unless it exists.
        /// </summary>
        public void CriarPasta(string pasta)
        {
            try
            {
                Send(Request(pasta, WebRequestMethods.Ftp.MakeDirectory));
            }
            catch (WebException e)
            {
                var response = e.Response as FtpWebResponse;
                // 550: the folder is there already.
                if (response == null || response.StatusCode != FtpStatusCode.ActionNotTakenFileUnavailable) throw;
            }
        }

        public void MoveFileErro(string pasta, string file)
        {
            var request = Request(file, WebRequestMethods.Ftp.Rename);
            request.RenameTo = pasta + "/" + file;
            Send(request);
        }

        /// <summary>
        /// Puts the file into the zip archive zipName in the folder, adding to it when it exists,
        /// and removes the file.
        /// </summary>
        public void MoveFileToZip(string file, string zipName)
        {
            ZipFile zip;
            try
            {
                zip = ZipFile.Read(new MemoryStream(Download(zipName)));
            }
            catch (WebException)
            {
                zip = new ZipFile();
            }

            using (zip)
            using (var content = new MemoryStream())
            {
                zip.UpdateEntry(file, Download(file));
                zip.Save(content);

                var upload = Request(zipName, WebRequestMethods.Ftp.UploadFile);
                using (var stream = upload.GetRequestStream())
                    content.WriteTo(stream);
                Send(upload);
            }

            Send(Request(file, WebRequestMethods.Ftp.DeleteFile));
        }
    }
}
