/*
 * Tests the certificate and signing members of NFeDLL through INFeDLL, using the test PFX from
 * Dados. The members covered read a certificate's name and data from a file or the CurrentUser
 * store, sign an NF-e or event file in place, sign an NFC-e with its QR Code and infNFeSupl,
 * validate signatures, build CSRT groups and build the prorrogation item. Each test passes the
 * "ARQUIVO|path|password" string and checks the returned 53xx/54xx codes. It then reloads the
 * written file and checks it independently with the test certificate's public key through
 * Verificada, so the tests rely on the files more than on the returned XML.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using NFe_DLL.Dll;
using Xunit;

namespace Garlerex.Tests
{
    public class CertificadosTests
    {
        /// <summary>
        /// Csc is the secret the QR Code hashes append before SHA-1. The two URLs only need to come
        /// back unchanged at the start of urlNFCe and inside infNFeSupl.
        /// </summary>
        private const string Csc = "CSC-TESTE-0001", UrlQrCode = "http://127.0.0.1/nfce/qrcode", UrlChave = "http://127.0.0.1/nfce/consulta";
        /// <summary>
        /// Loaded once with the same password Dados.Certificado carries, so its serial number,
        /// validity dates and public key are the expected values the tests compare the DLL's
        /// answers against.
        /// </summary>
        private static readonly X509Certificate2 Teste = new X509Certificate2(Dados.Pfx, "1234");

        [Fact]
        public void PegarNome_e_PegarDados_pelo_arquivo_e_senha_errada()
        {
            INFeDLL dll = new NFeDLL();
            string nome = Dados.Certificado;
            // 5401 is what a usable certificate yields here, and a file-based name passes back
            // through the ref unchanged.
            Assert.Equal(5401, dll.PegarNomeCertificado(ref nome, out string msg));
            Assert.Equal(Dados.Certificado, nome);

            // The issuer string comes back as the holder name, a colon and the CNPJ. ini and fim
            // are strings: they are parsed as DateTimeOffset and compared, at local time, with the
            // PFX's own NotBefore and NotAfter.
            Assert.Equal(5401, dll.PegarDadosCertificado(ref nome, out msg, out string titular, out string cnpj, out string serie, out string emissor, out string ini, out string fim));
            Assert.Equal("EMPRESA TESTE LTDA", titular);
            Assert.Equal(Dados.CnpjEmitente, cnpj);
            Assert.Equal(Teste.SerialNumber, serie);
            Assert.Equal("EMPRESA TESTE LTDA:" + Dados.CnpjEmitente, emissor);
            Assert.Equal(Teste.NotBefore, DateTimeOffset.Parse(ini).LocalDateTime);
            Assert.Equal(Teste.NotAfter, DateTimeOffset.Parse(fim).LocalDateTime);

            // The same file with a wrong password gives 5404, empty holder, CNPJ and serial, and a
            // message that is not empty.
            string errada = "ARQUIVO|" + Dados.Pfx + "|errada";
            Assert.Equal(5404, dll.PegarDadosCertificado(ref errada, out msg, out titular, out cnpj, out serie, out emissor, out ini, out fim));
            Assert.Equal("", titular + cnpj + serie);
            Assert.NotEqual("", msg);
        }

        [Fact]
        public void Certificado_do_repositorio_pelo_nome_ou_escolhido()
        {
            // Under Mono the store keeps no private key: only the public certificate goes in.
            var publico = new X509Certificate2(Teste.Export(X509ContentType.Cert));
            // Added to CurrentUser\My so that a lookup by subject can find it. The finally block
            // removes it again even when an assertion fails, so later runs start from the same
            // store.
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(publico);
            try
            {
                INFeDLL dll = new NFeDLL();
                // A lookup by the full Subject still yields 5401 and the CNPJ, although the store
                // copy has no private key.
                string nome = Teste.Subject;
                Assert.Equal(5401, dll.PegarDadosCertificado(ref nome, out string msg, out string titular, out string cnpj, out _, out _, out _, out _));
                Assert.Equal(Dados.CnpjEmitente, cnpj);

                // With an empty name the first call returns 5402 and leaves a name in nome. The
                // second call, reusing that value, gets 5401.
                nome = "";
                Assert.Equal(5402, dll.PegarNomeCertificado(ref nome, out msg));
                Assert.Equal(5401, dll.PegarNomeCertificado(ref nome, out msg));

                string ausente = "CN=NAO EXISTE:00000000000000";
                // A subject that no certificate in the store has gives 5403 with a message.
                Assert.Equal(5403, dll.PegarNomeCertificado(ref ausente, out msg));
                Assert.NotEqual("", msg);
            }
            finally
            {
                store.Remove(publico);
                store.Close();
            }
        }

        [Fact]
        public void Assinar_NFe_e_evento_grava_arquivo_que_verifica_e_recusa_tag_ausente()
        {
            INFeDLL dll = new NFeDLL();
            string pasta = Dados.NovaPasta();
            string nfe = Dados.NovaNFe(pasta, out string chave);
            // cStat 5300 means signed and statusGravacao 0 means the file was rewritten. The
            // checks below read the file again rather than the xml output.
            Assert.True(dll.Assinar("infNFe", Dados.Certificado, out int cStat, out string msg, out string xml, out string msgGravacao, out int statusGravacao, nfe));
            Assert.Equal(5300, cStat);
            Assert.Equal(0, statusGravacao);
            // The reference URI "#NFe" plus the key shows the signature covers infNFe by its Id.
            // The Signature element follows infNFe directly inside NFe.
            XmlElement assinatura = Verificada(Carrega(nfe), "#NFe" + chave);
            Assert.Equal("infNFe", assinatura.PreviousSibling.LocalName);
            Assert.Equal("NFe", assinatura.ParentNode.LocalName);

            string evento = Path.Combine(pasta, "evento.xml");
            File.WriteAllText(evento, "<envEvento xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"1.00\"><idLote>1</idLote><evento versao=\"1.00\">"
                + "<infEvento Id=\"ID110110" + chave + "01\"><cOrgao>35</cOrgao><tpAmb>2</tpAmb><CNPJ>" + Dados.CnpjEmitente + "</CNPJ><chNFe>" + chave
                + "</chNFe><dhEvento>2026-12-01T10:00:00-03:00</dhEvento><tpEvento>110110</tpEvento><nSeqEvento>1</nSeqEvento><verEvento>1.00</verEvento>"
                + "<detEvento versao=\"1.00\"><descEvento>Carta de Correcao</descEvento><xCorrecao>Texto da correcao</xCorrecao></detEvento></infEvento></evento></envEvento>");
            // The event Id is "ID110110", the key and "01", matching the tpEvento and nSeqEvento
            // in the body. After signing, the Signature lands inside evento.
            Assert.True(dll.Assinar("infEvento", Dados.Certificado, out cStat, out msg, out xml, out msgGravacao, out statusGravacao, evento));
            Assert.Equal(5300, cStat);
            Assert.Equal("evento", Verificada(Carrega(evento), "#ID110110" + chave + "01").ParentNode.LocalName);

            string antes = File.ReadAllText(evento);
            // An absent tag still returns true, but with 5302 and an empty xml. The next asserts
            // prove the file is left byte for byte as it was.
            Assert.True(dll.Assinar("infInexistente", Dados.Certificado, out cStat, out msg, out xml, out msgGravacao, out statusGravacao, evento));
            Assert.Equal(5302, cStat);
            Assert.Equal("", xml);
            Assert.Equal(antes, File.ReadAllText(evento));
        }

        [Fact]
        public void AssinarNFCE400_acrescenta_infNFeSupl_com_o_hash_do_QR_Code()
        {
            INFeDLL dll = new NFeDLL();
            string pasta = Dados.NovaPasta();
            // Model "65" makes NovaNFe write an NFC-e, which is the only model AssinarNFCE400
            // accepts here (compare the model-55 case at the end).
            string nfce = Dados.NovaNFe(pasta, out string chave, "65");
            Assert.True(dll.AssinarNFCE400(nfce, Dados.Certificado, "000001", Csc, "200", UrlQrCode, UrlChave, "1", out string xml, out int cStat, out string msg, out string lote, out string urlNFCe));
            Assert.Equal(5300, cStat);
            XmlDocument doc = Carrega(nfce);
            Verificada(doc, "#NFe" + chave);
            // infNFeSupl sits between infNFe and Signature, yet the signature above still
            // verifies, so infNFeSupl is outside the signed content.
            Assert.Equal(new[] { "infNFe", "infNFeSupl", "Signature" }, doc.DocumentElement.ChildNodes.Cast<XmlNode>().Select(n => n.LocalName));
            // With version "200" the URL is "?p=" plus the key and three pipe-separated values,
            // then a pipe and the uppercase hex SHA-1 of p followed by the CSC.
            string p = chave + "|2|2|1";
            Assert.Equal(UrlQrCode + "?p=" + p + "|" + Sha1Hex(p + Csc), urlNFCe);
            Assert.Equal(urlNFCe, doc.DocumentElement["infNFeSupl"]["qrCode"].InnerText);
            Assert.Equal(UrlChave, doc.DocumentElement["infNFeSupl"]["urlChave"].InnerText);
            // lote is the enviNFe batch built from the signed file. Its NFe element must equal the
            // file's root exactly, and the last argument "1" shows up as indSinc.
            XElement enviNFe = XElement.Parse(lote);
            Assert.Equal("1", enviNFe.Elements().Single(e => e.Name.LocalName == "indSinc").Value);
            Assert.Equal(doc.DocumentElement.OuterXml, enviNFe.Elements().Single(e => e.Name.LocalName == "NFe").ToString(SaveOptions.DisableFormatting));

            nfce = Dados.NovaNFe(pasta, out chave, "65");
            // With version "100" the URL carries a query string instead. dhEmi and digVal are hex
            // of their UTF-8 bytes, and cHashQRCode is the hex SHA-1 of the whole string with the
            // CSC appended.
            Assert.True(dll.AssinarNFCE400(nfce, Dados.Certificado, "000001", Csc, "100", UrlQrCode, UrlChave, "0", out xml, out cStat, out msg, out lote, out urlNFCe));
            Assert.Equal(5300, cStat);
            doc = Carrega(nfce);
            // digVal is read from the DigestValue of the signature actually written, so the
            // expected URL depends on this run's signature.
            string digVal = Verificada(doc, "#NFe" + chave).GetElementsByTagName("DigestValue", SignedXml.XmlDsigNamespaceUrl)[0].InnerText;
            string parametros = "chNFe=" + chave + "&nVersao=100&tpAmb=2&cDest=" + Dados.CnpjDestinatario + "&dhEmi=" + Hex("2026-12-01T10:00:00-03:00")
                + "&vNF=25.00&vICMS=4.50&digVal=" + Hex(digVal) + "&cIdToken=000001";
            Assert.Equal(UrlQrCode + "?" + parametros + "&cHashQRCode=" + Sha1Hex(parametros + Csc), urlNFCe);

            string nfe = Dados.NovaNFe(pasta, out chave);
            string antes = File.ReadAllText(nfe);
            Assert.True(dll.AssinarNFCE400(nfe, Dados.Certificado, "000001", Csc, "200", UrlQrCode, UrlChave, "1", out xml, out cStat, out msg, out lote, out urlNFCe));
            // A model-55 NF-e is refused with 5304 and the file is left untouched.
            Assert.Equal(5304, cStat);
            Assert.Equal(antes, File.ReadAllText(nfe));
        }

        [Fact]
        public void ValidarAssinatura_valida_alterada_e_sem_assinatura()
        {
            INFeDLL dll = new NFeDLL();
            string nfe = Dados.NovaNFe(Dados.NovaPasta(), out _);
            string semAssinatura = File.ReadAllText(nfe);
            // ValidarAssinatura takes XML text here and a file path at the next call. An unsigned
            // NF-e gives 5312.
            Assert.True(dll.ValidarAssinatura(semAssinatura, out string msg, out string titular, out string cnpj, out string serie, out string emissor, out string ini, out string fim, out int cStat));
            Assert.Equal(5312, cStat);

            // Signs the file in place; codes are ignored because the first test covers them. 5310
            // is a valid signature, with the signer's CNPJ and serial returned.
            dll.Assinar("infNFe", Dados.Certificado, out _, out _, out _, out _, out _, nfe);
            Assert.True(dll.ValidarAssinatura(nfe, out msg, out titular, out cnpj, out serie, out emissor, out ini, out fim, out cStat));
            Assert.Equal(5310, cStat);
            Assert.Equal(Dados.CnpjEmitente, cnpj);
            Assert.Equal(Teste.SerialNumber, serie);

            // Changing vNF after signing breaks the digest, giving 5311 with no signer data.
            string alterada = File.ReadAllText(nfe).Replace("<vNF>25.00</vNF>", "<vNF>26.00</vNF>");
            Assert.True(dll.ValidarAssinatura(alterada, out msg, out titular, out cnpj, out serie, out emissor, out ini, out fim, out cStat));
            Assert.Equal(5311, cStat);
            Assert.Equal("", titular);
        }

        [Fact]
        public void GerarHashCSRT_um_grupo_por_chave_com_o_hash_do_layout()
        {
            INFeDLL dll = new NFeDLL();
            const string csrt = "G8063VRTNDMO886SFNK5LDUDEI24XJ22YIPO";
            // k2 gets its check digit from Dados.DigitoChave. The two keys are passed as one
            // comma-and-space separated string.
            string k1 = "35261211222333000181550010000000011000000018", k43 = "35261211222333000181550010000000021000000002", k2 = k43 + Dados.DigitoChave(k43);
            // One infRespTec group comes out per key, with the children in the asserted order.
            // CNPJ and phone are stripped to digits, and hashCSRT is Base64 SHA-1 of the CSRT
            // followed by that key.
            Assert.True(dll.GerarHashCSRT("11.222.333/0001-81", "Fulano de Tal", "fulano@empresa.com.br", "(11) 3333-4444", "01", csrt, k1 + ", " + k2, out string msg, out string xml));
            var grupos = XElement.Parse("<r>" + xml + "</r>").Elements("infRespTec").ToList();
            Assert.Equal(2, grupos.Count);
            Assert.Equal(new[] { "CNPJ", "xContato", "email", "fone", "idCSRT", "hashCSRT" }, grupos[0].Elements().Select(e => e.Name.LocalName));
            Assert.Equal(Dados.CnpjEmitente, grupos[0].Element("CNPJ").Value);
            Assert.Equal("1133334444", grupos[0].Element("fone").Value);
            Assert.Equal(Sha1Base64(csrt + k1), grupos[0].Element("hashCSRT").Value);
            Assert.Equal(Sha1Base64(csrt + k2), grupos[1].Element("hashCSRT").Value);
        }

        [Fact]
        public void itemPedProrrog_monta_o_item_que_EnviarPedProrrog_procura()
        {
            INFeDLL dll = new NFeDLL();
            // The values go into numItem and qtdeItem exactly as given, with no reformatting.
            Assert.Equal("<itemPedido numItem=\"2\"><qtdeItem>10.0000</qtdeItem></itemPedido>", dll.itemPedProrrog("2", "10.0000"));
        }

        private static XmlDocument Carrega(string arquivo)
        {
            // PreserveWhitespace keeps the signed text as written. Without it, loading could alter
            // whitespace inside signed content and make CheckSignature fail.
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(arquivo);
            return doc;
        }

        /// <summary>The one Signature of doc, checked with the test certificate's public key.</summary>
        private static XmlElement Verificada(XmlDocument doc, string referencia)
        {
            // Single() fails the test when there is no Signature or more than one.
            var assinatura = (XmlElement)doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl).Cast<XmlNode>().Single();
            var signed = new SignedXml(doc);
            signed.LoadXml(assinatura);
            // Only the first reference is checked, against the expected "#Id".
            Assert.Equal(referencia, ((Reference)signed.SignedInfo.References[0]).Uri);
            Assert.True(signed.CheckSignature(Teste.GetRSAPublicKey()));
            return assinatura;
        }

        /// <summary>
        /// The input text is hashed as UTF-8 bytes.
        /// </summary>
        private static byte[] Sha1(string texto) => SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(texto));
        private static string Sha1Base64(string texto) => Convert.ToBase64String(Sha1(texto));
        /// <summary>
        /// BitConverter gives uppercase hex pairs joined by dashes; removing the dashes leaves a
        /// plain uppercase hex string.
        /// </summary>
        private static string Sha1Hex(string texto) => BitConverter.ToString(Sha1(texto)).Replace("-", "");
        private static string Hex(string texto) => BitConverter.ToString(Encoding.UTF8.GetBytes(texto)).Replace("-", "");
    }
}
