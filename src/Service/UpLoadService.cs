/*
 * Imports product photos from a local folder or from FTP into a SQL Server catalog. Each photo is
 * written either straight into the File, Product, ProductColor and ProductMedia tables or passed
 * to the UploadPhoto SOAP service. UploadFiles uses UsaFTP to pick the source, filters by image
 * extension and calls ImportarArquivo or ImportarArquivoFTP for each file; a thrown exception
 * marks that file as failed. The outcome decides where the file goes: local successes are zipped
 * or deleted, local failures go to an error folder, and FTP files move between server folders.
 * Each method reads its settings through AppSettings when it runs, and every step appends to a
 * daily text log.
 */
using ValreVio.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data.SqlClient;

namespace ValreVio.Service
{
    /// <summary>
    /// Keeps no fields; each call builds its own SQL connections, FTP helpers and SOAP client.
    /// </summary>
    public class UpLoadService
    {
        /// <summary>
        /// Runs one batch. Parse errors in UsaFTP or TopEnvios throw before any file is touched.
        /// Exceptions from one file's import are caught per file, but errors from listing, logging
        /// or moving files are not caught here and end the run.
        /// </summary>
        public void UploadFiles()
        {
            // Connection Timeout=5 makes each Open give up after five seconds. Every command in
            // the importers and SaveFile uses this string.
            var conString = @"Data Source=" + AppSettings.GetAppSettingsValue("Server") + @"; 
                                                Initial Catalog=" + AppSettings.GetAppSettingsValue("DataBase") + @"; 
                                                User ID=" + AppSettings.GetAppSettingsValue("User") + @"; 
                                                Password=" + AppSettings.GetAppSettingsValue("Pass") + @"; 
                                                Application Name=ValreVio; Connection Timeout=5";

            // Pasta is the local source folder and also the parent of the "Fotos Erro" folder that
            // MoveFile uses.
            var fotosPath = AppSettings.GetAppSettingsValue("Pasta");

            // bool.Parse accepts only true or false, in any case and with surrounding whitespace;
            // any other value throws here.
            bool usaFtp = bool.Parse(AppSettings.GetAppSettingsValue("UsaFTP"));

            int topEnvios = int.Parse(AppSettings.GetAppSettingsValue("TopEnvios"));

            // Allowed extensions are lowercase and include the leading dot. The string is split on
            // '|' at each comparison.
            string imgTypes = ".jpg|.jpeg|.png";

            if (!usaFtp)
            {
                var files = Directory.GetFiles(fotosPath);

                // The limit is applied before the extension filter, so non-image files use up
                // slots. With TopEnvios 10 and 50 files, only the first 10 that Directory.GetFiles
                // returns are examined, whatever their type, and GetFiles does not guarantee an
                // order. A TopEnvios of 0 or less means no limit.
                if (files.Any())
                {
                    // Takes few files for dispatching
                    if (files.Length > topEnvios && topEnvios > 0) files = files.Take(topEnvios).ToArray();

                    foreach (string filename in files)
                    {
                        // GetExtension keeps the dot and ToLower folds case, so "A.JPG" gives
                        // ".jpg" and passes. A name with no extension gives an empty string and is
                        // rejected.
                        string extension = Path.GetExtension(filename).ToLower();

                        if (imgTypes.Split('|').Contains(extension))
                        {
                            try
                            {
                                // ImportarArquivo reports failure only by throwing; a normal
                                // return means the photo was stored.
                                ImportarArquivo(filename, conString);
                                Log("O arquivo " + Path.GetFileName(filename) + " foi processado com sucesso. ");
                                // MoveFileZip is inside the try, so an exception while archiving
                                // or deleting is handled by the catch below as if the import had
                                // failed.
                                MoveFileZip(filename);
                            }
                            catch (Exception e)
                            {
                                // Only e.Message is logged. MoveFile then takes the file out of
                                // Pasta so the next run does not retry it.
                                Log("O arquivo " + Path.GetFileName(filename) + " NÃO foi processado devido a um erro. " + e.Message);
                                MoveFile(filename);
                            }
                        }
                        else
                        {
                            // Rejected files stay in Pasta, so they are listed again on every run
                            // and keep taking TopEnvios slots.
                            Log("O arquivo " + Path.GetFileName(filename) + " NÃO é um arquivo de imagem válido.");
                        }
                    }
                }
            }
            else
            {
                // Here is using FTP for getting files
                var files = new FTP().GetAllFiles(topEnvios);

                // Is this param enabled for moving files to backup folder
                bool backup = int.Parse(AppSettings.GetAppSettingsValue("BackupArquivos")) == 1;

                // In this branch TopEnvios goes to GetAllFiles instead of being applied here.
                // BackupArquivos is parsed before this check, so a bad value throws even when
                // there are no files.
                if (files.Any())
                {
                    foreach (var file in files)
                    {
                        string extension = file.Extension;

                        // A dot is prefixed before comparing, so file.Extension is expected
                        // without one. ImportarArquivoFTP also compares it to "png" with no dot.
                        if (imgTypes.Split('|').Contains("." + extension.ToLower()))
                        {
                            try
                            {
                                ImportarArquivoFTP(file, conString);
                                Log("O arquivo " + file.Name + " foi processado com sucesso. ");

                                // When BackupArquivos is not 1, a successfully imported file is
                                // left where GetAllFiles found it.
                                if(backup) MoveFileFTP(file.Name, "FotosEnviadas");
                            }
                            catch (Exception e)
                            {
                                Log("O arquivo " + file.Name + " NÃO foi processado devido a um erro. " + e.Message);
                                // Failed files go to FotosErro whatever BackupArquivos says.
                                MoveFileFTP(file.Name, "FotosErro");
                            }
                        }
                        else
                        {
                            // Non-image FTP files are only logged and stay on the server.
                            Log("O arquivo " + file.Name + " NÃO é um arquivo de imagem válido.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Imports one FTP file with the same database and API logic as ImportarArquivo. The name,
        /// length, raw bytes and base64 text come from the FileFTP object instead of the disk. It
        /// returns on success and throws on any failure, and UploadFiles relies on that to route
        /// the file.
        /// </summary>
        protected void ImportarArquivoFTP(ValreVio.FileFPT.FileFTP fileFtp, string conString)
        {
            string colorcode;

            // UsaAPI equal to "1" after trimming sends the photo through the SOAP service; any
            // other value writes to the database. The two if blocks below test opposite
            // conditions, so exactly one of them runs. The API credentials are read even when the
            // database path is taken.
            var usaAPI = AppSettings.GetAppSettingsValue("UsaAPI");

            var usuario = AppSettings.GetAppSettingsValue("UsuarioAPI");

            var senha = AppSettings.GetAppSettingsValue("SenhaAPI");

            var contrato = AppSettings.GetAppSettingsValue("ContratoAPI");

            // SobreporFotos "1" turns on overwrite mode. Here it selects the ProductMedia upsert,
            // SaveFile reads it again for the File upsert, and the API path forwards it.
            var sobreporFotos = AppSettings.GetAppSettingsValue("SobreporFotos").Trim() == "1";

            string codigo, listorder;

            #region Check filename

            // CheckFilename fills the product code, color code and list order. Every later lookup,
            // branch and the ProductMedia title depend on these three outputs.
            ImportUtils.CheckFilename(fileFtp.Name, out codigo, out colorcode, out listorder);

            #endregion

            if (usaAPI.Trim() != "1")
            {
                // BANCO DE DADOS DIRETO
                using SqlConnection conn = new SqlConnection();
                // Every command below shares this one connection and opens and closes it around
                // its own call. The using declaration disposes it when the block ends, including
                // when it ends by a throw.
                conn.ConnectionString = conString;

                // top 1 returns at most one row, so the loop below runs zero or one time. A null
                // codigo is sent as an empty string.
                string queryProduct = "select top 1 id, code, pictureid from product where code = @code";

                Product produto = null;

                var cmdProd = new SqlCommand(queryProduct, conn);
                cmdProd.Parameters.AddWithValue("@code", codigo ?? string.Empty);
                cmdProd.Connection.Open();

                SqlDataReader prod = cmdProd.ExecuteReader();

                while (prod.Read())
                {
                    produto = new Product();
                    produto.ID = new Guid(prod["id"].ToString());
                    produto.Code = Convert.ToString(prod["code"]);
                    // PictureID is set to a new Guid. On the product-only path this becomes the id
                    // that SaveFile gives the File row.
                    produto.PictureID = Guid.NewGuid();
                }
                cmdProd.Connection.Close();
                prod.Dispose();

                if (produto != null)
                {
                    // Colors are loaded only when the product exists, and the join matches on
                    // product code. After this block the list is non-null, though it may be empty.
                    var queryProductColor = "select a.id, a.code, a.pictureid from productcolor a join product b on b.id = a.productid where b.code = @code";

                    var cmdProdCol = new SqlCommand(queryProductColor, conn);
                    cmdProdCol.Parameters.AddWithValue("@code", codigo ?? string.Empty);
                    cmdProdCol.Connection.Open();

                    SqlDataReader col = cmdProdCol.ExecuteReader();

                    produto.ProductColor = new List<ProductColor>();

                    while (col.Read())
                    {
                        var prodcol = new ProductColor();

                        prodcol.ID = new Guid(col["id"].ToString());
                        prodcol.Code = Convert.ToString(col["code"]);
                        prodcol.PictureID = Guid.NewGuid();

                        produto.ProductColor.Add(prodcol);
                    }
                    cmdProdCol.Connection.Close();
                    col.Dispose();
                }


                // An unknown product ends the import with an exception before any File row is
                // written.
                if (produto == null)
                {
                    throw new Exception(String.Format("Produto {0} não encontrado.", codigo));
                }

                // get file base64
                var content64 = fileFtp.Base64;
                // The content and the thumbnail start from the same base64 text. The two
                // ComprimirImagem calls below differ only in their last argument.
                var th64 = fileFtp.Base64;

                var imgLastModified = DateTime.Now;
                // Any extension other than png, compared without the dot, is labelled image/jpg.
                var imgFormat = fileFtp.Extension.ToLower() == "png" ? "image/png" : "image/jpg";

                // Compress
                content64 = ImportUtils.ComprimirImagem(content64, 80, 1024);
                th64 = ImportUtils.ComprimirImagem(th64, 80, 128);

                // Ajustar codigoCor
                if (!String.IsNullOrWhiteSpace(colorcode))
                {
                    // A color code the product does not have is treated as a list order. For
                    // example, colorcode "05" on a product with colors "01" and "02" becomes
                    // listorder "05" with colorcode null, and the photo is stored on the product
                    // only. This replaces the list order parsed from the name.
                    if (!produto.ProductColor.Any(a => a.Code.Trim() == colorcode.Trim()))
                    {
                        listorder = colorcode;
                        colorcode = null;
                    }
                }

                Guid? id = null;

                // This is the product-only path, used when no color code is left after the
                // adjustment above.
                if (codigo != null && colorcode == null)
                {
                    id = produto.PictureID;

                    // SaveFile may replace id and returns the final value by ref. The update below
                    // and the ProductMedia row must use that returned value.
                    SaveFile(fileFtp.Name, fileFtp.Length, content64, th64, imgLastModified, ref id, imgFormat, conString);
                    // List order "100" also makes this picture the product's own PictureID.
                    // listorder must be non-null here.
                    if (listorder.Trim() == "100")
                    {
                        var cmdupprod = new SqlCommand("update [Product] set PictureID = @pictureid where id = @id", conn);
                        cmdupprod.Parameters.AddWithValue("@id", produto.ID);
                        cmdupprod.Parameters.AddWithValue("@pictureid", id);
                        cmdupprod.Connection.Open();
                        cmdupprod.ExecuteNonQuery();
                        cmdupprod.Connection.Close();
                    }
                }
                else
                {
                    // The stored code is trimmed, but colorcode is compared as given. With no
                    // match the import throws before anything is saved.
                    var color = produto.ProductColor.FirstOrDefault(a => a.Code.Trim() == colorcode);

                    if (color != null)
                    {
                        id = color.PictureID;

                        SaveFile(fileFtp.Name, fileFtp.Length, content64, th64, imgLastModified, ref id, imgFormat, conString);

                        // As on the product-only path, list order "100" also sets the product's
                        // PictureID, in addition to the color's.
                        if (listorder.Trim() == "100")
                        {
                            var cmdupprodDef = new SqlCommand("update [Product] set PictureID = @pictureid where id = @id", conn);
                            cmdupprodDef.Parameters.AddWithValue("@id", produto.ID);
                            cmdupprodDef.Parameters.AddWithValue("@pictureid", id);
                            cmdupprodDef.Connection.Open();
                            cmdupprodDef.ExecuteNonQuery();
                            cmdupprodDef.Connection.Close();
                        }

                        // Atualiza cor
                        var cmdupcol = new SqlCommand("update [ProductColor] set PictureID = @pictureid where id = @id", conn);
                        // On this path the color row always receives the new picture id, whatever
                        // the list order.
                        cmdupcol.Parameters.AddWithValue("@id", color.ID);
                        cmdupcol.Parameters.AddWithValue("@pictureid", id);
                        cmdupcol.Connection.Open();
                        cmdupcol.ExecuteNonQuery();
                        cmdupcol.Connection.Close();
                    }
                    else
                        throw new Exception(string.Format("Erro ao salvar arquivo {0}. Cor {1} nao encontrada para o produto {2}.",
                            fileFtp.Name.Trim(), colorcode, codigo));
                }

                //Important -> By sending ProductMedia, the ERP catch that this photo is old, then it overwrite
                if (!sobreporFotos)
                {
                    // Append mode inserts a new ProductMedia row with a fresh ID on every import.
                    // Importing the same file twice therefore gives two rows pointing at two
                    // different File rows.
                    var cmdnewprodfoto = new SqlCommand(@"
                                      insert into [ProductMedia] 
                                                         (ID, ProductID, MediaID, Title, Description, TypeCode, MediaHTML, MainMedia)
                                                  values (@id, @productid, @mediaid, @title, '', 0, '', @mainmedia)", conn);
                    cmdnewprodfoto.Parameters.AddWithValue("@id", Guid.NewGuid());
                    cmdnewprodfoto.Parameters.AddWithValue("@productid", produto.ID);
                    cmdnewprodfoto.Parameters.AddWithValue("@mediaid", id);
                    // The title joins its parts with " - " and skips an empty color or list order.
                    // Code "ABC", color "01" and order "2" give "ABC - 01 - 2"; code "ABC" with no
                    // color and order "" gives "ABC".
                    cmdnewprodfoto.Parameters.AddWithValue("@title", codigo + (!String.IsNullOrEmpty(colorcode) ? " - " + colorcode : "")
                        + (listorder != string.Empty ? " - " + listorder : ""));
                    // MainMedia is true only when the list order is exactly "1". No trimming is
                    // done here, unlike in the "100" check.
                    cmdnewprodfoto.Parameters.AddWithValue("@mainmedia", listorder == "1"); //Related with the listorder
                    cmdnewprodfoto.Connection.Open();
                    cmdnewprodfoto.ExecuteNonQuery();
                    cmdnewprodfoto.Connection.Close();
                }
                else
                {
                    // Overwrite mode matches an existing ProductMedia row by Title alone, not by
                    // ProductID, and sets its MediaID and MainMedia. @id and @productid are used
                    // only when a row is inserted.
                    var cmdnewprodfoto = new SqlCommand(@"
                                                if exists(select * from ProductMedia where Title = @title)
                                                begin

                                                    update ProductMedia set MediaID = @mediaid, Title = @title, MainMedia = @mainmedia
                                                    where Title = @title
                                                end
                                                else
                                                begin
                                                    insert into [ProductMedia] 
                                                            (ID, ProductID, MediaID, Title, Description, TypeCode, MediaHTML, MainMedia)
                                                    values (@id, @productid, @mediaid, @title, '', 0, '', @mainmedia)
                                                end
                                                ", conn);
                    cmdnewprodfoto.Parameters.AddWithValue("@id", Guid.NewGuid());
                    cmdnewprodfoto.Parameters.AddWithValue("@productid", produto.ID);
                    cmdnewprodfoto.Parameters.AddWithValue("@mediaid", id);
                    cmdnewprodfoto.Parameters.AddWithValue("@title", codigo + (!String.IsNullOrEmpty(colorcode) ? " - " + colorcode : "")
                        + (listorder != string.Empty ? " - " + listorder : ""));
                    cmdnewprodfoto.Parameters.AddWithValue("@mainmedia", listorder == "1");//Related with the listorder
                    cmdnewprodfoto.Connection.Open();
                    cmdnewprodfoto.ExecuteNonQuery();
                    cmdnewprodfoto.Connection.Close();
                }


            }

            // This path does no local database work. The service receives the parsed parts, the
            // raw bytes and two identical, uncompressed base64 copies of the file.
            if (usaAPI.Trim() == "1")
            {
                // USANDO API 
                var content64 = fileFtp.Base64;
                var th64 = fileFtp.Base64;

                var imgLastModified = DateTime.Now;
                var imgFormat = fileFtp.Extension.ToLower() == "png" ? "image/png" : "image/jpg";

                // The parameterless ClientBase constructor takes the endpoint from configuration.
                // A new client is built for each file.
                var upload = new UpLoadPhotoWS.UploadPhotoSoapClient();
                var authentication = new UpLoadPhotoWS.Authentication();

                authentication.Usuario = usuario;
                authentication.Senha = senha;
                authentication.contrato = contrato;

                var resp = upload.ImportarArquivo(authentication, sobreporFotos, fileFtp.Name, codigo, colorcode, listorder,
                    fileFtp.FileBuffer, content64, th64, imgLastModified, imgFormat);

                // Status Erro becomes an exception carrying the service's message, so UploadFiles
                // logs it and routes the file as a failure. Transport errors from the call reach
                // UploadFiles the same way.
                if (resp.status == UpLoadPhotoWS.Status.Erro)
                {
                    throw new Exception(resp.response);
                }
            }
        }

        /// <summary>
        /// This is the local-file counterpart of ImportarArquivoFTP. It reads the bytes from disk,
        /// stores Path.GetFileName(filename) as the name and compares the extension with its dot
        /// (".png").
        /// </summary>
        protected void ImportarArquivo(string filename, string conString)
        {
            string colorcode;

            var usaAPI = AppSettings.GetAppSettingsValue("UsaAPI");

            var usuario = AppSettings.GetAppSettingsValue("UsuarioAPI");

            var senha = AppSettings.GetAppSettingsValue("SenhaAPI");

            var contrato = AppSettings.GetAppSettingsValue("ContratoAPI");

            var sobreporFotos = AppSettings.GetAppSettingsValue("SobreporFotos").Trim() == "1";

            string codigo, listorder;

            #region Check filename

            // CheckFilename gets the full path here, but only the file name in the FTP variant.
            ImportUtils.CheckFilename(filename, out codigo, out colorcode, out listorder);

            #endregion

            if (usaAPI.Trim() != "1")
            {
                // BANCO DE DADOS DIRETO
                using SqlConnection conn = new SqlConnection();
                conn.ConnectionString = conString;

                string queryProduct = "select top 1 id, code, pictureid from product where code = @code";

                Product produto = null;

                var cmdProd = new SqlCommand(queryProduct, conn);
                // A code that matches no product throws at the null check below, before the file
                // is read.
                cmdProd.Parameters.AddWithValue("@code", codigo ?? string.Empty);
                cmdProd.Connection.Open();

                SqlDataReader prod = cmdProd.ExecuteReader();

                while (prod.Read())
                {
                    produto = new Product();
                    produto.ID = new Guid(prod["id"].ToString());
                    produto.Code = Convert.ToString(prod["code"]);
                    produto.PictureID = Guid.NewGuid();
                }
                cmdProd.Connection.Close();
                prod.Dispose();

                if (produto != null)
                {
                    var queryProductColor = "select a.id, a.code, a.pictureid from productcolor a join product b on b.id = a.productid where b.code = @code";

                    var cmdProdCol = new SqlCommand(queryProductColor, conn);
                    cmdProdCol.Parameters.AddWithValue("@code", codigo ?? string.Empty);
                    cmdProdCol.Connection.Open();

                    SqlDataReader col = cmdProdCol.ExecuteReader();

                    produto.ProductColor = new List<ProductColor>();

                    while (col.Read())
                    {
                        var prodcol = new ProductColor();

                        prodcol.ID = new Guid(col["id"].ToString());
                        prodcol.Code = Convert.ToString(col["code"]);
                        prodcol.PictureID = Guid.NewGuid();

                        produto.ProductColor.Add(prodcol);
                    }
                    cmdProdCol.Connection.Close();
                    col.Dispose();
                }


                if (produto == null)
                {
                    throw new Exception(String.Format("Produto {0} não encontrado.", codigo));
                }

                // get file base64
                byte[] bytes = File.ReadAllBytes(filename);
                // bytes.Length, the size before compression, is stored as the File length, while
                // the stored content is the compressed text.
                var content64 = Convert.ToBase64String(bytes);
                var th64 = Convert.ToBase64String(bytes);

                var imgLastModified = DateTime.Now;
                // The extension check here includes the dot. Both .jpeg and .jpg map to image/jpg.
                var imgFormat = Path.GetExtension(filename).ToLower() == ".png" ? "image/png" : "image/jpg";

                // Compress
                content64 = ImportUtils.ComprimirImagem(content64, 80, 1024);
                th64 = ImportUtils.ComprimirImagem(th64, 80, 128);

                // Ajustar codigoCor
                if (!String.IsNullOrWhiteSpace(colorcode))
                {
                    // This is the same remapping as in the FTP variant: a color code the product
                    // lacks becomes the list order.
                    if (!produto.ProductColor.Any(a => a.Code.Trim() == colorcode.Trim()))
                    {
                        listorder = colorcode;
                        colorcode = null;
                    }
                }

                Guid? id = null;

                if (codigo != null && colorcode == null)
                {
                    id = produto.PictureID;

                    SaveFile(Path.GetFileName(filename), bytes.Length, content64, th64, imgLastModified, ref id, imgFormat, conString);
                    if (listorder.Trim() == "100")
                    {
                        var cmdupprod = new SqlCommand("update [Product] set PictureID = @pictureid where id = @id", conn);
                        cmdupprod.Parameters.AddWithValue("@id", produto.ID);
                        cmdupprod.Parameters.AddWithValue("@pictureid", id);
                        cmdupprod.Connection.Open();
                        cmdupprod.ExecuteNonQuery();
                        cmdupprod.Connection.Close();
                    }
                }
                else
                {
                    // If no color matches, the exception message carries the full path, because
                    // filename is not reduced to its name here.
                    var color = produto.ProductColor.FirstOrDefault(a => a.Code.Trim() == colorcode);

                    if (color != null)
                    {
                        id = color.PictureID;

                        SaveFile(Path.GetFileName(filename), bytes.Length, content64, th64, imgLastModified, ref id, imgFormat, conString);

                        if (listorder.Trim() == "100")
                        {
                            var cmdupprodDef = new SqlCommand("update [Product] set PictureID = @pictureid where id = @id", conn);
                            cmdupprodDef.Parameters.AddWithValue("@id", produto.ID);
                            cmdupprodDef.Parameters.AddWithValue("@pictureid", id);
                            cmdupprodDef.Connection.Open();
                            cmdupprodDef.ExecuteNonQuery();
                            cmdupprodDef.Connection.Close();
                        }

                        // Atualiza cor
                        var cmdupcol = new SqlCommand("update [ProductColor] set PictureID = @pictureid where id = @id", conn);
                        cmdupcol.Parameters.AddWithValue("@id", color.ID);
                        cmdupcol.Parameters.AddWithValue("@pictureid", id);
                        cmdupcol.Connection.Open();
                        cmdupcol.ExecuteNonQuery();
                        cmdupcol.Connection.Close();
                    }
                    else
                        throw new Exception(string.Format("Erro ao salvar arquivo {0}. Cor {1} nao encontrada para o produto {2}.", 
                            filename.Trim(), colorcode, codigo));
                }

                //Important -> By sending ProductMedia, the ERP catch that this photo is old, then it overwrite
                if (!sobreporFotos)
                {
                    // Append mode again; see the title and MainMedia rules in the FTP variant,
                    // which this repeats.
                    var cmdnewprodfoto = new SqlCommand(@"
                                      insert into [ProductMedia] 
                                                         (ID, ProductID, MediaID, Title, Description, TypeCode, MediaHTML, MainMedia)
                                                  values (@id, @productid, @mediaid, @title, '', 0, '', @mainmedia)", conn);
                    cmdnewprodfoto.Parameters.AddWithValue("@id", Guid.NewGuid());
                    cmdnewprodfoto.Parameters.AddWithValue("@productid", produto.ID);
                    cmdnewprodfoto.Parameters.AddWithValue("@mediaid", id);
                    cmdnewprodfoto.Parameters.AddWithValue("@title", codigo + (!String.IsNullOrEmpty(colorcode) ? " - " + colorcode : "") 
                        + (listorder != string.Empty ? " - " + listorder : ""));
                    cmdnewprodfoto.Parameters.AddWithValue("@mainmedia", listorder == "1"); //Related with the listorder
                    cmdnewprodfoto.Connection.Open();
                    cmdnewprodfoto.ExecuteNonQuery();
                    cmdnewprodfoto.Connection.Close();
                }
                else 
                {
                    // Overwrite mode, matched by Title as in the FTP variant.
                    var cmdnewprodfoto = new SqlCommand(@"
                                                if exists(select * from ProductMedia where Title = @title)
                                                begin

                                                    update ProductMedia set MediaID = @mediaid, Title = @title, MainMedia = @mainmedia
                                                    where Title = @title
                                                end
                                                else
                                                begin
                                                    insert into [ProductMedia] 
                                                            (ID, ProductID, MediaID, Title, Description, TypeCode, MediaHTML, MainMedia)
                                                    values (@id, @productid, @mediaid, @title, '', 0, '', @mainmedia)
                                                end
                                                ", conn);
                    cmdnewprodfoto.Parameters.AddWithValue("@id", Guid.NewGuid());
                    cmdnewprodfoto.Parameters.AddWithValue("@productid", produto.ID);
                    cmdnewprodfoto.Parameters.AddWithValue("@mediaid", id);
                    cmdnewprodfoto.Parameters.AddWithValue("@title", codigo + (!String.IsNullOrEmpty(colorcode) ? " - " + colorcode : "") 
                        + (listorder != string.Empty ? " - " + listorder : ""));
                    cmdnewprodfoto.Parameters.AddWithValue("@mainmedia", listorder == "1");//Related with the listorder
                    cmdnewprodfoto.Connection.Open();
                    cmdnewprodfoto.ExecuteNonQuery();
                    cmdnewprodfoto.Connection.Close();
                }


            }

            if (usaAPI.Trim() == "1")
            {
                // USANDO API 
                byte[] bytes = File.ReadAllBytes(filename);

                // The whole file is read into memory and encoded twice; nothing is compressed on
                // this path.
                var content64 = Convert.ToBase64String(bytes);
                var th64 = Convert.ToBase64String(bytes);

                var imgLastModified = DateTime.Now;
                var imgFormat = Path.GetExtension(filename).ToLower() == ".png" ? "image/png" : "image/jpg";

                var upload = new UpLoadPhotoWS.UploadPhotoSoapClient();
                var authentication = new UpLoadPhotoWS.Authentication();

                authentication.Usuario = usuario;
                authentication.Senha = senha;
                authentication.contrato = contrato;

                // Only the name part of the path is sent to the service.
                var resp = upload.ImportarArquivo(authentication, sobreporFotos, Path.GetFileName(filename), codigo, colorcode, listorder,
                    bytes, content64, th64, imgLastModified, imgFormat);

                if (resp.status == UpLoadPhotoWS.Status.Erro)
                {
                    throw new Exception(resp.response);
                }
            }
        }

        /// <summary>
        /// Runs after a successful local import. With BackupArquivos = 1 the file is added to a
        /// daily zip under BaseDirectory\Fotos Enviadas and then deleted; otherwise it is only
        /// deleted. int.Parse throws on a missing or non-numeric setting, and the caller treats
        /// that as an import failure.
        /// </summary>
        public void MoveFileZip(string file)
        {
            bool backup = int.Parse(AppSettings.GetAppSettingsValue("BackupArquivos")) == 1;

            var pathToMove = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Fotos Enviadas");
            // ddMMyyyy gives a two-digit day and month and a four-digit year with no separators,
            // so all files from the same day share one archive.
            var zipPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Fotos Enviadas", DateTime.Now.Date.ToString("ddMMyyyy") + ".zip");

            if (backup)
            {

                using Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(zipPath);

                // Create the directory if it does not exist.
                if (!Directory.Exists(pathToMove))
                {
                    // Save writes into this folder, so it is created first.
                    Directory.CreateDirectory(pathToMove);
                }

                try
                {
                    // An empty directory path puts the entry at the root of the archive.
                    zip.AddFile(file, "");
                    zip.Save(zipPath);
                    File.Delete(Path.GetFullPath(file));
                }
                catch (Exception)
                {
                    // The source is deleted whether or not Save succeeds, so if Save throws, no
                    // copy of the file remains.
                    File.Delete(Path.GetFullPath(file));
                }
            }
            else
                File.Delete(Path.GetFullPath(file));

        }

        /// <summary>
        /// Moves a failed local file into Pasta\Fotos Erro. If the move throws, for example because
        /// a file with the same name is already there, the source is deleted instead. After a
        /// successful move the final delete finds nothing, and File.Delete does not throw for a
        /// missing file.
        /// </summary>
        public void MoveFile(string file)
        {
            var path = AppSettings.GetAppSettingsValue("Pasta");

            var pathToMove = Path.Combine(path, "Fotos Erro");

            // Create the directory if it does not exist.
            if (!Directory.Exists(pathToMove))
            {
                Directory.CreateDirectory(pathToMove);
            }

            try
            {
                File.Move(Path.GetFullPath(file), Path.Combine(pathToMove, Path.GetFileName(file)));
            }
            catch (Exception)
            {
                File.Delete(Path.GetFullPath(file));
            }
            File.Delete(Path.GetFullPath(file));
        }

        /// <summary>
        /// Moves one FTP file into the named server folder, creating the folder first.
        /// </summary>
        public void MoveFileFTP(string file, string folder)
        {
            // CriarPasta is outside the try, so its exceptions reach the caller. Called from the
            // catch in UploadFiles, such an exception ends the whole run. Errors from the move
            // itself are logged, and the file stays where it is.
            new FTP().CriarPasta(folder);

            try
            {
                // A new FTP instance is created here instead of reusing the one from the previous
                // step.
                new FTP().MoveFileErro(folder, file);
            }
            catch (Exception e)
            {
                Log("O arquivo " + file + " NÃO foi movido para " + folder + ". " + e.Message);
            }
        }

        /// <summary>
        /// Hands the file to FTP.MoveFileToZip. Every exception is discarded, so the caller cannot
        /// tell whether the move worked.
        /// </summary>
        public void MoveFileZipFTP(string file, string zipName)
        {
            try
            {
                FTP ftp = new FTP();

                ftp.MoveFileToZip(file, zipName);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Appends one timestamped line to BaseDirectory\Log\log{ddMMyyyy}.txt, one file per day.
        /// The timestamp uses the current culture's default DateTime format.
        /// </summary>
        private void Log(string msg)
        {
            msg = DateTime.Now.ToString() + " - " + msg + Environment.NewLine;

            var pathLog = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Log");
            var fileLog = Path.Combine(pathLog, "log" + DateTime.Now.Date.ToString("ddMMyyyy") + ".txt");

            if (!Directory.Exists(pathLog))
            {
                Directory.CreateDirectory(pathLog);
            }

            // AppendAllText creates the day's file on first use.
            File.AppendAllText(fileLog, msg);
        }

        /// <summary>
        /// Writes the compressed image and thumbnail to the File table and returns the final id by
        /// ref; the callers then store it in Product, ProductColor and ProductMedia. It uses its
        /// own connection, so the File row is committed before the caller's later updates run.
        /// </summary>
        private void SaveFile(string filename, int length, string contentbase64, string thumbbase64,
            DateTime lastwritetime, ref Guid? id, string imageFormat, string conString)
        {
            // A null or empty id, or one specific fixed Guid, is replaced with a new one. Any
            // other id is kept as the File key.
            if (id == null || id == Guid.Empty || id == new Guid("C39AD94F-5DDC-486E-BF7E-A33C1B2B64E1"))
                id = Guid.NewGuid();


            // Definido em arquivo de importação
            var sobreporFotos = AppSettings.GetAppSettingsValue("SobreporFotos").Trim() == "1";

            using SqlConnection sqlConnection1 = new SqlConnection();

            sqlConnection1.ConnectionString = conString;

            SqlCommand cmd;

            // Overwrite mode updates the row with this id and inserts only when the update matched
            // no row (@@rowcount = 0). Otherwise a plain insert runs.
            if (sobreporFotos)
            {
                cmd = new SqlCommand(@"
                    update [file] set  [Name] = @name, [Length] = @length, [ContentType] = @contenttype, 
                                       [ContentBase64] = @contentbase64, [ThumbBase64] = @thumbbase64, 
                                       [LastWriteTime] = @lastwritetime 
                                  where id = @id 
                    if @@rowcount = 0
                      insert into [File] (ID, Length, ContentType, ContentBase64, ThumbBase64, LastWriteTime, 
                                            ThumbLength, Name, CreatedBy, CreatedOn)
                                  values (@id,  @length, @contenttype, @contentbase64, @thumbbase64, @lastwritetime, 
                                            0, @name, 'B1F76142-0317-44F8-B1ED-ABC910B4E3D8', GETDATE())", sqlConnection1);
            }
            else
            {
                // ThumbLength is always written as 0 and CreatedBy as a fixed value. CreatedOn
                // comes from the server's GETDATE().
                cmd = new SqlCommand(@"
                      insert into [File] (ID, Length, ContentType, ContentBase64, ThumbBase64, LastWriteTime, 
                                            ThumbLength, Name, CreatedBy, CreatedOn)
                                  values (@id,  @length, @contenttype, @contentbase64, @thumbbase64, @lastwritetime, 
                                            0, @name, 'B1F76142-0317-44F8-B1ED-ABC910B4E3D8', GETDATE())", sqlConnection1);
            }
            // AddWithValue infers the SQL types from the .NET values. By this point id is a
            // non-null Guid.
            cmd.Parameters.AddWithValue("@id", id);
            cmd.Parameters.AddWithValue("@length", length);
            cmd.Parameters.AddWithValue("@contenttype", imageFormat);
            cmd.Parameters.AddWithValue("@contentbase64", contentbase64);
            cmd.Parameters.AddWithValue("@thumbbase64", thumbbase64);
            cmd.Parameters.AddWithValue("@lastwritetime", lastwritetime);
            cmd.Parameters.AddWithValue("@name", filename);

            // The using declaration disposes the connection even if ExecuteNonQuery throws. The
            // exception then passes through the importer to the per-file catch in UploadFiles.
            cmd.Connection.Open();
            cmd.ExecuteNonQuery();
            cmd.Connection.Close();

        }
    }
}
