/*
 * Small file helpers that report failure through a message instead of an exception: one writes a
 * string to a path, the other reads a file into a string. Both return true on success and false
 * when one of the listed exceptions is caught, and they put the exception text or a fixed
 * Portuguese message into the message parameter. The writer replaces the message, while the reader
 * appends to whatever the caller already holds, so several reads can collect their errors in one
 * string.
 */
using System;
using System.IO;

namespace NFeGarlerex.Ferramentas
{
    internal class ManipulaArquivo
    {
        /// <summary>
        /// Efetua a gravação do resultado da transmissão
        /// na respectiva pasta do cliente
        /// </summary>
        internal static bool gravarArquivo(out string msgRetorno, string texto, string path)
        {
            //Tratar o nome do arquivo
            if (!Directory.Exists(path))
            {
                //Gravar o arquivo 
                try
                {
                    // File.CreateText creates or overwrites the file and writes UTF-8 without a
                    // byte order mark.
                    using (StreamWriter oSW = File.CreateText(path))
                    {
                        oSW.Write(texto);
                    }
                }
                catch (System.UnauthorizedAccessException ex)
                {
                    msgRetorno = ex.Message;
                    return false;
                }
                catch (System.ArgumentNullException ex)
                {
                    msgRetorno = ex.Message;
                    return false;
                }
                catch (System.ArgumentException)
                {
                    // Empty or malformed paths land here; a null path is taken by the
                    // ArgumentNullException clause above, which must stay before this one because
                    // it is a subclass.
                    msgRetorno = "O caminho do arquivo " + path + " é inválida.";
                    return false;
                }
                catch (System.IO.PathTooLongException ex)
                {
                    msgRetorno = ex.Message;
                    return false;
                }
                catch (System.IO.DirectoryNotFoundException ex)
                {
                    msgRetorno = ex.Message;
                    return false;
                }
                catch (System.NotSupportedException ex)
                {
                    msgRetorno = ex.Message;
                    return false;
                }
            }
            else
            {
                // Reached when the path names an existing folder rather than a file.
                msgRetorno = "Caminho informado não é válido (" + path + ").";
                return false;
            }
            // Only reached after the writer was disposed, so the text has been flushed to the
            // file.
            msgRetorno = "Arquivo salvo com sucesso em " + path + ".";
            return true;
        }

        /// <summary>
        /// Ler um arquivo da pasta solicitada.
        /// </summary>
        internal static bool LerArquivo(ref string msgRetorno, string pathNomeArquivo, out string conteudoArquivo)
        {
            bool _resultado = true;
            // Set before the read so the out value is an empty string on every failure.
            conteudoArquivo = "";
            try
            {
                conteudoArquivo = File.ReadAllText(pathNomeArquivo);
            }
            catch (System.IO.DirectoryNotFoundException ex)
            {
                // A pipe separates this message from earlier ones; for example "a" plus a missing
                // file gives "a|" followed by the exception text.
                if (!string.IsNullOrEmpty(msgRetorno))
                    msgRetorno += "|";
                msgRetorno += ex.Message;
                _resultado = false;
            }
            catch (System.IO.FileNotFoundException ex)
            {
                if (!string.IsNullOrEmpty(msgRetorno))
                    msgRetorno += "|";
                msgRetorno += ex.Message;
                _resultado = false;
            }
            catch (System.ArgumentException ex)
            {
                if (!string.IsNullOrEmpty(msgRetorno))
                    msgRetorno += "|";
                msgRetorno += ex.Message;
                _resultado = false;
            }
            catch (System.IO.PathTooLongException ex)
            {
                if (!string.IsNullOrEmpty(msgRetorno))
                    msgRetorno += "|";
                msgRetorno += ex.Message;
                _resultado = false;
            }
            catch (System.UnauthorizedAccessException ex)
            {
                if (!string.IsNullOrEmpty(msgRetorno))
                    msgRetorno += "|";
                msgRetorno += ex.Message;
                _resultado = false;
            }
            catch (System.IO.IOException ex)
            {
                // This general clause must stay after FileNotFound, DirectoryNotFound and
                // PathTooLong, which derive from IOException; exceptions not listed here propagate
                // to the caller.
                if (!string.IsNullOrEmpty(msgRetorno))
                    msgRetorno += "|";
                msgRetorno += ex.Message;
                _resultado = false;
            }
            return _resultado;
        }
    }
}
