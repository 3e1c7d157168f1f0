/*
 * Queries an NF-e's status by its access key. The method trims its inputs, validates them (true
 * means rejected), resolves a certificate name when blank and queries through Util. When the first
 * query returns 5203 and the sigla has exactly two characters, it retries with "3" appended to the
 * sigla. The retry's result is kept only if its status is below 5000.
 */
using NFe_Util_2G;

namespace NFeGarlerex.Servicos
{
    class ConsultaNFe
    {
        internal bool ConsultarNFe(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, out int cStat, out string msgDados, out string msgRetWS, out string msgResultado, string chaveNFe, string proxy, string usuario, string senha)
        {
            siglaWS = siglaWS.Trim();
            nomeCertificado = nomeCertificado.Trim();
            versao = versao.Trim();
            proxy = proxy.Trim();
            usuario = usuario.Trim();
            senha = senha.Trim();
            chaveNFe = chaveNFe.Trim();

            msgDados = "";
            msgRetWS = "";
            msgResultado = "";

            cStat = 0;

            if (this.ValidarConsultarNFe(ref msgResultado, siglaWS, versao, tipoAmbiente, chaveNFe))
            {
                return false;
            }

            Util util = new Util();
            if (string.IsNullOrEmpty(nomeCertificado))
            {
                // On an aborted lookup the caller sees this code in cStat.
                cStat = util.PegaNomeCertificado(ref nomeCertificado, ref msgResultado);
                if (cStat > 5402)
                {
                    return false;
                }
            }

            cStat = util.ConsultaNF2G(siglaWS, tipoAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref msgResultado, chaveNFe, proxy, usuario, senha);

            // Only two-character siglas are retried, so "SP" becomes "SP3", while "SVRS" keeps its
            // first result.
            if (cStat == 5203 && siglaWS.Length == 2)
            {
                //Caso a consulta não nacional retorne combinação inválida, tenta consultar no ambiente nacional.
                string xmlEnvAux = msgDados;
                string xmlRetAux = msgRetWS;
                string msgResultadoAux = msgResultado;
                // The first attempt's outputs were saved above because this call overwrites the
                // same ref parameters.
                cStat = util.ConsultaNF2G(siglaWS + "3", tipoAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref msgResultado, chaveNFe, proxy, usuario, senha);
                // A retry status of 5000 or more restores all of the first attempt's outputs,
                // including cStat 5203. A lower status keeps the retry's outputs.
                if (cStat >= 5000)
                {
                    //Retorna o primeiro retorno caso a consulta no nacional continue com erro.
                    cStat = 5203;
                    msgDados = xmlEnvAux;
                    msgRetWS = xmlRetAux;
                    msgResultado = msgResultadoAux;
                }
            }

            // Returns true whenever a query was made, so the outcome is read from cStat.
            return true;
        }

        /// <summary>
        /// Returns true on the first failed check with msgResultado set, and false when all checks
        /// pass.
        /// </summary>
        private bool ValidarConsultarNFe(ref string msgResultado, string siglaWS, string versao, int tipoAmbiente, string chaveNFe)
        {
            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = "NFeConsultar: a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }

            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = "NFeConsultar: parâmetro 'versão' é obrigatório.";
                return true;
            }

            if (tipoAmbiente != 1 && tipoAmbiente != 2)
            {
                msgResultado = "NFeConsultar: o código de tipo de ambiente não é válida.";
                return true;
            }

            // The key was trimmed by the caller, so surrounding spaces do not count toward its 44
            // characters.
            if (chaveNFe.Length != 44)
            {
                msgResultado = "NFeConsultar: a chave da NF-e está em branco, ou não possui 44 caracteres.";
                return true;
            }

            return false;
        }

    }
}
