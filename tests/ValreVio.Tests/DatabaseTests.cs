/*
 * Integration tests that put photos into Pasta, run UpLoadService.UploadFiles, and check the File,
 * ProductMedia, Product and ProductColor rows, the Fotos Erro subfolder, the day's log and the
 * day's zip. Each test seeds its own product under a fresh code, so rows left by other tests never
 * match its queries.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Ionic.Zip;
using ValreVio.Service;
using Xunit;

namespace ValreVio.Tests
{
    public class DatabaseTests : Hosts
    {
        /// <summary>
        /// Writes the bytes into Pasta and returns the bare name, so a call can sit inside an array
        /// of expected names.
        /// </summary>
        private string Put(string name, byte[] content)
        {
            File.WriteAllBytes(Path.Combine(Pasta, name), content);
            return name;
        }

        private static Image Decode(object base64)
        {
            return Image.FromStream(new MemoryStream(Convert.FromBase64String((string)base64)));
        }

        [Fact]
        public void PhotosBecomeFileProductColorAndProductMediaRows()
        {
            var code = NewCode();
            var product = SeedProduct(code, "AZ", "VM");
            // Three files: a 2000 by 1000 PNG with no colour, one for colour AZ with number 100,
            // and one for VM with number 1 whose extension is upper-case JPEG.
            Put(code + ".png", Photo(2000, 1000, ImageFormat.Png));
            Put(code + "_AZ_100.jpg", Photo(300, 600, ImageFormat.Jpeg));
            Put(code + "_VM_1.JPEG", Photo(100, 100, ImageFormat.Jpeg));

            new UpLoadService().UploadFiles();

            var media = Sql(@"select m.Title, m.MainMedia, f.ID, f.Name, f.ContentType, f.ContentBase64, f.ThumbBase64
                              from ProductMedia m join [File] f on f.ID = m.MediaID where m.ProductID = @p0 order by f.Name", product);
            // Rows come back sorted by file name, and each title joins the name parts with " - ".
            // Only the VM row is flagged as main media.
            Assert.Equal(new[] { code, code + " - AZ - 100", code + " - VM - 1" }, media.Select(m => m[0]));
            Assert.Equal(new object[] { false, false, true }, media.Select(m => m[1]));
            Assert.Equal(new[] { code + ".png", code + "_AZ_100.jpg", code + "_VM_1.JPEG" }, media.Select(m => m[3]));
            // The content type follows the extension case-insensitively, and both .jpg and .JPEG
            // give image/jpg.
            Assert.Equal(new[] { "image/png", "image/jpg", "image/jpg" }, media.Select(m => m[4]));

            using (Image content = Decode(media[0][5]), thumb = Decode(media[0][6]), small = Decode(media[1][5]))
            {
                // The 2000 by 1000 picture is stored at 1024 by 512 and its thumb at 128 by 64,
                // both keeping the 2:1 ratio, while the 300 by 600 one keeps its size.
                Assert.Equal(new Size(1024, 512), content.Size);
                Assert.Equal(new Size(128, 64), thumb.Size);
                Assert.Equal(ImageFormat.Png, content.RawFormat);
                Assert.Equal(new Size(300, 600), small.Size);
                Assert.Equal(ImageFormat.Jpeg, small.RawFormat);
            }

            // The product's PictureID and colour AZ's both point at the AZ file, and colour VM's
            // points at the VM file; colours sort AZ, VM.
            Assert.Equal(media[1][2], Sql("select PictureID from Product where ID = @p0", product)[0][0]);
            var colors = Sql("select Code, PictureID from ProductColor where ProductID = @p0 order by Code", product);
            Assert.Equal(media[1][2], colors[0][1]);
            Assert.Equal(media[2][2], colors[1][1]);
        }

        [Fact]
        public void SobreporFotosReplacesTheProductMediaRowOfTheSameTitle()
        {
            // The same name is uploaded twice under each setting; with 1 only the newer file stays
            // linked to the product, and with 0 both do.
            foreach (var sobrepor in new[] { "1", "0" })
            {
                var code = NewCode();
                var product = SeedProduct(code);
                Set("SobreporFotos", sobrepor);

                Put(code + ".jpg", Photo(10, 10, ImageFormat.Jpeg));
                new UpLoadService().UploadFiles();
                var first = Sql("select ID from [File] where Name = @p0", code + ".jpg").Single()[0];
                Put(code + ".jpg", Photo(10, 10, ImageFormat.Jpeg));
                new UpLoadService().UploadFiles();

                var newer = Sql("select ID from [File] where Name = @p0 and ID <> @p1", code + ".jpg", first).Single()[0];
                var media = Sql("select MediaID from ProductMedia where ProductID = @p0", product).Select(m => m[0]);
                // Ordering by id == newer puts false first, so the older ID is listed before the
                // newer one.
                Assert.Equal(sobrepor == "1" ? new[] { newer } : new[] { first, newer }, media.OrderBy(id => id == newer));
            }
        }

        [Fact]
        public void UnknownProductsAndColoursEndInFotosErroWithTheirMessage()
        {
            var code = NewCode();
            SeedProduct(code, "AZ");
            var unknown = NewCode();
            Put(unknown + "_AZ.jpg", Photo(10, 10, ImageFormat.Jpeg));
            // The double underscore leaves the colour empty, which the log shows as two spaces
            // after Cor.
            Put(code + "__3.jpg", Photo(10, 10, ImageFormat.Jpeg));

            new UpLoadService().UploadFiles();

            Assert.True(File.Exists(Path.Combine(Pasta, "Fotos Erro", unknown + "_AZ.jpg")));
            Assert.True(File.Exists(Path.Combine(Pasta, "Fotos Erro", code + "__3.jpg")));
            Assert.Contains("O arquivo " + unknown + "_AZ.jpg NÃO foi processado devido a um erro. Produto " + unknown + " não encontrado.", Log());
            Assert.Contains("Cor  nao encontrada para o produto " + code + ".", Log());
            Assert.Empty(Sql("select ID from [File] where Name = @p0", code + "__3.jpg"));
        }

        [Fact]
        public void ImportedFilesAreZippedOrDeletedAndTopEnviosLimitsARun()
        {
            var code = NewCode();
            SeedProduct(code);
            var names = new[] { Put(code + "_1.jpg", Photo(10, 10, ImageFormat.Jpeg)), Put(code + "_2.jpg", Photo(10, 10, ImageFormat.Jpeg)) };
            Set("BackupArquivos", "1", "TopEnvios", "1");

            new UpLoadService().UploadFiles();

            // With TopEnvios 1 only one of the two files is taken, so exactly one stays; which one
            // is not assumed.
            var left = Directory.GetFiles(Pasta).Select(Path.GetFileName).Single();
            using (var zip = ZipFile.Read(SentZip))
                Assert.True(zip.ContainsEntry(names.Single(n => n != left)));

            // TopEnvios 0 sets no limit, and BackupArquivos 0 deletes the imported file instead of
            // adding it to the zip.
            Set("BackupArquivos", "0", "TopEnvios", "0");
            new UpLoadService().UploadFiles();

            Assert.Empty(Directory.GetFiles(Pasta));
            using (var zip = ZipFile.Read(SentZip))
                Assert.False(zip.ContainsEntry(left));
            Assert.Equal(2, Sql("select ID from [File] where Name like @p0", code + "%").Count);
        }
    }
}
