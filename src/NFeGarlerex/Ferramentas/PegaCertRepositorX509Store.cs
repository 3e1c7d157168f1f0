/*
 * Returns a certificate in one of two ways. A name of the form ARQUIVO|file|password loads it from
 * that file with that password. Any other name searches the current user's personal store, keeping
 * certificates that are valid now and allowed for digital signature. It then matches the subject
 * distinguished name or, for an empty name, lets the user pick in a selection dialog. When nothing
 * is found or picked it returns null with the certificate error code.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace NFeGarlerex.Ferramentas
{
    internal class PegaCertRepositorX509Store
    {

        internal static X509Certificate2 PegarCertRepositorX509Store(out string msgRet, out int cStat, string nomeCertificado = "")
        {
            /**
         * @brief Carrega o certificado do repositório MY (Meus certificados) do Windows
         * 
         * @param nomeCertificado Nome do certificado conforme exibido na caixinha de seleção de certificados.
         * @return Retorna o certificado.
         */
            cStat = 0;
            msgRet = "";
            nomeCertificado = nomeCertificado.Trim();

            if (nomeCertificado.Length > 0 && nomeCertificado.StartsWith("ARQUIVO|"))
            {
                nomeCertificado = nomeCertificado.Replace("ARQUIVO|", "");
                // For example ARQUIVO|cert.pfx|abc leaves cert.pfx|abc, so posic is 8, the file is
                // cert.pfx and the password is abc; with no second pipe posic is -1 and Substring
                // throws.
                int posic = nomeCertificado.IndexOf("|");
                string arq = nomeCertificado.Substring(0, posic);
                string arqSenha = nomeCertificado.Substring(posic + 1);

                return new X509Certificate2(arq, arqSenha);
            }
            else
            {
                var store = new X509Store("MY", StoreLocation.CurrentUser);
                store.Open(OpenFlags.OpenExistingOnly);
                X509Certificate2Collection TodosCertificados = store.Certificates;
                TodosCertificados = TodosCertificados.Find(X509FindType.FindByTimeValid, DateTime.Now, true);
                X509Certificate2Collection certificadosAssina = TodosCertificados.Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, true);
                /* CERTIFICADOS QUE USA PARA ASSINAR SERVIÇO NFE */

                X509Certificate2Collection scollection = null;

                if (nomeCertificado != "")
                {
                    scollection = certificadosAssina.Find(X509FindType.FindBySubjectDistinguishedName, nomeCertificado, true);

                }
                else
                {
                    scollection = X509Certificate2UI.SelectFromCollection(certificadosAssina, "Certificado(s) Digital(is) diponível(is)", "Selecione o Certificado Digital para uso no aplicatiovo", X509SelectionFlag.SingleSelection);
                }

                // A cancelled dialog and a name with no match both give an empty collection; with
                // several matches the first one is used.
                if (scollection.Count == 0)
                {
                    cStat = (int)ErrosMessagens.CodigoErros.ErroBucandoCertificadoDigital;
                    msgRet = "Erro nenhum certificado digital foi selecionado.";
                    return null;
                }

                msgRet = "Certificado digital foi selecionado.";
                return scollection[0];
            }
        }
    }
}
