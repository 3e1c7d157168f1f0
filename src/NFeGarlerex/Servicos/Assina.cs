using NFeGarlerex.Ferramentas;
using NFe_Util_2G;
using System;
using System.IO;

namespace NFeGarlerex.Servicos
{
    /// <summary>
    /// Signs one XML element of a file on disk and writes the signed result back over the same
    /// file.
    /// </summary>
    internal class Assina
    {
        internal bool Assinar(string tagAssinar, string nomeCertificado, out int cStat, out string msgResultado, out string xmlRetornoAssinado, out string msgRetGravacao, out int statusGravacao, string pathCompletoXMLAssinar)
        {
            //apenas ajusta a string removendo os espaços os caracteres inválidos para um path completo de arquivo válido
            tagAssinar = tagAssinar.Trim();
            nomeCertificado = nomeCertificado.Trim();
            pathCompletoXMLAssinar = pathCompletoXMLAssinar.Trim();

            cStat = 0;
            msgResultado = "";
            xmlRetornoAssinado = "";
            msgRetGravacao = "";
            statusGravacao = 0;
            // ValidarAssinar returns true on a validation error, so true here means stop; the
            // sense is the reverse of the other validators.
            if (ValidarAssinar(ref msgResultado, pathCompletoXMLAssinar, tagAssinar))
                return false;


            //chamar a DLL que faz a a integração COM da NFe_Util_2G.dll            
            Util util = new Util();

            //preenchendo o parametro nomeCertificado (variavel com ref), quando chamado a partir da internet (PHP, .NET, etc.) 
            if (string.IsNullOrEmpty(nomeCertificado))
            {
                cStat = util.PegaNomeCertificado(ref nomeCertificado, ref msgResultado);
                // Codes above 5402 are treated as failure while looking up the certificate name;
                // anything at or below it lets signing continue.
                if (cStat > 5402)//cStatOK ou maior que está na tabela de erros
                    return false;
            }

            string conteudoArquivo = File.ReadAllText(pathCompletoXMLAssinar);

            xmlRetornoAssinado = util.Assinar(conteudoArquivo, tagAssinar, nomeCertificado, ref cStat, ref msgResultado);

            // Only code 5300 with a non-empty result counts as a successful signature; otherwise
            // the source file is left untouched.
            if (cStat == 5300 && xmlRetornoAssinado != "")
            {

                //Grava o XML assinado no arquivo informado em pathCompletoXMLAssinar
                if (!ManipulaArquivos.GravarArquivo(out msgRetGravacao, xmlRetornoAssinado, pathCompletoXMLAssinar))
                    statusGravacao = -1; //Status para informar na saida ao receber de retorno o xml assinado tem que ser regravado, pois teve algum erro na gravação            

            }

            // Returns true whenever the signing call was reached, even when cStat reports a
            // signing error.
            return true;
        }


        private bool ValidarAssinar(ref string msgResultado, string pathCompletoXMLAssinar, string tagAssinar)
        {
            if (string.IsNullOrEmpty(tagAssinar))
            {
                msgResultado = "NFeAssinar: informar a tag que será assinada (Ex. infNFe para NFe, infDPEC para DPEC, etc.).";
                return true;
            }

            if (string.IsNullOrEmpty(pathCompletoXMLAssinar) || !File.Exists(pathCompletoXMLAssinar))
            {
                msgResultado = "NFeAssinar: Arquivo " + pathCompletoXMLAssinar + " não localizado!";
                return true;
            }


            return false;
        }
    }

}
