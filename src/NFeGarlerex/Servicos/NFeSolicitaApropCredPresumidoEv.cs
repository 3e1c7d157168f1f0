/*
 * Sends a presumed-credit event for an NF-e and builds the gCredPres XML fragment used in it. The
 * sending method trims its text inputs, normalizes the author's CNPJ/CPF, checks required
 * parameters and the license, and picks a certificate when none is named. It then calls the
 * NFe_Util_2G utility and, when a protocol number comes back, saves the response text to the given
 * path. The ref parameter tpAmbcStatGravacao carries the environment type in and the save status
 * out.
 */
using System;
using System.Xml.Linq;
using System.Security.Cryptography.X509Certificates;


namespace NFeGarlerex.Servicos
{
    internal class NFeSolicitaApropCredPresumidoEv
    {
        internal string NFeSolicitarApropCredPresumidoEv(string siglaWS, ref int tpAmbcStatGravacao, string nomeCertificado, string versao,
            int tpAutor, string CNPJCPFAutor, string cOrgaoAutor, string chaveNFe, string dhEvento, int nSeqEvento, string verAplic,
            string gCredPres, string pathXMLRetEvento,out string msgResulGravacao,
            out string nProt, out string dProt, out string msgDados, out string msgRetWS, out int cStat, out string msgResult,
            string proxy, string usuario, string senha, string licenca)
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
            // Gives digits only when the value passes the CNPJ or CPF check digits; otherwise only
            // spaces, slashes, dashes and dots are removed.
            CNPJCPFAutor = Ferramentas.TrataDados.TratarCNPJCPF(CNPJCPFAutor);

        nProt = "";
            dProt = "";
            msgDados = "";
            msgRetWS = "";
            msgResult = "";
            msgResulGravacao = "";
            cStat = 0;
            string retorno;

            // The validator returns true when the call must stop, with msgResult already set.
            if (ValidaSolicitarApropCredPresumidoEv(ref msgResult, "NFeSolicitarApropCredPresumidoEv:", siglaWS, versao,
                chaveNFe,  tpAmbcStatGravacao, pathXMLRetEvento))
            {
                return "";
            }

            if (!Ferramentas.ValidaLicenca.ValidarLicenca(licenca, tpAmbcStatGravacao,
                       Ferramentas.ValidaLicenca.Produto.NFeLibrary, out msgResult, out cStat, true, CNPJCPFAutor))
            {
                msgResult = "NFeSolicitarApropCredPresumidoEv: " + msgResult;
                return "";
            }

            if (string.IsNullOrEmpty(nomeCertificado))
            {
                // An empty name makes the store helper show its selection dialog; the chosen
                // certificate's Subject then becomes the name.
                var certificadoSelecionado = Ferramentas.PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResult, out cStat, nomeCertificado);
                if (cStat == (int)Ferramentas.ErrosMessagens.CodigoErros.ErroBucandoCertificadoDigital)
                {
                    return "";
                }
                else if (certificadoSelecionado != null)
                {
                    nomeCertificado = certificadoSelecionado.Subject;
                }
            }

            var util = new NFe_Util_2G.Util();
            // The protocol, message and status outputs are filled through ref; retorno is the text
            // that gets saved below.
            retorno = util.ev211110_credPresumido(siglaWS, tpAmbcStatGravacao, nomeCertificado, versao,
                tpAutor, CNPJCPFAutor, cOrgaoAutor, chaveNFe, dhEvento, nSeqEvento, verAplic, gCredPres, ref nProt, ref dProt, ref msgDados, ref msgRetWS, ref cStat,
                ref msgResult, proxy, usuario, senha, licenca);
            // From here on the parameter means save status: 0 when nothing failed, -1 when writing
            // the response file failed.
            tpAmbcStatGravacao = 0;

            // Without a response or a protocol number nothing is saved, dProt is cleared and an
            // empty string is returned.
            if (retorno == "" || nProt == "")
            {
                dProt = "";
                return "";
            }

            if (pathXMLRetEvento != "")
            {
                if (!Ferramentas.ManipulaArquivos.GravarArquivo(out msgResulGravacao, retorno, pathXMLRetEvento))
                {
                    tpAmbcStatGravacao = -1;
                }
            }

            return retorno;
        }

        /// <summary>
        /// Returns true when the caller must stop. A missing site or version, a key that is not 44
        /// characters long, or an environment other than 1 or 2 stops it; the two path checks only
        /// set the message and return false.
        /// </summary>
        private bool ValidaSolicitarApropCredPresumidoEv(ref string msgResultado, string NOME_FUNCAO, string siglaWS, string versao, string chaveNFe, 
            int tipoAmbiente, string pathXMLRetEvento)
        {
            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = NOME_FUNCAO + " a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! " +
                    "Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }

            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = NOME_FUNCAO + " parâmetro 'versão' é obrigatório.";
                return true;
            }

            if (chaveNFe.Length != 44)
            {
                msgResultado = NOME_FUNCAO + " a chave da NF-e está em branco, ou não possui 44 caracteres.";
                return true;
            }

            if ((tipoAmbiente != 1) && (tipoAmbiente != 2))
            {
                msgResultado = NOME_FUNCAO + " o código de tipo de ambiente não é válida.";
                return true;
            }
            if (string.IsNullOrEmpty(pathXMLRetEvento) || !pathXMLRetEvento.ToUpper().EndsWith(".XML"))
            {
                msgResultado = NOME_FUNCAO + " local onde o arquivo XML será salvo não foi informado ou não é válido.";
                return false;
            }
            //verifica se o diretorio informado existe.
            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(pathXMLRetEvento)))
            {
                msgResultado = NOME_FUNCAO + " o diretório '" + System.IO.Path.GetDirectoryName(pathXMLRetEvento) + "' informado não foi localizado.";
                return false;
            }
            return false;
        }

        /// <summary>
        /// gIBS and gCBS are each added only when one of their code, rate or value is non-empty or
        /// non-zero; nItem and vBC are always present.
        /// </summary>
        internal string NFeGerargCredPres(int nItem, double vBC, string cCredPresgIBS, double pCredPresIBS, double vCredPresIBS,
            string cCredPresgCBS, double pCredPresCBS, double vCredPresCBS)
        {
            // Double content is written in invariant form, so 12.5 stays 12.5 under any culture.
            XElement gCredPres = new XElement("gCredPres",
                new XElement("nItem", nItem),
                new XElement("vBC", vBC)
            );
            // Example: an empty code with rate and value 0 omits gIBS; a rate of 1.5 alone adds it
            // with an empty cCredPres.
            if (cCredPresgIBS != "" || pCredPresIBS != 0 || vCredPresIBS != 0)
            {
                gCredPres.Add(new XElement("gIBS",
                         new XElement("cCredPres", cCredPresgIBS),
                         new XElement("pCredPres", pCredPresIBS),
                         new XElement("vCredPres", vCredPresIBS)));
            }
            if (cCredPresgCBS != "" || pCredPresCBS != 0 || vCredPresCBS != 0)
            {
                gCredPres.Add(new XElement("gCBS",
                         new XElement("cCredPres", cCredPresgCBS),
                         new XElement("pCredPres", pCredPresCBS),
                         new XElement("vCredPres", vCredPresCBS)));
            }

            return gCredPres.ToString();

        }



    }
}
