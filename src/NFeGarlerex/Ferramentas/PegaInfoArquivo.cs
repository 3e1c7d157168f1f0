/*
 * Reads a file's version string and its creation and last-write times as text, formatted with the
 * current culture. Any exception is reported as a not-found message with a false result.
 */
using System;

using System.Diagnostics;
using System.IO;

namespace NFeGarlerex.Ferramentas
{
    internal class PegaInfoArquivo
    {
        internal bool PegarInfoArquivo(ref string nomeArq, out string versaoArq, out string dataArquivo, out string dtUltAlteracao, out string msgResultado)
        {
            versaoArq = "";
            dataArquivo = "";
            dtUltAlteracao = "";
            msgResultado = "";

            try
            {

                if (string.IsNullOrEmpty(nomeArq))
                {
                    //pegar o nome da DLL atual acesssando essa DLL.
                    string[] args;
                    // With no name given, the path is the folder of argv[0] plus Garlerex.dll;
                    // C:\app\prog.exe gives C:\app\Garlerex.dll, and with no backslash the index
                    // is -1, so only the bare file name remains. The resolved path goes back
                    // through the ref parameter.
                    args = Environment.GetCommandLineArgs();

                    //remover o .exe, colocar .dll
                    nomeArq = args[0].Substring(0, args[0].LastIndexOf("\\") + 1) + "Garlerex.dll";
                }

                FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(nomeArq);
                FileInfo arq = new FileInfo(nomeArq);
                versaoArq = myFileVersionInfo.FileVersion;
                dataArquivo = arq.CreationTime.ToString();
                dtUltAlteracao = arq.LastWriteTime.ToString();

            }
            catch (Exception ex)
            {
                msgResultado = "Arquivo não localizado. (" + ex.Message + ")";
                return false;
            }

            msgResultado = "Consulta realizada com sucesso.";
            return true;

        }
    }
}
