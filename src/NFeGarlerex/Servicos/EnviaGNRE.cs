/*
 * Submits a GNRE XML file through NFe_Util_2G.Util and returns the library's status in cStat.
 * EnviarGNRE reads the file into msgDados and checks the license against the CNPJ found inside the
 * identificacao element. It then validates the version and environment and picks a certificate
 * when none is named. Arguments are not trimmed, and nothing is written to disk.
 */
using System.Runtime.InteropServices;
using NFeGarlerex.Ferramentas;

namespace NFeGarlerex.Servicos
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    internal class EnviaGNRE
    {
        internal bool EnviarGNRE(int tipoAmbiente, string nomeCertificado, string pathNomeArquivoXML, string versao, string licenca, out string msgDados, out string msgRetWS, out string msgResultado, out int cStat, out string nroRecibo, out string dhRecibo, out string tEstProc, string proxy, string usuario, string senha)
        {
            msgDados = "";
            msgRetWS = "";
            msgResultado = "";
            nroRecibo = "";
            dhRecibo = "";
            tEstProc = "";
            cStat = 0;

            // The file content is the request itself. msgDados is later passed by ref to
            // EnviaGNRE, so the library can change it.
            if (!ManipulaArquivo.LerArquivo(ref msgResultado, pathNomeArquivoXML, out msgDados))
                return false;

            // A license failure returns the library's message with no function prefix added.
            if (!ValidaLicenca.ValidarLicenca(licenca, tipoAmbiente, ValidaLicenca.Produto.NFeLibrary, out msgResultado, out cStat, exibirErro: true, ManipulaXML.BuscaConteudoTag(msgDados, "CNPJ", "identificacao")))
                return false;

            if (!ValidarEnviarGNRE(ref msgResultado, versao, tipoAmbiente))
                return false;

            NFe_Util_2G.Util Biblioteca = new NFe_Util_2G.Util();

            // A supplied certificate name skips the lookup. Otherwise a library code above 5402
            // ends the call.
            if (string.IsNullOrEmpty(nomeCertificado) && Biblioteca.PegaNomeCertificado(ref nomeCertificado, ref msgResultado) > 5402)
                return false;

            cStat = Biblioteca.EnviaGNRE(tipoAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref msgResultado,ref nroRecibo, ref dhRecibo, ref tEstProc, proxy, usuario,senha);
            return true;
        }

        /// <summary>
        /// Here true means valid. No cStat is set on failure, so the caller's cStat keeps the value
        /// from the license check.
        /// </summary>
        private bool ValidarEnviarGNRE(ref string msgResultado, string versao, int tipoAmbiente)
        {
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = "EnviarGNRE: obrigatório informar a versão.";
                return false;
            }

            if (tipoAmbiente < 1 || tipoAmbiente > 2)
            {
                msgResultado = "EnviarGNRE: o tipo de ambiente informado não é válido! Os valores possíveis são:\n1-Produção ou 2-Homologação.";
                return false;
            }
            return true;
        }
    }
}
