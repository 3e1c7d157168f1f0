/*
 * Sends an NF-e event through Util.ev211140_credCombustivel and returns the response XML, or an
 * empty string when a step stops it. The event method trims inputs, clears outputs, checks
 * arguments and the license, resolves a certificate from the X509 store when no name is given,
 * then calls Util. The response is saved to pathXMLRetEvento only when a protocol number came
 * back. NFeGerargConsumoComb builds a gConsumoComb string that a caller can pass in as the event
 * group.
 */
using NFeGarlerex.Ferramentas;
using System;
using System.Xml.Linq;

namespace NFeGarlerex.Servicos
{
    internal class NFeSolicitaApropCredCombustivelEv
    {
        /// <summary>
        /// tpAmbcStatGravacao is the environment code on entry (only 1 or 2 pass) and the save
        /// status on exit: 0, or -1 when writing the response failed. Null string arguments throw
        /// during trimming.
        /// </summary>
        internal string NFeSolicitarApropCredCombustivelEv(
            string siglaWS,
            ref int tpAmbcStatGravacao,
            string nomeCertificado,
            string versao,
            int tpAutor,
            string CNPJCPFAutor,
            string cOrgaoAutor,
            string chaveNFe,
            string dhEvento,
            int nSeqEvento,
            string verAplic,
            string gConsumoComb,            
            string pathXMLRetEvento,
            out string msgResulGravacao,
            out string nProt,
            out string dProt,
            out string msgDados,
            out string msgRetWS,
            out int cStat,
            out string msgResult,
            string proxy,
            string usuario,
            string senha,
            string licenca)
        {
            siglaWS = siglaWS.Trim();
            nomeCertificado = nomeCertificado.Trim();
            versao = versao.Trim();
            verAplic = verAplic.Trim();
            chaveNFe = chaveNFe.Trim();
            dhEvento = dhEvento.Trim();
            proxy = proxy.Trim();
            usuario = usuario.Trim();
            senha = senha.Trim();
            licenca = licenca.Trim();

            // The document returned by TratarCNPJCPF is used for both the license check and the
            // event call.
            CNPJCPFAutor = TrataDados.TratarCNPJCPF(CNPJCPFAutor);

            // Out values start empty or 0, and this is what an early return leaves unless a later
            // step wrote them.
            nProt = "";
            dProt = "";
            msgDados = "";
            msgRetWS = "";
            msgResult = "";
            msgResulGravacao = "";
            cStat = 0;

            string retorEnvEvento;

            if (this.ValidaNFeSolicitarApropCredCombustivelEv(ref msgResult, "NFeSolicitarApropCredCombustivelEv:", siglaWS, versao, chaveNFe, tpAmbcStatGravacao,
                                       pathXMLRetEvento))
                return "";

            // On refusal, the license check's cStat is kept and its message gets the method-name
            // prefix.
            if (!ValidaLicenca.ValidarLicenca(licenca, tpAmbcStatGravacao, ValidaLicenca.Produto.NFeLibrary, out msgResult, out cStat,true, CNPJCPFAutor))
            {
                msgResult = "NFeSolicitarApropCredCombustivelEv: " + msgResult;
                return "";
            }

            // With no name, the Subject of a store certificate is used; if none is found and the
            // error code is not set, the empty name goes on to Util.
            if (String.IsNullOrEmpty(nomeCertificado))
            {
                System.Security.Cryptography.X509Certificates.X509Certificate2 cert = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResult, out cStat, nomeCertificado);

                // Only this lookup error aborts; other results pass into Util through the ref
                // cStat and msgResult.
                if (cStat == (int)ErrosMessagens.CodigoErros.ErroBucandoCertificadoDigital) return "";

                if (cert != null) nomeCertificado = cert.Subject;
            }

            // gConsumoComb is passed as given, for example the string NFeGerargConsumoComb
            // returns.
            retorEnvEvento = new NFe_Util_2G.Util().ev211140_credCombustivel(siglaWS, tpAmbcStatGravacao, nomeCertificado, versao, tpAutor,
                                        CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic,
                                        gConsumoComb, ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat, ref msgResult,
                                        proxy, usuario, senha, licenca);

            // Reset once the environment value has been used, so the ref now reports the save
            // outcome.
            tpAmbcStatGravacao = 0;

            // A missing protocol counts as failure: the XML is dropped and dProt is cleared, while
            // cStat and the messages stay.
            if (retorEnvEvento == "" || nProt == "")
            {
                dProt = "";
                return "";//não retornou o XML
            }
            else
            {
                // A failed write still returns the XML; the failure shows as -1 and in
                // msgResulGravacao.
                if (pathXMLRetEvento != "" &&
                    !ManipulaArquivos.GravarArquivo(out msgResulGravacao, retorEnvEvento, pathXMLRetEvento))
                    tpAmbcStatGravacao = -1;//Grava o retorno do ws em arquivo
            }

            return retorEnvEvento;
        }


        /// <summary>
        /// Returns true when the caller must stop, leaving NOME_FUNCAO plus the first failing
        /// reason in msgResultado.
        /// </summary>
        private bool ValidaNFeSolicitarApropCredCombustivelEv(ref String msgResultado, string NOME_FUNCAO, string siglaWS, string versao, String chaveNFe,
                   int tipoAmbiente, string pathXMLRetEvento)
        {
            if (String.IsNullOrEmpty(siglaWS))
            {
                msgResultado = NOME_FUNCAO + " a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! " +
                                  "Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }

            if (String.IsNullOrEmpty(versao))
            {
                msgResultado = NOME_FUNCAO + " parâmetro 'versão' é obrigatório.";
                return true;
            }

            if (chaveNFe.Length != 44)
            {
                msgResultado = NOME_FUNCAO + " a chave da NF-e está em branco, ou não possui 44 caracteres.";
                return true;
            }

            if (tipoAmbiente != 1 && tipoAmbiente != 2)
            {
                msgResultado = NOME_FUNCAO + " o código de tipo de ambiente não é válida.";
                return true;
            }

            if (String.IsNullOrEmpty(pathXMLRetEvento) || !(pathXMLRetEvento.ToUpper().EndsWith(".XML")))
            {
                msgResultado = NOME_FUNCAO + " local onde o arquivo XML será salvo não foi informado ou não é válido.";
                return false;
            }

            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(pathXMLRetEvento)))
            {
                msgResultado = NOME_FUNCAO + " o diretório '" + System.IO.Path.GetDirectoryName(pathXMLRetEvento) + "' informado não foi localizado.";
                return false;
            }

            return false;
        }
        internal string NFeGerargConsumoComb(int nItem, double vIBS, double vCBS, double qComb,string uComb)
        {
            // Doubles are written culture-invariantly, so a qComb of 40.5 gives
            // <qComb>40.5</qComb>. ToString then returns indented text without an XML declaration.
            var root = new XElement("gConsumoComb",
                                new XElement("nItem", nItem),
                                new XElement("vIBS", vIBS),
                                new XElement("vCBS", vCBS),
                                new XElement("gControleEstoque",
                                  new XElement("qComb", qComb), // quantidade de combustivel 
                                  new XElement("uComb", uComb) // unidade do combustivel
                                )
                        );
            return root.ToString();
        }


    }
}
