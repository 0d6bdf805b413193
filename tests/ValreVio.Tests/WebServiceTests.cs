/*
 * Tests the UsaAPI path. With BackupArquivos 1, a photo for an unseeded code reaches
 * UploadPhotoFolder unchanged, leaves Pasta and is zipped. After SenhaAPI is changed, a photo is
 * refused, kept out of that folder, moved to Fotos Erro and logged.
 */
using System.Drawing.Imaging;
using System.IO;
using Ionic.Zip;
using ValreVio.Service;
using Xunit;

namespace ValreVio.Tests
{
    public class WebServiceTests : Hosts
    {
        [Fact]
        public void PhotosGoToTheUploadPhotoServiceAndItsErrorsToFotosErro()
        {
            Set("UsaAPI", "1", "BackupArquivos", "1");
            var name = NewCode() + "_AZ_1.jpg";
            var photo = Photo(50, 40, ImageFormat.Jpeg);
            File.WriteAllBytes(Path.Combine(Pasta, name), photo);

            new UpLoadService().UploadFiles();

            Assert.Equal(photo, File.ReadAllBytes(Path.Combine(UploadPhotoFolder, name)));
            Assert.False(File.Exists(Path.Combine(Pasta, name)));
            using (var zip = ZipFile.Read(SentZip))
                Assert.True(zip.ContainsEntry(name));

            // The base constructor restores the accepted SenhaAPI for the next test.
            Set("SenhaAPI", "errada");
            var refused = NewCode() + ".jpg";
            File.WriteAllBytes(Path.Combine(Pasta, refused), photo);

            new UpLoadService().UploadFiles();

            Assert.True(File.Exists(Path.Combine(Pasta, "Fotos Erro", refused)));
            Assert.False(File.Exists(Path.Combine(UploadPhotoFolder, refused)));
            Assert.Contains("O arquivo " + refused + " NÃO foi processado devido a um erro. Usuário, senha ou contrato inválido.", Log());
        }
    }
}
