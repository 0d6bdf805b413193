/*
 * Integration tests for the FTP path: photos are put in a fresh server folder, UploadFiles runs,
 * and the test checks the database rows, the FotosEnviadas and FotosErro folders the run makes on
 * the server, the log, and UploadPhotoFolder.
 */
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Ionic.Zip;
using ValreVio.Service;
using Xunit;

namespace ValreVio.Tests
{
    public class FtpTests : Hosts
    {
        public FtpTests()
        {
            // xUnit builds one instance per test, and this runs after the base constructor. UsaFTP
            // therefore ends up true, and each test starts on an empty folder.
            NewFtpFolder();
        }

        [Fact]
        public void FtpPhotosAreImportedAndMovedOnTheServer()
        {
            Set("BackupArquivos", "1");
            var code = NewCode();
            var product = SeedProduct(code);
            var unknown = NewCode() + ".jpg";
            FtpPut(code + "_1.PNG", Photo(20, 20, ImageFormat.Png));
            FtpPut(unknown, Photo(20, 20, ImageFormat.Jpeg));

            new UpLoadService().UploadFiles();

            var media = Sql("select m.Title, f.Name, f.ContentType from ProductMedia m join [File] f on f.ID = m.MediaID where m.ProductID = @p0", product);
            // The upper-case .PNG still gives image/png, and the name is stored as it was put.
            Assert.Equal(new object[] { code + " - 1", code + "_1.PNG", "image/png" }, media.Single());
            Assert.Equal(new[] { code + "_1.PNG" }, FtpList("FotosEnviadas/"));
            // On the server the error folder is FotosErro, without the space of the local Fotos
            // Erro.
            Assert.Equal(new[] { unknown }, FtpList("FotosErro/"));
            Assert.Contains("O arquivo " + unknown + " NÃO foi processado devido a um erro. Produto " + unknown.Replace(".jpg", "") + " não encontrado.", Log());

            // The folders that the run created are not taken for photos, and TopEnvios limits a run.
            Set("TopEnvios", "1");
            FtpPut(NewCode() + ".jpg", Photo(20, 20, ImageFormat.Jpeg));
            FtpPut(NewCode() + ".jpg", Photo(20, 20, ImageFormat.Jpeg));

            new UpLoadService().UploadFiles();

            // One error from the first run plus one of the two new files makes two. The root holds
            // FotosEnviadas, FotosErro and the untaken file.
            Assert.Equal(2, FtpList("FotosErro/").Count);
            Assert.Equal(3, FtpList("").Count);
            Assert.DoesNotContain("O arquivo FotosE", Log());
        }

        [Fact]
        public void FtpPhotosGoToTheUploadPhotoService()
        {
            Set("UsaAPI", "1");
            var name = NewCode() + "_AZ.jpg";
            var photo = Photo(30, 20, ImageFormat.Jpeg);
            FtpPut(name, photo);

            new UpLoadService().UploadFiles();

            // No product is seeded, yet the bytes arrive unchanged under the same name.
            Assert.Equal(photo, File.ReadAllBytes(Path.Combine(UploadPhotoFolder, name)));
        }

        [Fact]
        public void MoveFileZipFTPGathersFilesIntoOneZipOnTheServer()
        {
            FtpPut("a.jpg", Photo(10, 10, ImageFormat.Jpeg));
            FtpPut("b.jpg", Photo(10, 10, ImageFormat.Jpeg));

            new UpLoadService().MoveFileZipFTP("a.jpg", "fotos.zip");
            new UpLoadService().MoveFileZipFTP("b.jpg", "fotos.zip");

            // The second call adds to the zip the first one made, and both source files are gone
            // from the folder.
            using (var zip = ZipFile.Read(new MemoryStream(FtpGet("fotos.zip"))))
                Assert.Equal(new[] { "a.jpg", "b.jpg" }, zip.EntryFileNames.OrderBy(n => n));
            Assert.Equal(new[] { "fotos.zip" }, FtpList(""));
        }
    }
}
