using NFeGarlerex.Ferramentas;
using NFe_Util_2G;
using System;
using System.IO;

namespace NFeGarlerex.Servicos
{
    internal class AssinaNFCE400
    {
        /// <summary>
        /// Signs a consumer invoice (NFC-e), overwrites the source file with the signed XML and
        /// passes back the batch and QR-code URL values.
        /// </summary>
        internal bool AssinarNFCE400(string arquivoXMLPathOrigem, string NomeCertificado, string idToken, string CSC, string versaoQRCode, string URLConsulta, string urlChave, string indSinc,
            out string xmlAssinado, out int cStat, out string msgResultado, out string lote, out string urlNFCe)
        {
            xmlAssinado = "";
            cStat = 0;
            msgResultado = "";
            lote = "";
            urlNFCe = "";

            //Apenas ajusta a string removendo os espaços os caracteres inválidos para um path completo de arquivo válido
            arquivoXMLPathOrigem = arquivoXMLPathOrigem.Trim();
            NomeCertificado = NomeCertificado.Trim();
            idToken = idToken.Trim();
            CSC = CSC.Trim();
            versaoQRCode = versaoQRCode.Trim();
            URLConsulta = URLConsulta.Trim();
            urlChave = urlChave.Trim();
            indSinc = indSinc.Trim();

            // This validator returns false on error, unlike ValidarAssinar.
            if (!ValidarAssinarNFCE400(ref msgResultado, arquivoXMLPathOrigem, idToken, versaoQRCode))
                return false;

            Util util = new Util();

            //preenchendo o parametro NomeCertificado (variavel com ref), quando chamado a partir da internet (PHP, .NET, etc.) 
            if (string.IsNullOrEmpty(NomeCertificado))
            {
                cStat = util.PegaNomeCertificado(ref NomeCertificado, ref msgResultado);
                if (cStat > 5402)//cStatOK ou maior que está na tabela de erros
                    return false;
            }

            string conteudoArquivo = File.ReadAllText(arquivoXMLPathOrigem);
            // Reset so a code left by the certificate lookup cannot be mistaken for the signing
            // result.
            cStat = 0;

            //Assinando NFCe
            xmlAssinado = util.AssinarNFCe400(conteudoArquivo, NomeCertificado, idToken, CSC, versaoQRCode, URLConsulta, urlChave, indSinc, ref cStat, ref msgResultado, ref lote, ref urlNFCe);
            // Only 5300 triggers the overwrite; with any other code the method still returns true
            // and the caller must read cStat.
            if (cStat == 5300)
            {
                // Grava o arquivo do XML assinado retornado no diretório especificado pelo usuário, sobrescrevendo o arquivo original
                string msgRetGravacao;
                if (!ManipulaArquivos.GravarArquivo(out msgRetGravacao, xmlAssinado, arquivoXMLPathOrigem))
                {
                    msgResultado = msgResultado + "|" + msgRetGravacao;
                    // The signed XML stays in xmlAssinado even when writing it to disk fails.
                    return false; // Falha na gravação do XML  
                }
            }

            return true;
        }

        private bool ValidarAssinarNFCE400(ref string msgResultado, string arquivoXMLPathOrigem,
            string idToken, string versaoQRCode)
        {
            if (!File.Exists(arquivoXMLPathOrigem))
            {
                msgResultado =
                    "NFeAssinarNFCe: o arquivo XML '" + arquivoXMLPathOrigem + "' informado não foi localizado. Verifique se o caminho é válido!";
                return false;
            }

            // The six-character token rule is enforced only for QR-code version "100"; other
            // versions accept any token.
            if (versaoQRCode == "100")
            {
                if (idToken.Length != 6)
                {
                    msgResultado =
                        "NFeAssinarNFCe: parâmetro sIdToken inválido, (" + idToken + ").' sIdToken deve ter 6 dígitos.";
                    return false;
                }
            }
            return true;
        }
    }
}
