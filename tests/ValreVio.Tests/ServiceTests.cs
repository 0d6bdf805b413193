/*
 * Tests that drive the Windows service wrapper directly and check how UploadFiles reports bad
 * input in the log and in Fotos Erro.
 */
using System.IO;
using System.Threading;
using ValreVio.Service;
using Xunit;

namespace ValreVio.Tests
{
    public class ServiceTests : Hosts
    {
        /// <summary>
        /// Exposes the protected OnStart and OnStop so the test can run the service without the
        /// service control manager; the new Stop hides ServiceBase.Stop.
        /// </summary>
        private class StartedService : UpLoadWindowsService
        {
            public void Start() { OnStart(new string[0]); }
            public new void Stop() { OnStop(); }
        }

        private static string NotAnImage(string file)
        {
            return "O arquivo " + Path.GetFileName(file) + " NÃO é um arquivo de imagem válido.";
        }

        [Fact]
        public void TheServiceProcessesPastaOnEachTickUntilItStops()
        {
            var text = Path.Combine(Pasta, NewCode() + ".txt");
            File.WriteAllText(text, "not a photo");
            Set("Intervalo", "1");

            var service = new StartedService();
            service.Start();
            // Polls up to 100 times at 100 ms, about ten seconds, for a tick to log the text file.
            for (int i = 0; i < 100 && !Log().Contains(NotAnImage(text)); i++) Thread.Sleep(100);
            service.Stop();

            Assert.Contains(NotAnImage(text), Log());
            // A file that is not an image stays in Pasta instead of moving to Fotos Erro.
            Assert.True(File.Exists(text));

            var late = Path.Combine(Pasta, NewCode() + ".txt");
            File.WriteAllText(late, "not a photo");
            // A file written after Stop must stay unlogged for 2.5 seconds, so no tick runs once
            // the service is stopped.
            Thread.Sleep(2500);
            Assert.DoesNotContain(NotAnImage(late), Log());
        }

        [Fact]
        public void BadFileNamesEndInFotosErroWithTheirLogLine()
        {
            var code = NewCode();
            // Three parts after the code, an empty code and a blank code. The naming error is
            // reported even though the files are empty.
            foreach (var name in new[] { code + "_AZ_1_2.jpg", "_" + code + ".jpg", " _AZ.png" })
                File.WriteAllText(Path.Combine(Pasta, name), "");

            new UpLoadService().UploadFiles();

            foreach (var name in new[] { code + "_AZ_1_2.jpg", "_" + code + ".jpg", " _AZ.png" })
            {
                Assert.True(File.Exists(Path.Combine(Pasta, "Fotos Erro", name)));
                Assert.Contains("O arquivo " + name + " NÃO foi processado devido a um erro. Nome de arquivo " + name + " inválido.", Log());
            }
        }
    }
}
