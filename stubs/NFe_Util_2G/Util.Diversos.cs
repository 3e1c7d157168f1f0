// Stand-in for the outside library NFe_Util_2G (class Util): e-mail, DANFE and XML validation.
// Only the members that src/ calls, with the signatures its callers need.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace NFe_Util_2G
{
    public partial class Util
    {
        // 1 call site(s): src/NFeGarlerex/Servicos/EnviaEmail.cs:46
        // Sends with System.Net.Mail. Recipients and BCCs are separated by ';' or ',', attachments
        // by ';'. 7100 sent; 7115 not sent (bad address, port or timeout, missing attachment, no
        // connection, refused by the server), with the reason in msgResultado.
        public int EnvEmail2(string emailRemetente, string nomeRemetente, string emailsDestinatarios, string emailBCCs, string assunto, string mensagem, string anexos, string SMTP, string portaSMTP, string SSL, string SMTPUsuario, string SMTPSenha, string HTML, string confirmacao, ref string msgResultado, string timeOut)
        {
            char[] separadores = { ';', ',' };
            try
            {
                using (var email = new MailMessage())
                using (var cliente = new SmtpClient(SMTP, int.Parse(portaSMTP)))
                {
                    email.From = new MailAddress(emailRemetente, nomeRemetente);
                    foreach (string destinatario in emailsDestinatarios.Split(separadores, StringSplitOptions.RemoveEmptyEntries))
                        email.To.Add(destinatario.Trim());
                    foreach (string copiaOculta in emailBCCs.Split(separadores, StringSplitOptions.RemoveEmptyEntries))
                        email.Bcc.Add(copiaOculta.Trim());
                    email.Subject = assunto;
                    email.SubjectEncoding = email.BodyEncoding = new UTF8Encoding(false);
                    email.Body = mensagem;
                    email.IsBodyHtml = HTML == "1";
                    if (confirmacao == "1")
                        email.Headers.Add("Disposition-Notification-To", email.From.Address);
                    foreach (string anexo in anexos.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                        email.Attachments.Add(new Attachment(anexo.Trim()));

                    cliente.EnableSsl = SSL == "1";
                    cliente.Timeout = int.Parse(timeOut);
                    if (SMTPUsuario != "")
                        cliente.Credentials = new NetworkCredential(SMTPUsuario, SMTPSenha);
                    cliente.Send(email);
                }
                msgResultado = "E-mail enviado com sucesso.";
                return 7100;
            }
            catch (Exception ex)
            {
                msgResultado = "Falha ao enviar o e-mail: " + ex.Message + (ex.InnerException == null ? "" : " " + ex.GetBaseException().Message);
                return 7115;
            }
        }

        // 2 call site(s): src/NFeGarlerex/Servicos/GeraPdfDANFE.cs:43, src/NFeGarlerex/Servicos/GeraPdfDANFE.cs:49
        // Not the DANFE's layout: a one-page text PDF with the NF-e's key, number, series, date,
        // emitter, recipient, items, total and protocol (for an nfeProc). opcoesSaida names the file
        // as [ARQUIVO=<path>.pdf]; [RODAPE=<text>] is printed at the foot. dadosEmissor, the quadro
        // options, DPEC and separadorItem are not used.
        // 7900 PDF written; 7901 no [ARQUIVO=] in opcoesSaida; 7902 no infNFe in the XML; 7903 the
        // file cannot be written; 7908 the XML does not load, or holds U+FFFD (a file that was not
        // UTF-8), so the caller reads it again as ANSI.
        public int geraPdfDANFE(string xmlBaseAssinado, string dadosEmissor, string quadroRecibo, string quadroFatura, string quadroISSQN, string DPEC, string separadorItem, string opcoesSaida, ref string msgResultado)
        {
            var documento = new XmlDocument();
            try
            {
                documento.LoadXml(xmlBaseAssinado);
            }
            catch (XmlException ex)
            {
                msgResultado = "XML da NF-e mal formado: " + ex.Message;
                return 7908;
            }
            if (xmlBaseAssinado.IndexOf('\uFFFD') >= 0)
            {
                msgResultado = "O XML da NF-e não está em UTF-8.";
                return 7908;
            }
            string arquivo = Opcao(opcoesSaida, "ARQUIVO");
            if (arquivo == "")
            {
                msgResultado = "Informe o arquivo do PDF em opcoesSaida: [ARQUIVO=caminho.pdf].";
                return 7901;
            }
            var ns = new XmlNamespaceManager(documento.NameTable);
            ns.AddNamespace("n", Autorizador.Ns.NamespaceName);
            XmlNode inf = documento.SelectSingleNode("//n:infNFe", ns);
            if (inf == null)
            {
                msgResultado = "O XML não contém uma NF-e (infNFe).";
                return 7902;
            }

            string chave = ((XmlElement)inf).GetAttribute("Id").Replace("NFe", "");
            string dhEmi = Texto(inf, "n:ide/n:dhEmi", ns) + Texto(inf, "n:ide/n:dEmi", ns);
            var linhas = new List<string[]>
            {
                new[] { "B16", "40", "DANFE - Documento Auxiliar da Nota Fiscal Eletrônica" },
                new[] { "F9", "40", "Chave de acesso: " + Regex.Replace(chave, ".{4}(?!$)", "$0 ") },
                new[] { "F9", "40", "Número: " + Texto(inf, "n:ide/n:nNF", ns), "200", "Série: " + Texto(inf, "n:ide/n:serie", ns), "320", "Emissão: " + dhEmi },
            };
            string nProt = Texto(documento, "//n:protNFe/n:infProt/n:nProt", ns);
            if (nProt != "")
                linhas.Add(new[] { "F9", "40", "Protocolo de autorização: " + nProt + " " + Texto(documento, "//n:protNFe/n:infProt/n:dhRecbto", ns) });
            if (Texto(inf, "n:ide/n:tpAmb", ns) == "2")
                linhas.Add(new[] { "B9", "40", "EMITIDA EM AMBIENTE DE HOMOLOGAÇÃO - SEM VALOR FISCAL" });
            linhas.Add(new[] { "B10", "40", "Emitente" });
            linhas.Add(new[] { "F9", "40", Texto(inf, "n:emit/n:xNome", ns) + "   CNPJ/CPF: " + Texto(inf, "n:emit/n:CNPJ", ns) + Texto(inf, "n:emit/n:CPF", ns) });
            linhas.Add(new[] { "B10", "40", "Destinatário" });
            linhas.Add(new[] { "F9", "40", Texto(inf, "n:dest/n:xNome", ns) + "   CNPJ/CPF: " + Texto(inf, "n:dest/n:CNPJ", ns) + Texto(inf, "n:dest/n:CPF", ns) + Texto(inf, "n:dest/n:idEstrangeiro", ns) });
            linhas.Add(new[] { "B10", "40", "Itens" });
            linhas.Add(new[] { "B8", "40", "Código", "100", "Descrição", "340", "Qtde", "400", "Un", "440", "Valor unit.", "510", "Valor total" });
            XmlNodeList itens = inf.SelectNodes("n:det/n:prod", ns);
            for (int i = 0; i < itens.Count && i < 40; i++)
            {
                XmlNode prod = itens[i];
                string descricao = Texto(prod, "n:xProd", ns);
                linhas.Add(new[] { "F8", "40", Texto(prod, "n:cProd", ns), "100", descricao.Length > 55 ? descricao.Substring(0, 55) : descricao, "340", Texto(prod, "n:qCom", ns),
                    "400", Texto(prod, "n:uCom", ns), "440", Texto(prod, "n:vUnCom", ns), "510", Texto(prod, "n:vProd", ns) });
            }
            if (itens.Count > 40)
                linhas.Add(new[] { "F8", "40", "... e mais " + (itens.Count - 40) + " item(ns)." });
            linhas.Add(new[] { "B10", "40", "Valor total da nota: " + Texto(inf, "n:total/n:ICMSTot/n:vNF", ns) });

            try
            {
                File.WriteAllBytes(arquivo, Pdf(linhas, Opcao(opcoesSaida, "RODAPE")));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                msgResultado = "Não foi possível gravar o PDF (" + arquivo + "): " + ex.Message;
                return 7903;
            }
            msgResultado = "DANFE gerado em " + arquivo + ".";
            return 7900;
        }

        private static string Opcao(string opcoes, string nome)
        {
            Match m = Regex.Match(opcoes, @"\[" + nome + @"=([^\]]*)\]", RegexOptions.IgnoreCase);
            return m.Success ? m.Groups[1].Value.Trim() : "";
        }

        private static string Texto(XmlNode no, string caminho, XmlNamespaceManager ns)
        {
            XmlNode achado = no.SelectSingleNode(caminho, ns);
            return achado == null ? "" : achado.InnerText;
        }

        /// <summary>
        /// A one-page A4 PDF: each line is a font ("F" Helvetica or "B" Helvetica-Bold, then the
        /// size) followed by pairs of x position and text, in WinAnsi; the footer goes at the bottom.
        /// </summary>
        private static byte[] Pdf(List<string[]> linhas, string rodape)
        {
            var conteudo = new StringBuilder();
            float y = 800;
            foreach (string[] linha in linhas)
            {
                float tamanho = float.Parse(linha[0].Substring(1), CultureInfo.InvariantCulture);
                y -= tamanho + 6;
                for (int i = 1; i < linha.Length; i += 2)
                    conteudo.AppendFormat(CultureInfo.InvariantCulture, "BT /{0} {1} Tf {2} {3} Td ({4}) Tj ET\n", linha[0][0], tamanho, linha[i], y, EscapaPdf(linha[i + 1]));
            }
            if (rodape != "")
                conteudo.AppendFormat("BT /F 7 Tf 40 30 Td ({0}) Tj ET\n", EscapaPdf(rodape));

            Encoding winAnsi = Encoding.GetEncoding(1252);
            byte[] fluxo = winAnsi.GetBytes(conteudo.ToString());
            string[] objetos =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F 4 0 R /B 5 0 R >> >> /Contents 6 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica-Bold /Encoding /WinAnsiEncoding >>",
                "<< /Length " + fluxo.Length + " >>\nstream\n" + winAnsi.GetString(fluxo) + "\nendstream",
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var xref = new StringBuilder("xref\n0 " + (objetos.Length + 1) + "\n0000000000 65535 f \n");
            for (int i = 0; i < objetos.Length; i++)
            {
                xref.AppendFormat("{0:D10} 00000 n \n", winAnsi.GetByteCount(pdf.ToString()));
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objetos[i]).Append("\nendobj\n");
            }
            int inicioXref = winAnsi.GetByteCount(pdf.ToString());
            pdf.Append(xref).Append("trailer\n<< /Size " + (objetos.Length + 1) + " /Root 1 0 R >>\nstartxref\n" + inicioXref + "\n%%EOF\n");
            return winAnsi.GetBytes(pdf.ToString());
        }

        private static string EscapaPdf(string texto)
        {
            return texto.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)").Replace("\r", " ").Replace("\n", " ");
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/ValidaXML.cs:28
        // Not the authority's schemas (which cannot be had): checks that the XML is well formed and,
        // for an NF-e, that each infNFe Id is "NFe" and a 44-digit access key whose mod-11 check
        // digit is right. tipoXML is not used: an NF-e is known by its infNFe. 5500 valid; 5501 not
        // valid, with each problem on a line of its own in errosXML (lines end in "\r\n") and counted
        // in qtdeErros.
        public int ValidaXML(string pathXML, int tipoXML, ref string msgResultado, ref int qtdeErros, ref string errosXML)
        {
            var erros = new List<string>();
            var documento = new XmlDocument();
            try
            {
                documento.LoadXml(pathXML);
                foreach (XmlElement inf in documento.GetElementsByTagName("infNFe", Autorizador.Ns.NamespaceName))
                {
                    string id = inf.GetAttribute("Id");
                    if (!Regex.IsMatch(id, @"^NFe\d{44}$"))
                        erros.Add("infNFe: o atributo Id (" + id + ") deve ser 'NFe' seguido da chave de acesso de 44 dígitos.");
                    else if (Autorizador.DigitoChave(id.Substring(3)) != id[46] - '0')
                        erros.Add("infNFe: o dígito verificador da chave de acesso " + id.Substring(3) + " não confere (o certo é " + Autorizador.DigitoChave(id.Substring(3)) + ").");
                }
            }
            catch (XmlException ex)
            {
                erros.Add("XML mal formado: " + ex.Message);
            }
            qtdeErros = erros.Count;
            errosXML = erros.Count == 0 ? "" : string.Join("\r\n", erros) + "\r\n";
            msgResultado = erros.Count == 0 ? "XML válido." : "XML inválido: " + erros.Count + " erro(s) encontrado(s).";
            return erros.Count == 0 ? 5500 : 5501;
        }
    }
}
