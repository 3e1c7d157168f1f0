/*
 * Sends an EPEC event built from a local XML file through NFe_Util_2G.Util and saves the returned
 * XML. EnviarEPEC trims the inputs, clears the outputs and validates names and paths. It picks a
 * certificate when none is given, reads the source file and takes the issuer's CNPJ or CPF from
 * the emit element for the license check. Then it calls EnviaEPEC. The reply is written to the
 * destination path only when cStat is 136.
 */
using System;
using System.Runtime.InteropServices;
using NFeGarlerex.Ferramentas;
using static NFeGarlerex.Ferramentas.ManipulaXML;
using static NFeGarlerex.Ferramentas.ValidaLicenca;

namespace NFeGarlerex.Servicos
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    internal class EnviaEPEC
    {
        internal bool EnviarEPEC(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, string pathCompletoXMLOrigem, string pathCompletoXMLDestino, string dhEvento, out string msgDados, out string msgRetWS, out string XMLEPEC, out int cStat, out string msgResultado, out string nProtocoloEPEC, out string dhProtocoloEPEC, out string listaChaveNFePendentes, out string msgRetGravacao, out int statusGravacao, string proxy, string usuario, string senha, string licenca)
        {
            siglaWS = siglaWS.Trim();
            nomeCertificado = nomeCertificado.Trim();
            versao = versao.Trim();
            pathCompletoXMLOrigem = pathCompletoXMLOrigem.Trim();
            pathCompletoXMLDestino = pathCompletoXMLDestino.Trim();
            dhEvento = dhEvento.Trim();
            proxy = proxy.Trim();
            usuario = usuario.Trim();
            senha = senha.Trim();
            licenca = licenca.Trim();

            msgDados = "";
            msgRetWS = "";
            msgResultado = "";
            nProtocoloEPEC = "";
            dhProtocoloEPEC = "";
            listaChaveNFePendentes = "";
            msgRetGravacao = "";
            statusGravacao = 0;
            XMLEPEC = "";

            // In this file a true result from the validator means a check failed. cStat then holds
            // the validator's negative code, or 0 when siglaWS or the version was missing.
            if (ValidarEnviarEPEC(ref msgResultado, siglaWS, versao, tipoAmbiente, pathCompletoXMLDestino, pathCompletoXMLOrigem, out cStat, "NFeEnviaEPEC:"))
                return false;

            NFe_Util_2G.Util Biblioteca = new NFe_Util_2G.Util();

            // With no certificate name the library selects one. Its return code goes into cStat; a
            // value above 5402 becomes -9, while msgResultado keeps the library's text.
            if (string.IsNullOrEmpty(nomeCertificado))
            {
                cStat = Biblioteca.PegaNomeCertificado(ref nomeCertificado, ref msgResultado);
                if (cStat > 5402)
                {
                    cStat = -9;
                    return false;
                }
            }

            // The whole source XML is read into one string. If reading fails, the method returns
            // false with LerArquivo's message, and cStat keeps whatever the certificate step left
            // in it.
            if (!ManipulaArquivo.LerArquivo(ref msgResultado, pathCompletoXMLOrigem, out string arquivoXMLOrigem))
                return false;

            // The license check needs the issuer's document. A CNPJ inside emit is used first; the
            // CPF is used only when the CNPJ tag is missing or empty.
            string CNPJissuerEvent = BuscaConteudoTag(arquivoXMLOrigem, "CNPJ", "emit");
            if (string.IsNullOrEmpty(CNPJissuerEvent))
            {
                CNPJissuerEvent = BuscaConteudoTag(arquivoXMLOrigem, "CPF", "emit");
            }

            // This call overwrites both msgResultado and cStat, so any certificate-lookup code
            // that did not cause a return is discarded here.
            if (!ValidarLicenca(licenca, tipoAmbiente, Produto.NFeLibrary, out msgResultado, out cStat, exibirErro: true, CNPJissuerEvent))
            {
                msgResultado = "NFeEnviaEPEC: " + msgResultado;
                return false;
            }

            // The source XML content is sent, not its path. nProtocoloEPEC, dhProtocoloEPEC and
            // listaChaveNFePendentes are filled by the library through ref.
            XMLEPEC = Biblioteca.EnviaEPEC(siglaWS, tipoAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, arquivoXMLOrigem, dhEvento, ref nProtocoloEPEC, ref dhProtocoloEPEC, ref listaChaveNFePendentes, proxy, usuario, senha, licenca);

            // Only status 136 saves XMLEPEC. A failed write sets statusGravacao to -10 and fills
            // msgRetGravacao, but the method still returns true.
            if (cStat == 136 && !ManipulaArquivos.GravarArquivo(out msgRetGravacao, XMLEPEC, pathCompletoXMLDestino))
                statusGravacao = -10;

            return true;
        }

        /// <summary>
        /// Stops at the first failure, in this order: siglaWS, version, environment (cStat -1),
        /// existing source directory (-2), destination path given (-3), existing destination
        /// directory (-4). Only the source directory is checked here; the file's own existence
        /// shows up later, when LerArquivo runs.
        /// </summary>
        private bool ValidarEnviarEPEC(ref string msgResultado, string siglaWS, string versao, int tipoAmbiente, string pathCompletoXMLDestino, string pathCompletoXMLOrigem, out int cStat, string NOME_FUNCAO)
        {
            cStat = 0;
            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = NOME_FUNCAO + " a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = NOME_FUNCAO + " parâmetro 'versão' é obrigatório.";
                return true;
            }
            if (tipoAmbiente != 1 && tipoAmbiente != 2)
            {
                msgResultado = NOME_FUNCAO + " o código de tipo de ambiente não é válida.";
                cStat = -1;
                return true;
            }
            if (string.IsNullOrEmpty(pathCompletoXMLOrigem) || !System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(pathCompletoXMLOrigem)))
            {
                msgResultado = NOME_FUNCAO + " local informado no parâmetro sCaminhoXMLEPEC não é válido ou não foi informado.";
                cStat = -2;
                return true;
            }
            if (string.IsNullOrEmpty(pathCompletoXMLDestino))
            {
                msgResultado = NOME_FUNCAO + " não foi informado o caminho do arquivo de retorno.";
                cStat = -3;
                return true;
            }
            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(pathCompletoXMLDestino)))
            {
                msgResultado = NOME_FUNCAO + " não foi possível criar o arquivo '" + pathCompletoXMLDestino + "'. Verifique se o caminho é válido!";
                cStat = -4;
                return true;
            }
            return false;
        }
    }
}
