// Stand-in for the outside library NFe_Util_2G: how it turns a certificate name into a certificate.
// A name is either "ARQUIVO|<pfx path>|<password>" or a subject DN looked up in CurrentUser\MY;
// an empty name takes the first valid signing certificate of CurrentUser\MY (the real library
// opens a picker there).
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace NFe_Util_2G
{
    internal static class Certificados
    {
        // 5401: found by the name given; 5402: chosen from the store (name was empty);
        // 5403: none found; 5404: the certificate file could not be opened (wrong password, not a PFX).
        internal const int Encontrado = 5401, Escolhido = 5402, NaoEncontrado = 5403, ArquivoInvalido = 5404;

        internal static X509Certificate2 Resolver(ref string nomeCertificado, out int cStat, out string msgResultado)
        {
            string nome = (nomeCertificado ?? "").Trim();
            if (nome.StartsWith("ARQUIVO|"))
            {
                string resto = nome.Substring("ARQUIVO|".Length);
                int posic = resto.IndexOf('|');
                string arquivo = posic < 0 ? resto : resto.Substring(0, posic);
                string senha = posic < 0 ? "" : resto.Substring(posic + 1);
                if (!System.IO.File.Exists(arquivo))
                {
                    cStat = NaoEncontrado;
                    msgResultado = "Arquivo do certificado digital não localizado (" + arquivo + ").";
                    return null;
                }
                try
                {
                    var certificado = new X509Certificate2(arquivo, senha, X509KeyStorageFlags.Exportable);
                    cStat = Encontrado;
                    msgResultado = "Certificado digital localizado.";
                    return certificado;
                }
                catch (CryptographicException ex)
                {
                    cStat = ArquivoInvalido;
                    msgResultado = "Não foi possível abrir o certificado digital (" + arquivo + "): senha inválida ou arquivo corrompido. " + ex.Message;
                    return null;
                }
            }

            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            try
            {
                store.Open(OpenFlags.ReadOnly);
                foreach (X509Certificate2 certificado in store.Certificates)
                {
                    if (DateTime.Now < certificado.NotBefore || DateTime.Now > certificado.NotAfter || !AssinaDigitalmente(certificado))
                        continue;
                    if (nome == "")
                    {
                        nomeCertificado = certificado.Subject;
                        cStat = Escolhido;
                        msgResultado = "Certificado digital selecionado.";
                        return certificado;
                    }
                    if (string.Equals(certificado.Subject, nome, StringComparison.OrdinalIgnoreCase))
                    {
                        cStat = Encontrado;
                        msgResultado = "Certificado digital localizado.";
                        return certificado;
                    }
                }
            }
            catch (CryptographicException)
            {
                // A store that does not exist yet holds no certificate.
            }
            finally
            {
                store.Close();
            }
            cStat = NaoEncontrado;
            msgResultado = nome == ""
                ? "Nenhum certificado digital válido foi encontrado no repositório do usuário."
                : "Certificado digital não localizado (" + nome + ").";
            return null;
        }

        private static bool AssinaDigitalmente(X509Certificate2 certificado)
        {
            foreach (X509Extension extensao in certificado.Extensions)
                if (extensao is X509KeyUsageExtension uso)
                    return (uso.KeyUsages & X509KeyUsageFlags.DigitalSignature) != 0;
            return true;
        }
    }
}
