// Stand-in for the outside library NFe_Util_2G: the XMLDSig signing the public NF-e layouts ask
// for (RSA-SHA1, enveloped + C14N, the X509 certificate in KeyInfo; the Signature right after the
// signed element, inside its parent), and its check.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace NFe_Util_2G
{
    internal static class AssinaturaXml
    {
        internal enum Situacao { Valida, Invalida, SemAssinatura }

        /// <summary>Signs every element named tag by its Id; returns how many were signed.</summary>
        internal static int Assinar(XmlDocument documento, string tag, X509Certificate2 certificado)
        {
            RSA chave = certificado.GetRSAPrivateKey();
            if (chave == null)
                throw new CryptographicException("O certificado digital não possui a chave privada.");
            int assinados = 0;
            foreach (XmlElement elemento in System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<XmlElement>(Elementos(documento, tag))))
            {
                var assinatura = new SignedXml(documento) { SigningKey = chave };
                assinatura.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
                assinatura.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigC14NTransformUrl;
                var referencia = new Reference("#" + elemento.GetAttribute("Id")) { DigestMethod = SignedXml.XmlDsigSHA1Url };
                referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                referencia.AddTransform(new XmlDsigC14NTransform());
                assinatura.AddReference(referencia);
                var info = new KeyInfo();
                info.AddClause(new KeyInfoX509Data(certificado));
                assinatura.KeyInfo = info;
                assinatura.ComputeSignature();
                elemento.ParentNode.InsertAfter(documento.ImportNode(assinatura.GetXml(), true), elemento);
                assinados++;
            }
            return assinados;
        }

        /// <summary>Elements named tag (local name, any namespace), in document order.</summary>
        internal static XmlNodeList Elementos(XmlDocument documento, string tag)
        {
            return documento.SelectNodes("//*[local-name()='" + tag.Replace("'", "") + "']");
        }

        /// <summary>
        /// Checks every XMLDSig Signature of the document against the certificate in its KeyInfo.
        /// The signer is the certificate of the first signature.
        /// </summary>
        internal static Situacao Verificar(XmlDocument documento, out X509Certificate2 signatario)
        {
            signatario = null;
            XmlNodeList assinaturas = documento.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            if (assinaturas.Count == 0)
                return Situacao.SemAssinatura;
            foreach (XmlElement elemento in assinaturas)
            {
                var assinatura = new SignedXml(documento);
                try
                {
                    assinatura.LoadXml(elemento);
                    X509Certificate2 certificado = null;
                    foreach (KeyInfoClause clausula in assinatura.KeyInfo)
                        if (clausula is KeyInfoX509Data dados && dados.Certificates != null && dados.Certificates.Count > 0)
                            certificado = (X509Certificate2)dados.Certificates[0];
                    if (certificado == null || !assinatura.CheckSignature(certificado, true))
                        return Situacao.Invalida;
                    if (signatario == null)
                        signatario = certificado;
                }
                catch (CryptographicException)
                {
                    return Situacao.Invalida;
                }
            }
            return Situacao.Valida;
        }
    }
}
