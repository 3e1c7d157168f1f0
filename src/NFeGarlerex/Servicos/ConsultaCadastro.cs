/*
 * Looks up a taxpayer registration. Inputs are trimmed, and a validator with reversed sense (true
 * means rejected) checks them and normalises the document in place. A certificate name is resolved
 * when blank, and Util.ConsultaCad2G runs the query and supplies cStat. The method returns true
 * whenever the query was made, whatever status came back.
 */
using System;
using NFe_Util_2G;
using NFeGarlerex.Ferramentas;

namespace NFeGarlerex.Servicos
{
    class ConsultaCadastro
    {
        internal bool ConsultarCadastro(string siglaWS, int tipoAmbiente, int tipoDocumento, string documento, string nomeCertificado, string versao, out int cStat, out string msgDados, out string msgRetWS, out string msgResultado, string proxy, string usuario, string senha)
        {
            siglaWS = siglaWS.Trim();
            documento = documento.Trim();
            nomeCertificado = nomeCertificado.Trim();
            versao = versao.Trim();
            proxy = proxy.Trim();
            usuario = usuario.Trim();
            senha = senha.Trim();

            msgDados = "";
            msgRetWS = "";
            msgResultado = "";
            cStat = 0;

            // documento is passed by reference so that the cleaned number from the validator, not
            // the caller's raw text, is what gets sent.
            if (ValidarConsultarCadastro(ref msgResultado, siglaWS, versao, tipoAmbiente, tipoDocumento, ref documento))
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

            // The type code is sent as its decimal text, so 1 becomes "1".
            string tpDoc = tipoDocumento.ToString();

            // Util's return value becomes cStat, while the request, reply and message texts arrive
            // through the ref parameters.
            cStat = util.ConsultaCad2G(siglaWS, tipoAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref msgResultado, tpDoc, documento, proxy, usuario, senha);

            return true;
        }

        /// <summary>
        /// Returns true on the first failed check with msgResultado set, and false when all checks
        /// pass. It may also rewrite documento.
        /// </summary>
        private bool ValidarConsultarCadastro(ref string msgResultado, string siglaWS, string versao, int tipoAmbiente, int tipoDocumento, ref string documento)
        {
            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = "NFeConsultaCadastro: a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }

            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = "NFeConsultaCadastro: parâmetro 'versão' é obrigatório.";
                return true;
            }

            if (tipoAmbiente != 1 && tipoAmbiente != 2)
            {
                msgResultado = "NFeConsultaCadastro: o código de tipo de ambiente não é válida.";
                return true;
            }

            if (string.IsNullOrEmpty(documento))
            {
                msgResultado = "NFeConsultaCadastro: o número do documento não foi informado.";
                return true;
            }

            // Only values above 2 are refused. A negative type passes here, matches neither branch
            // below, and is sent with the trimmed document unchanged.
            if (tipoDocumento > 2)
            {
                msgResultado = "NFeConsultaCadastro: o tipo do documento não é válida.";
                return true;
            }

            if (tipoDocumento == 0)
            {
                //Para tpDoc 0 mantém apenas os números, limitado a 14 posições.
                documento = TrataDados.RetornaApenasNumeros(documento);
                // The empty check ran before stripping, so an input with no digits at all reaches
                // the query as an empty string.
                if (documento.Length > 14)
                {
                    documento = documento.Substring(0, 14);
                }
            }
            else if (tipoDocumento == 1 || tipoDocumento == 2)
            {
                documento = TrataDados.TratarCNPJCPF(documento);
                // An empty result from TratarCNPJCPF is treated as an invalid CNPJ or CPF.
                if (documento == "")
                {
                    msgResultado = "NFeConsultaCadastro: CNPJ/CPF informádo não é válido.";
                    return true;
                }
            }

            return false;
        }
    }
}
