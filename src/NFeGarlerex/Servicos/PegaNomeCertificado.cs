/*
 * Trims the certificate name and passes it by reference to the NFe_Util_2G PegaNomeCertificado
 * call, returning that call's integer result and message.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace NFeGarlerex.Servicos
{
    internal class PegaNomeCertificado
    {

        internal int PegarNomeCertificado(ref string nomeCertificado, out string msgResultado)
        {
           nomeCertificado = nomeCertificado.Trim();

            msgResultado = "";

            var util = new NFe_Util_2G.Util();
            return util.PegaNomeCertificado(ref nomeCertificado, ref msgResultado); 

        }

    }//fim class
}//fim namespace
