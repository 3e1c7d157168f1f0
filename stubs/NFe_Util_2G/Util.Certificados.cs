// Stand-in for the outside library NFe_Util_2G (class Util): certificates, signing and hashing.
// Only the members that src/ calls, with the signatures its callers need.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace NFe_Util_2G
{
    public partial class Util
    {
        // 1 call site(s): src/NFeGarlerex/Servicos/Assina.cs:47
        // 5300 signed; 5301 the XML does not load; 5302 no element named tagAssinar; a certificate
        // code of Certificados (> 5402) when the certificate is not found; 5303 it cannot sign.
        public string Assinar(string lerArquivo, string tagAssinar, string nomeCertificado, ref int cStat, ref string msgResultado)
        {
            X509Certificate2 certificado = Certificados.Resolver(ref nomeCertificado, out cStat, out msgResultado);
            if (certificado == null)
                return "";
            var documento = new XmlDocument { PreserveWhitespace = true };
            try
            {
                documento.LoadXml(lerArquivo);
            }
            catch (XmlException ex)
            {
                cStat = 5301;
                msgResultado = "XML mal formado: " + ex.Message;
                return "";
            }
            try
            {
                if (AssinaturaXml.Assinar(documento, tagAssinar, certificado) == 0)
                {
                    cStat = 5302;
                    msgResultado = "A tag " + tagAssinar + " não foi encontrada no XML.";
                    return "";
                }
            }
            catch (CryptographicException ex)
            {
                cStat = 5303;
                msgResultado = "Não foi possível assinar o XML: " + ex.Message;
                return "";
            }
            cStat = 5300;
            msgResultado = "XML assinado com sucesso.";
            return documento.OuterXml;
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/AssinaNFCE400.cs:53
        // Signs infNFe (as Assinar, with its codes) and adds infNFeSupl (qrCode, urlChave) between
        // infNFe and the Signature, as the public NFC-e 4.00 layout places it; 5300 done.
        // 5304: the QR code cannot be made (not model 65, versaoQRCode not 100/200, idToken or CSC
        // missing, no dhEmi). Hex values (hashes, dhEmi, digVal) are written in upper case.
        public string AssinarNFCe400(string lerArquivo, string NomeCertificado, string idToken, string CSC, string versaoQRCode, string URLConsulta, string urlChave, string indSinc, ref int cStat, ref string msgResultado, ref string lote, ref string urlNFCe)
        {
            lote = "";
            urlNFCe = "";
            string assinado = Assinar(lerArquivo, "infNFe", NomeCertificado, ref cStat, ref msgResultado);
            if (cStat != 5300)
                return "";
            var documento = new XmlDocument { PreserveWhitespace = true };
            documento.LoadXml(assinado);
            var infNFe = (XmlElement)AssinaturaXml.Elementos(documento, "infNFe")[0];
            var ns = new XmlNamespaceManager(documento.NameTable);
            ns.AddNamespace("n", infNFe.NamespaceURI);
            string Valor(string caminho) => infNFe.SelectSingleNode(caminho, ns)?.InnerText ?? "";

            string chave = infNFe.GetAttribute("Id").Replace("NFe", ""), tpAmb = Valor("n:ide/n:tpAmb"), dhEmi = Valor("n:ide/n:dhEmi");
            string digVal = ((XmlElement)infNFe.NextSibling).GetElementsByTagName("DigestValue", SignedXml.XmlDsigNamespaceUrl)[0].InnerText;
            string token = (idToken ?? "").Trim(), csc = (CSC ?? "").Trim(), parametros;
            bool tokenNumerico = int.TryParse(token, out int nToken);
            if (Valor("n:ide/n:mod") != "65" || dhEmi.Length < 10 || csc == "" || !tokenNumerico || (versaoQRCode != "100" && versaoQRCode != "200"))
            {
                cStat = 5304;
                msgResultado = "Não foi possível gerar o QR Code: o XML deve ser uma NFC-e (modelo 65, com dhEmi), versaoQRCode 100 ou 200, com idToken numérico e CSC informados.";
                return "";
            }
            if (versaoQRCode == "100")
            {
                string cDest = Valor("n:dest/n:CNPJ") + Valor("n:dest/n:CPF") + Valor("n:dest/n:idEstrangeiro");
                parametros = "chNFe=" + chave + "&nVersao=100&tpAmb=" + tpAmb + (cDest == "" ? "" : "&cDest=" + cDest)
                    + "&dhEmi=" + Hex(Encoding.UTF8.GetBytes(dhEmi)) + "&vNF=" + Valor("n:total/n:ICMSTot/n:vNF")
                    + "&vICMS=" + Valor("n:total/n:ICMSTot/n:vICMS") + "&digVal=" + Hex(Encoding.UTF8.GetBytes(digVal)) + "&cIdToken=" + token;
                urlNFCe = URLConsulta + "?" + parametros + "&cHashQRCode=" + Hex(Sha1(parametros + csc));
            }
            else
            {
                // Version 2: online "chave|2|tpAmb|idToken"; offline contingency (tpEmis 9) adds the
                // day of dhEmi, vNF and digVal in hex before the token.
                parametros = chave + "|2|" + tpAmb + "|" + (Valor("n:ide/n:tpEmis") != "9" ? ""
                    : dhEmi.Substring(8, 2) + "|" + Valor("n:total/n:ICMSTot/n:vNF") + "|" + Hex(Encoding.UTF8.GetBytes(digVal)) + "|") + nToken;
                urlNFCe = URLConsulta + "?p=" + parametros + "|" + Hex(Sha1(parametros + csc));
            }

            XmlElement supl = documento.CreateElement("infNFeSupl", infNFe.NamespaceURI);
            supl.AppendChild(documento.CreateElement("qrCode", infNFe.NamespaceURI)).AppendChild(documento.CreateCDataSection(urlNFCe));
            supl.AppendChild(documento.CreateElement("urlChave", infNFe.NamespaceURI)).InnerText = urlChave ?? "";
            infNFe.ParentNode.InsertAfter(supl, infNFe);

            lote = "<enviNFe xmlns=\"" + infNFe.NamespaceURI + "\" versao=\"4.00\"><idLote>" + DateTime.Now.ToString("yyMMddHHmmssfff")
                + "</idLote><indSinc>" + (indSinc == "1" ? "1" : "0") + "</indSinc>" + infNFe.ParentNode.OuterXml + "</enviNFe>";
            msgResultado = "NFC-e assinada e QR Code gerado com sucesso.";
            return documento.OuterXml;
        }

        // 2 call site(s): src/Garlerex/Servicos/NFe/EnviaIENFe.cs:86, src/NFeGarlerex/Servicos/NFeEnviaCENFe.cs:92
        // Base64 of the SHA-1 of the text's UTF-8 bytes (hashComprovante / hashTentativaEntrega).
        public string calcSha1(string s)
        {
            return Convert.ToBase64String(Sha1(s));
        }

        // 2 call site(s): src/Garlerex/Servicos/NFe/EnviaIENFe.cs:77, src/NFeGarlerex/Servicos/NFeEnviaCENFe.cs:79
        // 7340 the file encoded; 7341 the file is missing or cannot be read.
        public string encodeBase64(string ArqTentativaEntregaHash, ref int cStat, ref string MsgResultado)
        {
            try
            {
                string base64 = Convert.ToBase64String(File.ReadAllBytes(ArqTentativaEntregaHash));
                cStat = 7340;
                MsgResultado = "Arquivo convertido para base64 com sucesso.";
                return base64;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                cStat = 7341;
                MsgResultado = "Não foi possível ler o arquivo '" + ArqTentativaEntregaHash + "': " + ex.Message;
                return "";
            }
        }

        // 1 call site(s): src/Garlerex/Servicos/NFe/GeraHashCSRT.cs:52
        // One infRespTec group per key of chaveNFes (comma-separated); idCSRT and hashCSRT
        // (base64 of SHA-1 of CSRT + key) only when a CSRT and a key are given.
        public string infRespTec(string CNPJ, string xContato, string email, string fone, string IdCSRT, string CSRT, string chaveNFes)
        {
            string[] chaves = (chaveNFes ?? "").Split(',').Select(c => c.Trim()).Where(c => c != "").DefaultIfEmpty("").ToArray();
            var grupos = new StringBuilder();
            foreach (string chave in chaves)
            {
                var grupo = new XElement("infRespTec", new XElement("CNPJ", CNPJ), new XElement("xContato", xContato), new XElement("email", email), new XElement("fone", fone));
                if (!string.IsNullOrEmpty(CSRT) && chave != "")
                    grupo.Add(new XElement("idCSRT", IdCSRT), new XElement("hashCSRT", Convert.ToBase64String(Sha1(CSRT + chave))));
                grupos.Append(grupo.ToString(SaveOptions.DisableFormatting));
            }
            return grupos.ToString();
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/EnviaPedProrrog.cs:170
        public string itemPedido(string numItem, string qtdeItens)
        {
            return new XElement("itemPedido", new XAttribute("numItem", (numItem ?? "").Trim()), new XElement("qtdeItem", (qtdeItens ?? "").Trim()))
                .ToString(SaveOptions.DisableFormatting);
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/GeraPdfDANFE.cs:48
        // 7350 the file read in code page 1252; 7351 the file is missing or cannot be read.
        public string LeArquivoANSI(string arquivoXMLPathOrigem, ref int cStat, ref string msgResultado)
        {
            try
            {
                string texto = File.ReadAllText(arquivoXMLPathOrigem, Encoding.GetEncoding(1252));
                cStat = 7350;
                msgResultado = "Arquivo lido com sucesso.";
                return texto;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                cStat = 7351;
                msgResultado = "Não foi possível ler o arquivo '" + arquivoXMLPathOrigem + "': " + ex.Message;
                return "";
            }
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/PegaDadosCertificado.cs:26
        // The codes of PegaNomeCertificado; the data stay "" when no certificate is found.
        public int PegaDadosCertificado(ref string nomeCertificado, ref string msgResultado, ref string Titular, ref string CNPJ, ref string numSerie, ref string nomeEmissor, ref string iniValidade, ref string fimValidade)
        {
            X509Certificate2 certificado = Certificados.Resolver(ref nomeCertificado, out int cStat, out msgResultado);
            DadosCertificado(certificado, out Titular, out CNPJ, out numSerie, out nomeEmissor, out iniValidade, out fimValidade);
            return cStat;
        }

        // 28 call site(s): src/Garlerex/Servicos/NFe/EnviaIENFe.cs:67, src/NFeGarlerex/Servicos/Assina.cs:38, src/NFeGarlerex/Servicos/AssinaNFCE400.cs:42, src/NFeGarlerex/Servicos/BuscaGNRE.cs:41, src/NFeGarlerex/Servicos/BuscaLoteV3.cs:48, src/NFeGarlerex/Servicos/CancelaECONFNFe.cs:65, src/NFeGarlerex/Servicos/CancelaEnvioIENFe.cs:46, src/NFeGarlerex/Servicos/CancelaNFeEv.cs:55, src/NFeGarlerex/Servicos/ConsultaCadastro.cs:40, src/NFeGarlerex/Servicos/ConsultaConfigGNRE.cs:37, src/NFeGarlerex/Servicos/ConsultaNFe.cs:38, src/NFeGarlerex/Servicos/ConsultaStatus.cs:37, src/NFeGarlerex/Servicos/CriaProcNFe.cs:58, src/NFeGarlerex/Servicos/EnviaCancPedProrrog.cs:73, src/NFeGarlerex/Servicos/EnviaCCe.cs:44, src/NFeGarlerex/Servicos/EnviaECONFNFe.cs:63, src/NFeGarlerex/Servicos/EnviaEPEC.cs:51, src/NFeGarlerex/Servicos/EnviaGNRE.cs:37, src/NFeGarlerex/Servicos/EnviaManDest.cs:56, src/NFeGarlerex/Servicos/EnviaPedProrrog.cs:76, src/NFeGarlerex/Servicos/InutilizaNroNF.cs:90, src/NFeGarlerex/Servicos/NFeConsultaChNFe.cs:76, src/NFeGarlerex/Servicos/NFeDistribuicaoDFe.cs:93, src/NFeGarlerex/Servicos/NFeEnviaAtorInter.cs:39, src/NFeGarlerex/Servicos/NFeEnviaCancCENFe.cs:43, src/NFeGarlerex/Servicos/NFeEnviaCENFe.cs:69, src/NFeGarlerex/Servicos/PegaNomeCertificado.cs:19, src/NFe_DLL/Dll/NFeDLL.cs:54
        // The codes of Certificados.Resolver: 5401 found, 5402 chosen from the store, 5403, 5404.
        public int PegaNomeCertificado(ref string NomeCertificado, ref string MsgResultado)
        {
            Certificados.Resolver(ref NomeCertificado, out int cStat, out MsgResultado);
            return cStat;
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/ValidaAssinatura.cs:41
        // 5310 every signature verifies (the signer's data filled); 5311 a signature does not
        // verify; 5312 the XML has no signature; 5301 the XML does not load.
        public int ValidaAssinatura(string XML, ref string msgResultado, ref string titular, ref string CNPJ, ref string nroSerie, ref string emissor, ref string inicioValidade, ref string fimValidade)
        {
            var documento = new XmlDocument { PreserveWhitespace = true };
            X509Certificate2 signatario = null;
            int cStat;
            try
            {
                documento.LoadXml(XML);
                switch (AssinaturaXml.Verificar(documento, out signatario))
                {
                    case AssinaturaXml.Situacao.Valida:
                        cStat = 5310;
                        msgResultado = "Assinatura digital válida.";
                        break;
                    case AssinaturaXml.Situacao.Invalida:
                        cStat = 5311;
                        msgResultado = "Assinatura digital inválida: o XML foi alterado depois de assinado ou a assinatura está corrompida.";
                        break;
                    default:
                        cStat = 5312;
                        msgResultado = "O XML não possui assinatura digital.";
                        break;
                }
            }
            catch (XmlException ex)
            {
                cStat = 5301;
                msgResultado = "XML mal formado: " + ex.Message;
            }
            DadosCertificado(signatario, out titular, out CNPJ, out nroSerie, out emissor, out inicioValidade, out fimValidade);
            return cStat;
        }

        /// <summary>
        /// The holder (CN before ':'), CNPJ (digits after ':' in the CN, the ICP-Brasil form), serial
        /// number, issuer CN and validity of a certificate; all "" without one.
        /// </summary>
        private static void DadosCertificado(X509Certificate2 certificado, out string titular, out string cnpj, out string serie, out string emissor, out string inicio, out string fim)
        {
            string nome = certificado?.GetNameInfo(X509NameType.SimpleName, false) ?? "";
            int posic = nome.IndexOf(':');
            titular = posic < 0 ? nome : nome.Substring(0, posic);
            cnpj = posic < 0 ? "" : new string(nome.Substring(posic + 1).Where(char.IsDigit).ToArray());
            serie = certificado?.SerialNumber ?? "";
            emissor = certificado?.GetNameInfo(X509NameType.SimpleName, true) ?? "";
            inicio = certificado == null ? "" : Autorizador.DataHora(certificado.NotBefore);
            fim = certificado == null ? "" : Autorizador.DataHora(certificado.NotAfter);
        }

        private static byte[] Sha1(string texto)
        {
            using (var sha1 = SHA1.Create())
                return sha1.ComputeHash(Encoding.UTF8.GetBytes(texto ?? ""));
        }

        private static string Hex(byte[] bytes)
        {
            return string.Concat(bytes.Select(b => b.ToString("X2")));
        }
    }
}
