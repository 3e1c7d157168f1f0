/*
 * Checks the licence and the inputs, then has the NFe_Util_2G library query a GNRE by receipt
 * number, optionally saving the web service reply XML to disk. BuscarGNRE runs the licence check
 * first, then ValidarBuscarGNRE, then fills in a certificate name when none was given, and only
 * then calls the library. Because of that order, a bad licence is reported ahead of a missing
 * parameter. All outputs are reset up front, so every early return leaves them defined.
 */
using NFeGarlerex.Ferramentas;
using NFe_Util_2G;
using System;

namespace NFeGarlerex.Servicos
{
    internal class BuscaGNRE
    {
        internal bool BuscarGNRE(int tipoAmbiente, string nomeCertificado, string versao, string licenca,
            out string msgDados, out string msgRetWS, out string msgRetWSTxt, string nroRecibo, out int cStat, out string msgResultado,
            string proxy, string usuario, string senha, string cnpjLicenciado,
            string nomeCompletoArqRetornoXML = "")

        {
            msgDados = "";
            msgRetWS = "";
            msgResultado = "";
            cStat = 0;
            msgRetWSTxt = "";


            // The licence is checked with the caller's tipoAmbiente before its 1–2 range is
            // validated. On failure, msgResultado and cStat come straight from ValidarLicenca.
            if (!ValidaLicenca.ValidarLicenca(licenca, tipoAmbiente, ValidaLicenca.Produto.NFeLibrary, out msgResultado, out cStat, true, cnpjLicenciado))
                return false;


            //VALIDANDO PARAMETROS OBRIGATÓRIOS //
            if (!ValidarBuscarGNRE(ref msgResultado, versao, tipoAmbiente, nroRecibo, nomeCompletoArqRetornoXML))
                return false;



            // When no certificate name is given, the lookup's return code is only compared against
            // 5402 and never stored, so on this path cStat keeps the value left by the licence
            // check.
            Util util = new Util();
            //preenchendo os parametros opcionais com ref, quando chamado a partir da internet (PHP, .NET, etc.) 
            if (string.IsNullOrEmpty(nomeCertificado))
                if (util.PegaNomeCertificado(ref nomeCertificado, ref msgResultado) > 5402)
                    return false;

            msgRetWSTxt =
                util.BuscaGNRE(tipoAmbiente, nomeCertificado, versao, ref msgDados, ref msgRetWS,
                nroRecibo, ref cStat, ref msgResultado, proxy, usuario, senha);



            //Gravando o XML de Retorno do webservice
            if (nomeCompletoArqRetornoXML != "")
            {
                string msgRetGravacao;
                // A failed write does not change the result: the method still returns true and
                // only appends the write error to msgResultado after a '|' separator.
                if (!Ferramentas.ManipulaArquivos.GravarArquivo(out msgRetGravacao, msgRetWS, nomeCompletoArqRetornoXML))
                {
                    msgResultado = msgResultado.Trim() + "|" + msgRetGravacao;
                }
            }


            // True means the query was sent, not that it succeeded; the caller has to read cStat
            // and msgResultado.
            return true;

        }

        private bool ValidarBuscarGNRE(ref string msgResultado, string versao, int tipoAmbiente,
            string nroRecibo, string nomeCompletoArqRetornoXML)
        {

            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = "BuscarGNRE: obrigatório informar a versão.";
                return false;
            }

            if (tipoAmbiente < 1 || tipoAmbiente > 2)
            {
                msgResultado = "BuscarGNRE: o tipo de ambiente informado não é válido! Os valores possíveis são: 1-Produção ou 2-Homologação.";
                return false;
            }

            if (string.IsNullOrEmpty(nroRecibo))
            {
                msgResultado = "BuscarGNRE: obrigatório informar o número do recibo do GNRE.";
                return false;
            }

            if (!string.IsNullOrEmpty(nomeCompletoArqRetornoXML))
            {
                // An empty name skips both checks and turns saving off. Otherwise the name must
                // end in .xml in any letter case, so RET.XML passes.
                if (!nomeCompletoArqRetornoXML.EndsWith(".xml", StringComparison.CurrentCultureIgnoreCase))
                {
                    msgResultado = "BuscarGNRE: o nome do arquivo informado não é válido (" + nomeCompletoArqRetornoXML +
                                   ")! Deve se informado o caminho completo utilizando a terminação \".xml\".";
                    return false;
                }
                // A bare name such as ret.xml has an empty directory part, which Directory.Exists
                // rejects, so a full path is required.
                if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(nomeCompletoArqRetornoXML)))
                {
                    msgResultado = "BuscarGNRE: o diretório informado não é válido!";
                    return false;
                }
            }

            return true;

        }
    }
}
