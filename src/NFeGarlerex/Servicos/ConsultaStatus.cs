/*
 * Asks the NF-e web service for its status for a given WS sigla and UF. ConsultarStatus trims its
 * inputs, validates them, and looks up a certificate name when none is given. It then calls
 * NFe_Util_2G.Util.ConsultaStatus2G, whose return value becomes cStat. It returns false only for
 * validation or certificate failures; after the web call it returns true whatever cStat holds.
 */
using System;
using NFeGarlerex.Ferramentas;

namespace NFeGarlerex.Servicos
{
    class ConsultaStatus
    {
        internal bool ConsultarStatus(string siglaWS, string siglaUF, int tipoAmbiente, string nomeCertificado, string versao, out int cStat, out string msgDados, out string msgRetWS, out string msgResultado, string proxy, string usuario, string senha)
        {
            // Every string input must be non-null, as Trim throws on null; validation then sees
            // the trimmed values, so a sigla of only spaces counts as empty.
            siglaWS = siglaWS.Trim();
            nomeCertificado = nomeCertificado.Trim();
            versao = versao.Trim();
            proxy = proxy.Trim();
            usuario = usuario.Trim();
            senha = senha.Trim();
            siglaUF = siglaUF.Trim();
            msgDados = "";
            msgRetWS = "";
            msgResultado = "";
            cStat = 0;
            // ValidarConsultarStatus returns true when a check fails, so a true result here aborts
            // with msgResultado already set.
            if (ValidarConsultarStatus(ref msgResultado, siglaWS, versao, tipoAmbiente, siglaUF))
                return false;
            NFe_Util_2G.Util util = new NFe_Util_2G.Util();
            if (string.IsNullOrEmpty(nomeCertificado))
            {
                // A code up to 5402 lets the call go on, and ConsultaStatus2G then replaces it
                // with its own cStat.
                cStat = util.PegaNomeCertificado(ref nomeCertificado, ref msgResultado);
                if (cStat > 5402)
                    return false;
            }
            cStat = util.ConsultaStatus2G(siglaWS, siglaUF, tipoAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref msgResultado, proxy, usuario, senha);

            return true;
        }

        /// <summary>
        /// Stops at the first failed check; tipoAmbiente must be exactly 1 or 2.
        /// </summary>
        private bool ValidarConsultarStatus(ref string msgResultado, string siglaWS, string versao, int tipoAmbiente, string siglaUF)
        {
            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = "NFeConsultaStatus: a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = "NFeConsultaStatus: parâmetro 'versão' é obrigatório.";
                return true;
            }
            if (tipoAmbiente != 1 && tipoAmbiente != 2)
            {
                msgResultado = "NFeConsultaStatus: o código de tipo de ambiente não é válida.";
                return true;
            }
            if (string.IsNullOrEmpty(siglaUF))
            {
                msgResultado = "NFeConsultaStatus: a sigla da UF é obrigatória.";
                return true;
            }
            return false;
        }
    }
}
