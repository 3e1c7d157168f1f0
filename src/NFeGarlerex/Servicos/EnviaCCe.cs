/*
 * Sends a correction letter event (CC-e) for an NF-e and saves the authorised return XML.
 * EnviarCCe trims every string input, resets all outputs and validates through ValidarEnviarCCe.
 * It then looks up a certificate name when none is given and calls EnviaCCe2G, which fills cStat,
 * the protocol number and its date. The returned XML is written only when cStat is 135 and the XML
 * is non-empty. The method returns false for validation or certificate failures and true once the
 * web call has been made, whatever cStat holds.
 */
using System;
using NFeGarlerex.Ferramentas;

namespace NFeGarlerex.Servicos
{
    class EnviaCCe
    {
        internal bool EnviarCCe(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, out string msgDados, out string msgRetWS, out int cStat, out string msgResultado, string chaveNFe, string textoCorrecao, int nSeqEvento, string dataCorrecao, out string nroProtocolo, out string dhProtocolo, out string xmlRetornoAutorizado, out string msgRetGravacao, out int statusGravacao, string pathCompletoXMLAutorizado, string proxy, string usuario, string senha, string licenca, int textoAcentuado)
        {
            // Each of these strings must be non-null, since Trim throws on null. Trimming comes
            // before validation, so the 44-character key and the 15-to-1000-character correction
            // text are measured after trimming.
            siglaWS = siglaWS.Trim();
            nomeCertificado = nomeCertificado.Trim();
            versao = versao.Trim();
            proxy = proxy.Trim();
            usuario = usuario.Trim();
            senha = senha.Trim();
            chaveNFe = chaveNFe.Trim();
            textoCorrecao = textoCorrecao.Trim();
            dataCorrecao = dataCorrecao.Trim();
            licenca = licenca.Trim();
            pathCompletoXMLAutorizado = pathCompletoXMLAutorizado.Trim();

            msgDados = "";
            msgRetWS = "";
            msgResultado = "";
            nroProtocolo = "";
            dhProtocolo = "";
            cStat = 0;
            msgRetGravacao = "";
            statusGravacao = 0;
            xmlRetornoAutorizado = "";
            // ValidarEnviarCCe returns true on failure, so true here aborts with msgResultado
            // already set.
            if (ValidarEnviarCCe(ref msgResultado, siglaWS, versao, tipoAmbiente,
                                pathCompletoXMLAutorizado, chaveNFe, textoCorrecao, nSeqEvento, dataCorrecao, textoAcentuado))
                return false;            
            NFe_Util_2G.Util util = new NFe_Util_2G.Util();

            if (string.IsNullOrEmpty(nomeCertificado))
            {
                // A code above 5402 ends the call; a lower code stays in cStat only until
                // EnviaCCe2G overwrites it.
                cStat = util.PegaNomeCertificado(ref nomeCertificado, ref msgResultado);
                if (cStat > 5402)
                    return false;
            }

            // textoAcentuado is passed through as 0 or 1, and the return value is the XML to save,
            // while the protocol data comes back through the ref arguments.
            xmlRetornoAutorizado = util.EnviaCCe2G(siglaWS, tipoAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref cStat, ref msgResultado,
                                               chaveNFe, textoCorrecao, textoAcentuado, nSeqEvento, dataCorrecao, ref nroProtocolo, ref dhProtocolo, proxy, usuario, senha, licenca);            


            // A failed write only sets statusGravacao to -1, with the reason in msgRetGravacao;
            // the method still returns true because the event has already gone out.
            if (cStat == 135)
                if (xmlRetornoAutorizado != "")
                    if (!ManipulaArquivos.GravarArquivo(out msgRetGravacao, xmlRetornoAutorizado, pathCompletoXMLAutorizado))
                        statusGravacao = -1;
            return true;
        }
        /// <summary>
        /// Checks run in order and stop at the first failure, so only one message is reported.
        /// </summary>
        private bool ValidarEnviarCCe(ref string msgResultado, string siglaWS, string versao, int tipoAmbiente
                                            , string pathXMLAutorizado, string chaveNFe, string textoCorrecao, int nSeqEvento
                                            , string dataCorrecao, int textoAcentuado)
        {
            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = "NFeEnviaCCe: a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = "NFeEnviaCCe: parâmetro 'versão' é obrigatório.";
                return true;
            }
            if (tipoAmbiente != 1 && tipoAmbiente != 2)
            {
                msgResultado = "NFeEnviaCCe: o código de tipo de ambiente não é válida.";
                return true;
            }
            // An empty path passes, which makes the return path optional here; a non-empty one
            // needs an existing directory.
            if (!string.IsNullOrEmpty(pathXMLAutorizado) && !System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(pathXMLAutorizado)))
            {
                msgResultado = "NFeEnviaCCe: o diretorio informado no parâmetro 'sArquivoRetorno' não é válido ou não foi informado.";
                return true;
            }
            // chaveNFe has already been trimmed, so it is non-null here, and an empty key fails on
            // length.
            if (chaveNFe.Length != 44)
            {
                msgResultado = "NFeEnviaCCe: a chave da NF-e está em branco, ou não possui 44 caracteres.";
                return true;
            }
            // The length is counted on the trimmed text as passed: 14 characters fail and 15 pass.
            if (textoCorrecao.Length < 15 || textoCorrecao.Length > 1000)
            {
                msgResultado = "NFeEnviaCCe:o texto da correção deve ter entre 15 e 1000 caracteres. O texto informado não está dentro desta faixa. Note que se você usou caracteres especiais, eles podem ter sido substituídos por mais de um caractere. Por exemplo 'º' vira '.o'.";
                return true;
            }
            if (nSeqEvento < 1 || nSeqEvento > 20)
            {
                msgResultado = "NFeEnviaCCe: o número da sequência da CC-e deve estar entre 1 e 20!";
                return true;
            }
            // Only the length is checked, not the content. A value in the 25-character form with
            // seconds and a ±hh:mm offset passes, while the same value without the offset is 19
            // characters and fails.
            if (dataCorrecao.Length != 25)
            {
                msgResultado = "NFeEnviaCCe: a data da correção não está em um formato válido. O formato é AAAA-MM-DDThh:mm:ss-hh:mm! Para mais detalhes, consulte a documentação do campo dhEvento da NT2011.003!";
                return true;
            }
            if (textoAcentuado < 0 || textoAcentuado > 1)
            {
                msgResultado = "NFeEnviaCCe: o parâmetro iTextoAcentuado deve ser 0 (texto não acentuado) ou 1 (texto acentuado).";
                return true;
            }
            return false;
        }
    }
}
