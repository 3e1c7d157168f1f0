/*
 * Trims the certificate name, clears every output and hands them by reference to the NFe_Util_2G
 * PegaDadosCertificado call, returning its integer result unchanged. The utility's values,
 * including any change to the name, reach the caller through the ref and out parameters.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace NFeGarlerex.Servicos
{
    internal class PegaDadosCertificado
    {
        internal int PegarDadosCertificado(ref string nomeCertificado, out string msgResultado, out string Titular, 
            out string CNPJ, out string numSerie, out string nomeEmissor, out string iniValidade, out string fimValidade)
        {
            nomeCertificado = nomeCertificado.Trim();

            msgResultado = "";
            Titular = "";
            CNPJ = "";
            numSerie = "";
            nomeEmissor = "";
            iniValidade = "";
            fimValidade = "";

            var util = new NFe_Util_2G.Util();
            return util.PegaDadosCertificado(ref nomeCertificado, ref msgResultado, ref Titular,
                ref CNPJ, ref numSerie, ref nomeEmissor, ref iniValidade, ref fimValidade);

        }
    }//fim class
}//fim namespace
