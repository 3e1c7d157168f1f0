/*
 * Writes a string to a file path and reports the outcome as a boolean plus a message instead of
 * throwing. A path that is an existing directory is refused before any write. Otherwise each
 * caught exception becomes a false result, and the path is appended to several of the messages so
 * the caller can see which file failed.
 */
using System;
using System.Text;
using System.IO;


namespace NFeGarlerex.Ferramentas
{
    internal class ManipulaArquivos
    {
        /// <summary>
        /// Efetua a gravação do resultado da transmissão
        /// na respectiva pasta do cliente
        /// </summary>
        internal static bool GravarArquivo(out string mensagem, string texto, string path)
        {
            //Tratar o nome do arquivo
            if (!System.IO.Directory.Exists(path))
            {
                //Gravar o arquivo 
                try
                {
                    // The false argument overwrites any existing file, and Encoding.UTF8 writes a
                    // byte order mark at the start.
                    using (StreamWriter oSW = new StreamWriter(path, false, System.Text.Encoding.UTF8))
                    {
                        oSW.Write(texto);
                    }
                }
                catch (System.UnauthorizedAccessException ex)
                {
                    mensagem = ex.Message + "(" + path + ")";
                    return false;
                }
                catch (System.ArgumentNullException ex)
                {
                    mensagem = ex.Message;
                    return false;
                }
                catch (System.ArgumentException)
                {
                    mensagem = "O caminho do arquivo " + path + " é inválido.";
                    return false;
                }
                catch (System.IO.PathTooLongException ex)
                {
                    mensagem = ex.Message + "(" + path + ")";
                    return false;
                }
                catch (System.IO.DirectoryNotFoundException ex)
                {
                    mensagem = ex.Message + "(" + path + ")";
                    return false;
                }
                catch (System.NotSupportedException ex)
                {
                    mensagem = ex.Message;
                    return false;
                }
                catch (System.IO.IOException ex)
                {
                    // General IOException fallback; it must follow PathTooLong and
                    // DirectoryNotFound, which derive from it.
                    mensagem = ex.Message;
                    return false;
                }
            }
            else
            {
                mensagem = "Caminho informado não é válido (" + path + ").";
                return false;
            }

            // Unlike the failure messages, the success text does not include the path.
            mensagem = "Arquivo salvo com sucesso.";
            return true;
        }

    }
}
